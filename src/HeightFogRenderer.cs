/*
 * Renders the height fog as one full-screen pass of the Hidden/HeightFog shader, feeding it the
 * HeightFog settings and the camera's view-to-world matrix. It asks the camera for a depth
 * texture, which the shader can then read.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public sealed class HeightFogRenderer : PostProcessEffectRenderer<HeightFog>
{
    /// <summary>
    /// Property IDs are looked up once and cached, so each frame sets values by integer instead of
    /// by name.
    /// </summary>
    private static class ShaderIDs
    {
        internal static readonly int Opacity            = Shader.PropertyToID("_Opacity");
        internal static readonly int InverseView        = Shader.PropertyToID("_InverseView");
        internal static readonly int Color              = Shader.PropertyToID("_Color");
        internal static readonly int FogTexture         = Shader.PropertyToID("_FogTexture");
        internal static readonly int FogTexture_ST      = Shader.PropertyToID("_FogTexture_ST");
        internal static readonly int DistortTexture     = Shader.PropertyToID("_DistortTexture");
        internal static readonly int DistortTexture_ST  = Shader.PropertyToID("_DistortTexture_ST");
        internal static readonly int DistortStrength    = Shader.PropertyToID("_DistortStrength");
    }
	
    public override DepthTextureMode GetCameraFlags()
    {
        // Requests the camera's depth texture so the fog shader can read it.
        return DepthTextureMode.Depth;
    }

    public override void Render(PostProcessRenderContext context)
    {
        var cmd = context.command;
        // BeginSample and EndSample label the pass for the profiler.
        cmd.BeginSample("HeightFog");

        var sheet = context.propertySheets.Get(Shader.Find("Hidden/HeightFog"));
        sheet.properties.SetFloat(ShaderIDs.Opacity, settings.opacity);
        sheet.properties.SetColor(ShaderIDs.Color, settings.color);
        // cameraToWorldMatrix is the inverse of the view matrix, passed under _InverseView.
        sheet.properties.SetMatrix(ShaderIDs.InverseView, context.camera.cameraToWorldMatrix);
        sheet.properties.SetTexture(ShaderIDs.FogTexture, settings.fogTexture);
		
        Vector2 fogTiling = settings.fogTiling;
        Vector2 fogSpeed = settings.fogSpeed;
        // Packs tiling into xy and scroll speed into zw: tiling (2,2) with speed (0.1,0) gives
        // (2,2,0.1,0). Unlike Unity's usual _ST layout, zw hold a speed, not a fixed offset.
        Vector4 fogST = new Vector4(fogTiling.x, fogTiling.y, fogSpeed.x, fogSpeed.y);
        sheet.properties.SetVector(ShaderIDs.FogTexture_ST, fogST);
		
        sheet.properties.SetTexture(ShaderIDs.DistortTexture, settings.distortTexture);
		
        Vector2 distortTiling = settings.distortTiling;
        Vector2 distortSpeed = settings.distortSpeed;
        Vector4 distortST = new Vector4(distortTiling.x, distortTiling.y, distortSpeed.x, distortSpeed.y);
        sheet.properties.SetVector(ShaderIDs.DistortTexture_ST, distortST);
		
        sheet.properties.SetFloat(ShaderIDs.DistortStrength, settings.distortStrength);

        int pass = 0;
		
        // Draws source into destination through pass 0 as a full-screen triangle.
        RuntimeUtilities.BlitFullscreenTriangle(cmd, context.source, context.destination, sheet, pass);
        cmd.EndSample("HeightFog");
    }
}
