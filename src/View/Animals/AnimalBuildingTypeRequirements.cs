/*
 * Keeps the tile-type evaluation of AnimalTileTypeRequirements and only fills {0} with the
 * localized name of the first listed type, read from key Building.{type}.Name.
 */
using Controller;
using Utils;

namespace View.Animals
{
    public class AnimalBuildingTypeRequirements : AnimalTileTypeRequirements
    {
        public override string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult)
        {
            var key = $"Building.{tileTypes[0]}.Name";
            var foundName = MonoSingleton<StringsController>.Instance.GetStringOrDefault(key);

            return string.Format(locString, foundName);
        }
    }
}
