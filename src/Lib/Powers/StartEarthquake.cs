/*
 * A power that highlights every tile of the seismic resonator polygons on the map and places one
 * on-screen StartEarthquakeButton for each polygon. GetHighlightTiles builds the tiles and buttons
 * once and caches the tiles in a static set. SelectPower and DeselectPower clear that cache so the
 * next call rebuilds it, and DeselectPower also destroys the buttons.
 */
using System.Collections.Generic;
using Controller.Map;
using Framework;
using Utils;
using Model;
using Model.Buildings.Tier2;
using View.Buildings.Tier2;
using View.Tiles.Gameplay;
using UnityEngine;
using View.Audio;
using View.Handlers.Selection;

namespace Lib.Powers
{
    public class StartEarthquake : Power
    {
        [SerializeField] private StartEarthquakeButton earthquakeButton;
        [SerializeField] private Canvas canvasParent;

        private static HashSet<GameplayTile> _highlight;
        private int _currentIdx = 0;
        private List<StartEarthquakeButton> _earthquakeButtons;

        /// <summary>
        /// While the cache is set, returns it without creating new buttons. Each build makes one
        /// button per polygon and sets it as the canvas's first child, so it draws behind the
        /// canvas's other children.
        /// </summary>
        public override HashSet<GameplayTile> GetHighlightTiles()
        {
            if (_highlight != null)
            {
                return _highlight;
            }

            _highlight = new HashSet<GameplayTile>();
            _earthquakeButtons = new List<StartEarthquakeButton>();
            List<HashSet<Tile>> polygons = SeismicResonator.GetPolygonsOnMap();
            
            
            foreach (HashSet<Tile> polygon in polygons)
            {
                foreach (Tile tile in polygon)
                {
                    _highlight.Add(MonoSingleton<MapController>.Instance.GetGameplayTile(tile.x, tile.z));
                }
                
                StartEarthquakeButton startEarthquakeButton = Instantiate(earthquakeButton, canvasParent.transform);
                startEarthquakeButton.transform.SetAsFirstSibling();
                startEarthquakeButton.Init(polygon);
                _earthquakeButtons.Add(startEarthquakeButton);
            }
            
            return _highlight;
        }

        public override void PollInput()
        {
        }

        public override void SelectPower()
        {
            _highlight = null;
        }

        public override void DeselectPower()
        {
            if (_earthquakeButtons != null)
            {
                foreach (StartEarthquakeButton button in _earthquakeButtons)
                {
                    if (button)
                    {
                        Destroy(button.gameObject);
                    }
                }
            }
            
            _highlight = null;
        }

        /// <summary>
        /// Maps grid points to tiles, reading each point's y as the map's z, and skips points that
        /// have no tile.
        /// </summary>
        private static List<GameplayTile> GetTilesFromLine(Vector2Int[] line)
        {
            List<GameplayTile> tiles = new List<GameplayTile>();
            foreach (Vector2Int point in line)
            {
                GameplayTile tile = MonoSingleton<MapController>.Instance.GetGameplayTile(point.x, point.y);
                if (tile)
                {
                    tiles.Add(tile);
                }
            }

            return tiles;
        }
    }
}
