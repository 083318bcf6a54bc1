/*
 * Adds the Heat resource to every non-null tile within Range of the building, then appends the
 * building's own footprint deltas from ChangeToBuildingType.
 */
using System.Collections.Generic;
using Model.Commands;

namespace Model.Buildings.Nature
{
    [System.Serializable]
    public class Fissure : Building
    {
        public Fissure(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            var resourceDeltas = new List<Delta>();
            var tilesInRadius = GetTilesInCircle(Range);
            foreach (var tile in tilesInRadius)
            {
                // Missing tiles are skipped.
                if (tile == null)
                {
                    continue;
                }

                // Passing the tile's current type as the new type leaves the terrain unchanged, so
                // the delta only adds Heat.
                resourceDeltas.Add(new Delta(tile, tile.type, new List<Resource>{ Resource.Heat }));
                
            }
            resourceDeltas.AddRange(ChangeToBuildingType());
            return resourceDeltas;
        }

    }
}
