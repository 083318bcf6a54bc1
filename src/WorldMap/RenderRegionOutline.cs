using UnityEngine;

namespace WorldMap
{
    // Applies the outline material
    public class RenderRegionOutline : MonoBehaviour
    {
        private static readonly int Mask       = Shader.PropertyToID("_Mask");
        private static readonly int BlurBuffer = Shader.PropertyToID("_BlurBuffer");

        [SerializeField] private Material           outlineMaterial;
        [SerializeField] private RegionOutlineMask  outlineMask;

        /// <summary>
        /// Outline in three passes: mask the source, blur the masked result at half resolution,
        /// then composite over the source.
        /// </summary>
        private void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            // Half resolution makes the blur cheaper and wider; e.g. 1920x1080 gives 960x540
            // buffers.
            var divider = 2;

            // create temp render textures
            var buffer1 = RenderTexture.GetTemporary(Screen.width / divider, Screen.height / divider);
            var buffer2 = RenderTexture.GetTemporary(Screen.width / divider, Screen.height / divider);

            outlineMaterial.SetTexture(Mask, outlineMask.GetMask());
            // texture -> blit -> render buffer 1 using the masked zone effect
            Graphics.Blit(src, buffer1, outlineMaterial, 0);

            // blit render buffer 1 -> render buffer 2 (blurred)
            outlineMaterial.SetTexture(BlurBuffer, buffer1);
            Graphics.Blit(buffer1, buffer2, outlineMaterial, 1);

            // composite blurred mask and unblurred source and render to final output
            outlineMaterial.SetTexture(BlurBuffer, buffer2);
            Graphics.Blit(src, dest, outlineMaterial, 2);

            // Temporaries are returned each frame; holding them would leak pooled textures.
            RenderTexture.ReleaseTemporary(buffer1);
            RenderTexture.ReleaseTemporary(buffer2);
        }
    }
}
