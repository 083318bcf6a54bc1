/*
 * Builds a plant that gives Sunlight and Heat to every tile within Range and clears snow from
 * snowy tiles there. Once the command is placed, it refreshes fluid sources next to the changed
 * tiles.
 */
using Lib;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.State;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using Type = Model.Type;
using Controller.Map;
using Utils;
using System.Linq;
using UnityEngine;

namespace Model.Buildings.Tier2
{
    [Serializable]
    public class SolarAmplifier : Building
    {
        //_________Ctor_______

        public SolarAmplifier(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }
        
        //____Base overrides______

        public override bool AllowedOnTile(Tile tile)
        {
            return tile != null && tile.type.IsBuildableLand();
        }

        /// <summary>
        /// Every tile type counts as affected by this building.
        /// </summary>
        protected override bool AffectsType(Type tileType)
        {
            return true;
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            // Deltas are gathered in a HashSet, then listed together with the building-type deltas
            // and sorted by distance to the building.
            var deltas = new HashSet<Delta>();
            var plant = MapController.Instance.MapState.GetTile(x, z);

            Vector2Int[] circleCoords = CartesianUtils.GetFilledCircle(this.Range, new Vector2Int(plant.x, plant.z));

            CoordsToLock = new List<UnityEngine.Vector2Int>();

            foreach (var vect in circleCoords)
            {
                MapState mapState = MapController.Instance.MapState;
                Tile tile = mapState.GetTile(vect.x, vect.y);
                if (tile != null)
                {
                    // Snowy tiles take the type TileRules reports beneath them and are locked;
                    // other tiles keep their type and stay unlocked, though all of them gain
                    // Sunlight and Heat.
                    if (tile.type.IsSnowy())
                    {
                        deltas.Add(new Delta(
                            tile,
                            TileRules.GetTypeBeneathAtTile(tile), new List<Resource> { Resource.Sunlight, Resource.Heat }, null, -99,
                            null, null, true, -98, -1, -1, -1, false, false));
                        CoordsToLock.Add(new Vector2Int(tile.x, tile.z));
                    }
                    else
                    {
                        deltas.Add(new Delta(
                            tile, 
                            tile.type, new List<Resource> { Resource.Sunlight, Resource.Heat }, null, -99, 
                            null, null, true, -98, -1, -1, -1, false, false));
                    }
                }
            }

            var changeToBuildingTypeDeltas = ChangeToBuildingType();

            List<Delta> result = deltas.ToList();
            result.AddRange(changeToBuildingTypeDeltas);
            return SortDeltasByDistanceToBuilding(result);
        }

        public override void RunPostCommandPlacementLogic(Command c)
        {
            base.RunPostCommandPlacementLogic(c);

            // Neighbouring fluid sources are refreshed after the terrain under them may have
            // changed.
            FluidSourceRefresher fluidSourceRefresher = new FluidSourceRefresher();
            fluidSourceRefresher.RefreshAnyAdjacentFluidSources(c.deltas);
        }
    }
}
