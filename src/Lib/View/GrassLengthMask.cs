/*
 * Singleton that builds a noise-based grass height texture with multiplier pixels per map cell on
 * each axis and binds it to the grass material's _HeightTexture. UpdateTextureWithMesh writes
 * black pixels into the CPU copy wherever no landscape lies under a cell's sample points. Those
 * writes reach the GPU only when ApplyLengthTexture is called, so callers batch the updates and
 * then apply once.
 */
using UnityEngine;
using Utils;
using View.Tiles.New.Landscape;

namespace Lib.View
{
    public class GrassLengthMask : MonoSingleton<GrassLengthMask>
    {
        [SerializeField] private int multiplier = 4;
        [SerializeField] private Texture2D grassMaskTexture = null;
        [SerializeField] private Material grassMaterial;
        
        /// <summary>
        /// The property ID is cached once so every SetTexture call can skip the string lookup.
        /// </summary>
        private static readonly int HeightTexture = Shader.PropertyToID("_HeightTexture");
        public override void Awake()
        {
            base.Awake();

            grassMaskTexture = CreateGrassTexture();
            grassMaterial.SetTexture(HeightTexture, grassMaskTexture);

            //set the atlas offset
            grassMaterial.SetTextureOffset(HeightTexture,
                new Vector2(1f / (Config.GameConstants.MapSize * 2f),
                    1f / (Config.GameConstants.MapSize * 2f)));

            // With a scale of 1/MapSize, one map unit in UV space maps to one cell. The offset of
            // 1/(2·MapSize) above shifts sampling by half a cell.
            grassMaterial.SetTextureScale(HeightTexture,
                new Vector2(1f / Config.GameConstants.MapSize, 1f / Config.GameConstants.MapSize));
        }

        public void ApplyLengthTexture()
        {
            grassMaskTexture.Apply();
            grassMaterial.SetTexture(HeightTexture, grassMaskTexture);
        }

        /// <summary>
        /// Samples a multiplier by multiplier grid across the unit cell around the mesh. With
        /// multiplier 4 the pixel size is 0.25 and the samples fall at -0.375, -0.125, 0.125 and
        /// 0.375. A mesh at x 3, z 7 maps to pixels 12–15 by 28–31.
        /// </summary>
        public void UpdateTextureWithMesh(GameObject groundMesh)
        {
            Vector3 position = groundMesh.transform.position;

            var pixel = 1f / multiplier;
            position.x += -0.5f + pixel / 2;
            position.z += -0.5f + pixel / 2;
            for (int x = 0; x < multiplier; x++)
            {
                for (int y = 0; y < multiplier; y++)
                {
                    var recalculatePosition = new Vector3(position.x + x * pixel, position.y + 1, position.z + y * pixel);

                    // The ray starts 1 unit above the sample and reaches 2 units down on the
                    // landscape layer only. A miss marks that sub-cell black.
                    if (!Physics.Raycast(recalculatePosition, Vector3.down, 2, LayerMasks.Landscape))
                    {
                        grassMaskTexture.SetPixel(Mathf.RoundToInt(position.x) * multiplier + x, Mathf.RoundToInt(position.z) * multiplier + y, Color.black);
                    }
                }
            }
        }

        private Texture2D CreateGrassTexture()
        {
            // MapSize·multiplier square, with no mipmaps and linear colour.
            Texture2D grassMap = new Texture2D(Config.GameConstants.MapSize * multiplier,
                Config.GameConstants.MapSize * multiplier, TextureFormat.RGB565, false, true);

            var noiseXscale = Random.Range(0.1f, 0.2f);
            var noiseZscale = Random.Range(0.1f, 0.2f);

            for (int j = 0; j < Config.GameConstants.MapSize * multiplier; j++)
            {
                for (int k = 0; k < Config.GameConstants.MapSize * multiplier; k++)
                {
                    // Perlin noise uses a random per-axis scale between 0.1 and 0.2, and the red
                    // channel gets (noise + 0.1) × 2.
                    float xyValue = ((Mathf.PerlinNoise(j * noiseXscale, k * noiseZscale) + 0.1f) * 2f);
                    grassMap.SetPixel(j, k, new Color(xyValue, 0, 0));
                }
            }
            // Point filtering keeps each sub-cell pixel distinct, with no blending into its
            // neighbours.
            grassMap.filterMode = FilterMode.Point;
            grassMap.Apply();
            return grassMap;
        }
    }
}
