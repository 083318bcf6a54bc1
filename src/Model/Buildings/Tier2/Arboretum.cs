/*
 * Plants vegetation within a climate-adjusted radius. In the Polar region every affected tile
 * becomes boreal forest. Elsewhere a tile becomes tropical forest where the climate map data
 * allows trees, and greenery otherwise. Generation stores the climate, locks every coordinate,
 * footprint included, and returns the deltas sorted by distance. RunPreCommandPlacementLogic
 * relies on that stored climate and lock list to unlock ideal coordinates.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier2
{
    [System.Serializable]
    public class Arboretum : Building, IHasClimateEffectivenessRange
    {
        private List<Vector2Int> _idealCoords;
        private ClimateEffectivenessRange _climateRange;

        public List<Vector2Int> IdealCoords => _idealCoords;
        public ClimateEffectivenessRange ClimateRange => _climateRange;

        public Arboretum(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
            _idealCoords = new List<Vector2Int>();
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            _climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);
            
            // The returned list is extended in place with the footprint deltas.
            var deltas = CalcDeltasForClimateRange(_climateRange);
            deltas.AddRange(ChangeToBuildingType());
            
            CoordsToLock = new List<Vector2Int>();
            foreach (var d in deltas)
            {
                CoordsToLock.Add(new Vector2Int(d.x, d.z));
            }
            
            // The lock list is filled before sorting, so its order follows generation order, not
            // distance.
            return SortDeltasByDistanceToBuilding(deltas);
        }

        public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange)
        {
            var climateModifier = ClimateEffectivenessHelper.GetModifiedRange(this, climateRange, Range);
                
            return GetDeltasInCircle(climateModifier);
        }

        /// <summary>
        /// Walks the filled circle centred on the building's origin tile, skipping null tiles and
        /// tiles that AffectsType rejects.
        /// </summary>
        private List<Delta> GetDeltasInCircle(int range)
        {
            var deltas = new List<Delta>();
            var mapState = MapController.Instance.MapState;
            var originTile = mapState.GetTile(x, z);
            var circleCoords = Utils.CartesianUtils.GetFilledCircle(range, new Vector2Int(originTile.x, originTile.z));

            foreach (var coord in circleCoords)
            {
                var tile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
                if (tile == null || !AffectsType(tile.type))
                {
                    continue;
                }

                Type type;
                // The region is checked for every tile, but it gives the same answer each time, so
                // in a polar game every delta gets the same type.
                if (GameController.Instance.Region == Region.Polar)
                {
                    type = Type.BorealForest;
                }
                else
                {
                    // Outside polar maps, the tree check needs a game state with climate map data.
                    type = GameController.Instance.GameState.climateState.MapData.CanBeTree(tile)
                        ? Type.TropicalForest
                        : Type.Greenery;
                }

                deltas.Add(new Delta(tile, type));
            }

            return deltas;
        }

        public override void RunPreCommandPlacementLogic(Command c)
        {
            if (_climateRange == ClimateEffectivenessRange.Ideal)
            {
                _idealCoords = ClimateEffectivenessHelper.GetIdealCoords(this);
                
                // Lock any non ideal tiles
                foreach (var ideal in _idealCoords)
                {
                    if (CoordsToLock.Contains(ideal))
                    {
                        CoordsToLock.Remove(ideal);
                    }
                }
            }
        }
    }
}
