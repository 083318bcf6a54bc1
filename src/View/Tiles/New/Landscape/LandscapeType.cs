/*
 * Landscape kinds for tiles, from Empty (0) to Radiation (8).
 */
namespace View.Tiles.New.Landscape
{
	public enum LandscapeType
	{
		Empty,
		Ground,
		River,
		Beach,
		Ocean,
		WaterBelow,
		Ice,
		Concrete,
		Radiation
	}
}
