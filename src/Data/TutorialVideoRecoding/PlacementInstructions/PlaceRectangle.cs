/*
 * Placement step that edits a w by h block of tiles around coords, optionally dropping cells at
 * random. GetRect lazily yields the cells, and Execute applies the placement mode to each one on
 * the map. CalcPreview marks the same cells on the 16 by 16 preview.
 */
using System;
using System.Collections.Generic;
using Controller.Map;
using Global;
using Model;
using UnityEngine;
using Utils;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    [Serializable]
    public class PlaceRectangle : PlacementInstruction
    {
        public int w;
        public int h;
        [SerializeField, Range(0, 1)] private float randomNoise;
        [SerializeField] private int randomSeed;
        [SerializeField] private TileInstructionPlacementMode placementMode;
        public Model.Type type;
        public int height;
        public int concreteHeight;
        /// <summary>
        /// Offsets run from -w/2 up to (w+1)/2 exclusive, giving exactly w columns for w of zero or
        /// more; an even size leans negative, e.g. w 4 gives -2..1 and w 3 gives -1..1.
        /// </summary>
        private IEnumerable<Vector2Int> GetRect()
        {
            if (randomNoise != 0)
            {
                // Reseeded on every enumeration, so each foreach over GetRect yields the same
                // cells as long as the loop order stays the same.
                System.Random rng = new System.Random(randomSeed);    
                for (int i = -w / 2; i < (w + 1) / 2; i++)
                {
                    for (int j = -h / 2; j < (h + 1) / 2; j++)
                    {
                        // A cell is kept when the draw exceeds randomNoise, so 0.25 drops roughly
                        // a quarter of the cells and 1 drops them all.
                        if ((float)rng.NextDouble() > randomNoise)
                        {
                            yield return new Vector2Int(coords.x + i, coords.y + j);
                        }
                    }
                }
            }
            else
            {
                for (int i = -w / 2; i < (w + 1) / 2; i++)
                {
                    for (int j = -h / 2; j < (h + 1) / 2; j++)
                    {
                        yield return new Vector2Int(coords.x + i, coords.y + j);
                    }
                }    
            }
            
        }

        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            foreach (Vector2Int tileCoord in GetRect())
            {
                Tile tile = MonoSingleton<MapController>.Instance.MapState.GetTile(tileCoord);
                if (tile == null)
                    continue;
            
                // Only Type, Height and Concrete are handled; CalderaLake and other modes change
                // nothing.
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
                }
            }
        }

        protected override void CalcPreview()
        {
            base.CalcPreview();
            foreach (Vector2Int coord in GetRect())
            {
                if (coord.x < 0 || coord.x >= 16 || coord.y < 0 || coord.y >= 16)
                    continue;
                Preview[coord.x, coord.y] = true;
            }
        }
    }
}
