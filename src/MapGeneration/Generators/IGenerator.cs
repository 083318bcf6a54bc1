/*
 * Map generators build a MapState from a given GameState through one method.
 */
using Model.State;

namespace MapGeneration.Generators
{
	public interface IGenerator
	{
		public MapState GenerateMap(GameState gameState);
	}
}
