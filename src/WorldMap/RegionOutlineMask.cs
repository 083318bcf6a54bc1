/*
 * Keeps a screen-sized render texture as the target of this object's camera and redraws it every
 * LateUpdate with the replacement shader, so GetMask returns a mask of only the objects that
 * shader matches. A resolution change swaps in a new texture, so the returned reference can
 * change.
 */
using UnityEngine;

namespace WorldMap
{
    // Uses the replacement shader to render just the area over countries
    public class RegionOutlineMask : MonoBehaviour
    {
        private Camera _camera;

        [SerializeField] private MeshRenderer planet;
        [SerializeField] private Material     replacementMaterial;
        
        private RenderTexture _renderTexture;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            _camera = GetComponent<Camera>();
            _renderTexture = new RenderTexture(Screen.width, Screen.height, 16);
            _camera.targetTexture = _renderTexture;
        }

        private void LateUpdate()
        {
            // handles screen resolution changing
            if (Screen.width != _renderTexture.width || Screen.height != _renderTexture.height)
                OnScreenChange();

            // render texture using replacement shader
            _camera.RenderWithShader(replacementMaterial.shader, "RenderType");
        }

        public RenderTexture GetMask()
        {
            return _renderTexture;
        }

        private void OnScreenChange()
        {
            // Unbinds the camera first so it never targets a destroyed texture; Init then builds a
            // new one at the current size.
            _camera.targetTexture = null;
            _renderTexture.Release();
            Destroy(_renderTexture);
            Init();
        }

        private void OnDestroy()
        {
            if(_renderTexture != null)
                _renderTexture.Release();
        }
    }
}
