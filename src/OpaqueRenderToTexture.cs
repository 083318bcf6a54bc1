using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Copies the opaque scene into a global texture, _ScreenOpaque, before transparents so shaders can
/// sample it.
/// </summary>
public class OpaqueRenderToTexture : MonoBehaviour
{
    /// <summary>
    /// Divides the screen size; 0 would divide by zero, and sizes are rounded down, e.g. 1920/4 =
    /// 480.
    /// </summary>
    public int downscaling = 1;

    private RenderTexture _opaqueRenderTexture;

    private static readonly int ScreenOpaque = Shader.PropertyToID("_ScreenOpaque");
    
    private Vector2Int _screenSize;
    
    private static int[] Downscaling = new int[] { 1, 2, 4, 8, 16 };
    // Start is called before the first frame update
    void Start()
    {
        RebuildRenderTexture();

        _screenSize = new Vector2Int(Screen.width, Screen.height);
    }

    private void RebuildRenderTexture()
    {
        // On rebuild the old texture is released and destroyed before being replaced.
        if (_opaqueRenderTexture)
        {
            _opaqueRenderTexture.Release();
            Destroy(_opaqueRenderTexture);
        }
        _opaqueRenderTexture = new RenderTexture(Screen.width / downscaling, Screen.height / downscaling, 0,
            RenderTextureFormat.Default);
    }
    // Update is called once per frame
    void Update()
    {
        // The texture size is checked every frame so a resize or resolution change rebuilds it.
        if (Screen.width != _screenSize.x || Screen.height != _screenSize.y)
        {
            OnScreenChange();
            _screenSize = new Vector2Int(Screen.width, Screen.height);
        }
    }

    private void OnScreenChange()
    {
        RebuildRenderTexture();
    }

    [ImageEffectOpaque]
    private void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // Blit for opaque
        Graphics.Blit(src, _opaqueRenderTexture);
        
        // Blit normally to not destroy the image
        Graphics.Blit(src, dest);
		
        // Assign to global texture, must have the same identifier as the reference in the depth blur shader
        Shader.SetGlobalTexture(ScreenOpaque, _opaqueRenderTexture);
    }

    /// <summary>
    /// Release frees GPU memory but keeps the object; it is recreated on the next use.
    /// </summary>
    void OnDisable()
    {
        if (_opaqueRenderTexture)
        {
            _opaqueRenderTexture.Release();
        }
    }
}
