/*
 * Describes a tile conversion for an animal group: input and output types, plus the height band,
 * water distance and adjacency a tile must meet. IsSuitableForConversion requires all three checks
 * to pass.
 */
using System;
using System.Text;
using Model;
using Type = Model.Type;

namespace Data
{
    [Serializable]
    public class AnimalTileConversionData
    {
        public int heightBottom = -99;

        public int heightTop = 99;

        /// <summary>
        /// 9999 or more turns the water check off; a smaller value requires the tile to be within
        /// that distance of water or ocean.
        /// </summary>
        public int maxDistanceFromWater = 9999;

        public Type[] inputTypes;
        public Type outputType;

        public bool onlyAdjacentToSameType;

        public bool IsSuitableForConversion(Tile tile)
        {
            return InSuitableHeight(tile) && IsSuitableAdjacency(tile) && InRangeOfWater(tile);
        }

        public bool IsSuitableAdjacency(Tile tile)
        {
            // When set, a tile qualifies only if one of its four neighbours already has
            // outputType.
            if (!onlyAdjacentToSameType) return true;

            foreach (var neighbour in tile.Get4Neighbours())
            {
                if (neighbour.type == outputType) return true;
            }

            return false;
        }

        public bool InSuitableHeight(Tile tile)
        {
            // Both bounds are inclusive, e.g. heightBottom 0 and heightTop 2 accept heights 0, 1
            // and 2.
            return !(tile.HeightForAnimals < heightBottom) && !(tile.HeightForAnimals > heightTop);
        }

        public bool InRangeOfWater(Tile tile)
        {
            if (maxDistanceFromWater >= 9999) return true; // Max so no check needed.

            return (tile.distanceHelper.IsTileInRangeOfWater(maxDistanceFromWater) ||
                    tile.distanceHelper.IsTileInRangeOfOcean(maxDistanceFromWater));
        }

        public string GetInputTypesString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Input Types: ");

            var firstType = true;
            foreach (var inputType in inputTypes)
            {
                if (firstType) firstType = false;
                else stringBuilder.Append(", ");
                
                stringBuilder.Append(inputType.ToString());
            }

            if (firstType)
                stringBuilder.Append("<none>");

            return stringBuilder.ToString();
        }
    }
}
