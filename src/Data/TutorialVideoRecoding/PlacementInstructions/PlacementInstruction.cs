/*
 * Base for the timed steps that set up a map and drive input for tutorial recordings. Each step
 * carries a time and tile coords; subclasses implement Execute and may undo global changes in
 * PostStepsCleanup. The protected helpers write a tile field and push the change to the view only
 * when time is positive. ShowClickAt spawns a click effect, and a 16 by 16 grid drawn as a diamond
 * previews the tiles a step touches.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using Global;
using Model;
using Model.State;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using Utils;
using Mouse = UnityEngine.InputSystem.Mouse;
using Object = UnityEngine.Object;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    [Serializable]
    public abstract class PlacementInstruction
    {
        /// <summary>
        /// Steps at or below zero count as setup: the tile helpers skip the view sync, and
        /// PlaceBuilding queues its building instead of placing it.
        /// </summary>
        public float time;
        public Vector2Int coords;
        private float _;

        public abstract void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef);
        /// <summary>
        /// Does nothing by default; SetTimeScale overrides it to restore the time scale.
        /// </summary>
        public virtual void PostStepsCleanup() { }

        protected void ChangeTileTypeAt(Tile tile, Model.Type newType)
        {
            tile.type = newType;
            
            if (time > 0)
            {
                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(tile.x, tile.z));
            }
        }
        
        protected void ChangeTileHeight(Tile tile, int newHeight)
        {
            tile.height = newHeight;
            if (time > 0)
            {
                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(tile.x, tile.z));
            }
        }
        
        protected void ChangeTileConcreteHeight(Tile tile, int newHeight)
        {
            tile.concreteHeight = newHeight;
            if (time > 0)
            {
                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(tile.x, tile.z));
            }
        }
        
        protected void ChangeTileLakeHeight(Tile tile, int newHeight)
        {
            tile.height = newHeight;
            
            // The lake list is created on first use. Coordinates are appended without a duplicate
            // check, so the same tile given twice is listed twice.
            if (MonoSingleton<MapController>.Instance.MapState.tilesToReplaceWithLake == null)
                MonoSingleton<MapController>.Instance.MapState.tilesToReplaceWithLake = new List<Vector2Int>();                
            MonoSingleton<MapController>.Instance.MapState.tilesToReplaceWithLake.Add(new Vector2Int(tile.x, tile.z));
            
            if (time > 0)
            {
                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(tile.x, tile.z));
            }
        }

        protected void ShowClickAt(Vector3 position)
        {
            // Spawned under the fake cursor's parent, so the effect shares its transform
            // hierarchy.
            Object.Instantiate(RecordingStaticResources.Instance.clickPrefab, position, Quaternion.identity,
                FakeCursor.Instance.transform.parent);
        }
        
        protected bool[,] Preview = new bool[16, 16];
        
        protected virtual void CalcPreview()
        {
            // coords must lie in 0..15 on both axes or the indexing throws; subclasses call this
            // first and then add their own cells.
            Preview = new bool[16, 16];
            Preview[coords.x, coords.y] = true;
        }
        
        private void DrawPreview()
        {
            CalcPreview();
            GUILayout.BeginVertical(GUI.skin.box);
            int i = 0;
            // There are 32 rows whose lengths grow 1..16 and then shrink 15..0, so all 256 cells
            // fill rows 0 to 30 and the last row is empty.
            for (int j = 0; j < 32; j++)
            {
                if (j <= 15)
                {
                    i++;
                }
                else
                {
                    i--;
                }

                GUILayout.BeginHorizontal(GetMarginStyle());
                GUILayout.FlexibleSpace();
                for (int k = 0; k < i; k++)
                {
                    bool isTile = GetValueAt(j, k);
                    GUILayout.Label(isTile ? RecordingStaticResources.Instance.tileImageRed : RecordingStaticResources.Instance.tileImageBlack);
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            
            GUILayout.EndVertical();
        }

        private GUIStyle GetMarginStyle()
        {
            // The factor is 1, so the margins are -24 horizontal and -12 vertical; negative
            // margins make neighbouring labels overlap into the diamond.
            int horizMargin = (int)(-24 * (16f / 16f));
            int vertMargin = (int)(-12 * (16f / 16f));
            return new GUIStyle()
            {
                margin = new RectOffset(horizMargin, horizMargin, vertMargin, vertMargin)
            };
        }
        
        private bool GetValueAt(int i, int j)
        {
            int bottomI = 15;
            // Maps a row and a position in it to a grid cell: row 0 shows (15,15), row 15 runs
            // from (0,15) to (15,0), and row 30 shows (0,0).
            int di = bottomI - Mathf.Min(i, bottomI) + j;
            int dj = bottomI - j - Mathf.Max(0, i - bottomI);
            return Preview[di, dj];
        }
        
        /// <summary>
        /// Runtime class name, e.g. "PlaceCircle".
        /// </summary>
        public string GetInstructionName() => GetType().Name;
    }
}
