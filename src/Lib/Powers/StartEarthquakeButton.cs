/*
 * A screen-space button that stays over the centre of a group of tiles. Init averages the tiles'
 * world positions, and Update projects that point to the screen every frame, so the button follows
 * the area as the camera moves.
 */
using System.Collections.Generic;
using Controller.Map;
using DG.Tweening;
using Framework;
using Utils;
using Model;
using Model.Buildings.Tier2;
using UnityEngine;
using UnityEngine.UI;
using View.Audio;
using View.Handlers.Selection;
using View.Tiles.Gameplay;

namespace Lib.Powers
{
    public class StartEarthquakeButton : MonoBehaviour
    {
        private HashSet<Tile> _affectedTiles;
        Vector3 _com;

        /// <summary>
        /// Example: tiles at x 0, 2 and 4 give a centre at x 2.
        /// </summary>
        public void Init(HashSet<Tile> affectedTiles)
        {
            _affectedTiles = affectedTiles;
            _com = Vector3.zero;
            foreach (Tile tile in affectedTiles)
            {
                GameplayTile gameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(tile.x, tile.z);
                _com += gameplayTile.transform.position;
            }

            _com /= (float)affectedTiles.Count;
        }

        void Update()
        {
            transform.position = Camera.main.WorldToScreenPoint(_com);
        }

        public void PressButton()
        {
        }
    }
}
