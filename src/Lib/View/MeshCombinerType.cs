/*
 * Mesh-combiner kinds with fixed numbers: None is 0, the 5X5 variants are 1 to 7, and the
 * whole-map variants are 101 to 109.
 */
namespace Lib.View
{
	public enum MeshCombinerType
	{
		None = 0,
		LayeredGround5X5 = 1,
		LayeredWater5X5 = 2,
		LayeredWaterFloor5X5 = 3,
		LayeredConcrete5X5 = 4,
		LayeredConcreteMoss5X5 = 5,
		LayeredCornice5X5 = 6,
		Rubble5X5 = 7,

		CliffFaceWholeMap = 101,

		LayeredWaterFloorWholeMap = 102,
		LayeredConcreteWholeMap = 103,
		LayeredConcreteMossWholeMap = 104,
		LayeredCorniceWholeMap = 105,
		LavaWholeMap = 106,
		LayeredWaterWholeMap = 107,
		RubbleWholeMap = 108,
		CityEdgesWholeMap = 109
	}
}
