/*
 * Photo stamp kinds: Animal, AnimalMineral and Mineral, numbered 0 to 2.
 */
namespace Photography.Stamps
{
	public enum StampType
	{
		Animal,
		AnimalMineral,
		Mineral
	}
}
