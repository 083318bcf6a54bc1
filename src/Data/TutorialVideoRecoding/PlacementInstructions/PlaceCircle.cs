/*
 * Placement step that edits every tile in a filled circle around coords, either a perfect circle
 * or a noisy one from a seeded generator. Execute applies the chosen placement mode to each tile
 * on the map. CalcPreview marks the same circle on the 16 by 16 inspector preview.
 */
using System;
using Controller.Map;
using Global;
using Model;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    [Serializable]
    public class PlaceCircle : PlacementInstruction
    {
        public float radius;
        /// <summary>
        /// Zero selects the perfect circle; any other value goes with randomDelta and randomSeed to
        /// the imperfect circle.
        /// </summary>
        [SerializeField, Range(0, 1)] private float randomNoise;
        [SerializeField, Range(1, 2)] private float randomDelta = 1f;
        [SerializeField] private int randomSeed;
        [SerializeField] private TileInstructionPlacementMode placementMode;
        public Model.Type type;
        public int height;
        public int concreteHeight;
        public int lakeHeight;

        private Vector2Int[] GetCircle()
        {
            if (randomNoise != 0)
            {
                // A new generator with the same seed on each call gives Execute and CalcPreview
                // the same shape.
                System.Random rng = new System.Random(randomSeed);
                return CartesianUtils.GetFilledImperfectCircleFloat(radius, coords, randomNoise, randomDelta, rng);
            }
            return CartesianUtils.GetFilledCircle(radius, coords);
        }

        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            Vector2Int[] tileCoords = GetCircle();
  
            // Coordinates off the map are skipped, and modes other than the four handled leave the
            // tile untouched.
            foreach (Vector2Int tileCoord in tileCoords)
            {
                Tile tile = MonoSingleton<MapController>.Instance.MapState.GetTile(tileCoord);
                if (tile == null)
                    continue;

                switch (placementMode)
                {
                    case TileInstructionPlacementMode.Type:
                        ChangeTileTypeAt(tile, type);
                        break;
                    case TileInstructionPlacementMode.Height:
                        ChangeTileHeight(tile, height);
                        break;
                    case TileInstructionPlacementMode.Concrete:
                        ChangeTileConcreteHeight(tile, concreteHeight);
                        break;
                    // Lake mode sets height from lakeHeight and also lists the tile for lake
                    // replacement.
                    case TileInstructionPlacementMode.CalderaLake:
                        ChangeTileLakeHeight(tile, lakeHeight);
                        break;
                }

            }
        }

        protected override void CalcPreview()
        {
            base.CalcPreview();
            foreach (Vector2Int coord in GetCircle())
            {
                // Cells outside the 16 by 16 preview grid are left out, so a large radius is
                // clipped in the preview only.
                if (coord.x < 0 || coord.x >= 16 || coord.y < 0 || coord.y >= 16)
                    continue;
                Preview[coord.x, coord.y] = true;
            }
        }
    }
}
