/*
 * Serves as the base for terrain-painting powers. On each poll it targets the tile under the
 * cursor, and on a placement click it calls ChangeTiles and then deselects or continues.
 * Subclasses override ChangeTiles to rewrite the tiles within Range of HitTile; the base version
 * changes nothing.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Utils;
using View;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using Type = Model.Type;
using Model;
using Model.Commands;

namespace Lib.Powers
{
    public class ChangeTerrain : Power
    {
        private GameplayTile _targetPosition;
        public GameplayTile TargetPosition => _targetPosition;
        /// <summary>
        /// Circle radius in tiles, used both for the highlight and for the subclasses' changes; it
        /// can be edited in the Inspector.
        /// </summary>
        [SerializeField] private int _range = 3;
        public GameplayTile HitTile => _hitTile;
        public int Range => _range;
        
        /// <summary>
        /// Types a subclass leaves untouched. Each subclass that uses it assigns its own list
        /// inside ChangeTiles, so it is null before that call.
        /// </summary>
        protected List<Type> _disregardedTypes;

        public override HashSet<GameplayTile> GetHighlightTiles()
        {
            var result = new HashSet<GameplayTile>();
            if (_hitTile != null)
            {
                foreach (var tile in GetTilesInCircle(_range, _hitTile))
                {
                    result.Add(tile);
                }
            }
            return result;
        }

        /// <summary>
        /// The first poll after the power becomes not ready only marks it ready, so a click is
        /// acted on from the next poll onward.
        /// </summary>
        public override void PollInput()
        {
            if (IsReady)
            {
                _hitTile = MonoSingleton<SelectionHandler>.Instance.GetGameplayTileAtCursor();
                if (MonoSingleton<ControlsHandler>.Instance.PlaceBuildingButtonClick())
                {
                    ChangeTiles();
                    DeselectOrContinue();
                }
            }
            else
            {
                SetReady(true);
            }
        }

        public virtual void ChangeTiles()
        {
        }


        public override void SelectPower()
        {
            print("Select");
        }

        public override void DeselectPower()
        {
            print("Deselect");
        }
    }
}
