/*
 * Achievement identifiers, implicitly numbered from 0: thirteen Complete-mission entries (0 to
 * 12), four Complete-Conditions entries (13 to 16) and ten others (17 to 26). Because no value is
 * explicit, inserting a member shifts the number of every later one.
 */
namespace External
{
	public enum Achievement
	{
		CompleteTemperateRiver,
		CompleteTemperateBSide,
		CompleteTemperateBay,
		CompleteTemperateHillAndDale,
		CompleteTropicalIsland,
		CompleteTropicalBSide,
		CompleteTropicalCaldera,
		CompletePolarVolcano,
		CompletePolarBSide,
		CompleteSubpolarRiver,
		CompleteCoastalCity,
		CompleteCityBSide,
		CompleteContinentalOutskirt,

		CompleteTemperateConditions,
		CompleteTropicalConditions,
		CompletePolarConditions,
		CompleteCityConditions,

		HundredPercentRestored,
		OceanArchipelago,
		AnimalObservatoryIntersection,
		MinecraftRocks,
		AerialView,
		Screensaver,
		Goldilocks,
		LavaVolcano,
		BurnItAllDown,
		AnimalHappinessHigh
	}
}
