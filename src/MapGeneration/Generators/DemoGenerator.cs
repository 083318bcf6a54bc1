/*
 * Builds a general map. It places cliffs and a main top-to-bottom river, then a smaller river and
 * rocks beside each cliff, plus quarter-point rocks with trees on larger maps, before a river
 * cleanup pass. If the profile has not played the tutorial, the edge pickers move the river's
 * endpoints, and the lower-left quarter is flattened to height-0 Wasteland with a fixed layout of
 * rocks and trees.
 */
using System.Linq;
using Global;
using Utils;
using Config;
using Model;
using Model.State;
using UnityEngine;

namespace MapGeneration.Generators
{
	public class DemoGenerator : IGenerator
	{
		public MapState GenerateMap(GameState gameState)
        {
			var mapGenData = new MapGenData(GameConstants.MapSize);
			ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, true, gameState, true);

			for(var i = 0; i < 7; i++)
            {
				CliffCreator.CreateCliffAt(mapGenData, mapGenData.GetRandomPoint(), mapGenData.random.Next(10, 15));
			}

			var majorRiver = RiverCreator.CreateRiver(mapGenData, GetRandomTileOnTopEdge(ref mapGenData), GetRandomTileOnBotEdge(ref mapGenData), 2, true);

			CliffCreator.SmoothCliffs(mapGenData, 1);
			// For each cliff centre, a smaller river runs from a random main-river tile, named end
			// and passed first, to open ground near the cliff. A null from GetNonObstacleNear
			// skips that feature.
			foreach (var cliff in mapGenData.cliffCentres)
			{
				// Add some rivers by the cliffs
				var start = majorRiver[mapGenData.random.Next(0, majorRiver.Count)];
				var end = mapGenData.tiles[start.vector2Int.x, start.vector2Int.y];
				var destination = mapGenData.GetNonObstacleNear(cliff, null, 1, 100);
				if (destination != null)
				{
					RiverCreator.CreateRiver(mapGenData, end, destination, 1, false);
				}


				// Add some rocks by the cliffs
				var rockLocation = mapGenData.GetNonObstacleNear(cliff, null, 1, 100);
				if (rockLocation != null)
				{
					RockCreator.CreateRockCluster(mapGenData, rockLocation, 3, 1);
				}
			}


			foreach (var centre in new[]
			{
				new Vector2Int(mapGenData.Size / 4, mapGenData.Size / 4),
				new Vector2Int(mapGenData.Size / 4 * 3, mapGenData.Size / 4 * 3),
				new Vector2Int(mapGenData.Size / 4, mapGenData.Size / 4 * 3),
				new Vector2Int(mapGenData.Size / 4 * 3, mapGenData.Size / 4)
			})
			{
				var p = CartesianUtils.GetRandomPointOnCircle(mapGenData.random.Next(mapGenData.Size / 20, mapGenData.Size / 10), centre, mapGenData.random);
				RockCreator.CreateRockCluster(mapGenData, p);
				// Trees are added only when Size is at least 64.
				if (mapGenData.Size >= 64)
					TreeCreator.CreateTreeNear(mapGenData, p, mapGenData.random.Next(mapGenData.Size / 10, mapGenData.Size / 6));
			}
			// CleanRivers returns a replacement array, and the tutorial clearing below writes into
			// that array.
			mapGenData.tiles = RiverCreator.CleanRivers(mapGenData.tiles);
			// Clearing runs after all features, so any cliff, river or rock with x and y below
			// Size / 2 is overwritten; the fixed rocks and trees then go on bare ground.
			if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedTutorial)
			{
				for (var x = 0; x < mapGenData.Size / 2; x++)
				{
					for (var y = 0; y < mapGenData.Size / 2; y++)
					{
						mapGenData.tiles[x, y].type = Type.Wasteland;
						mapGenData.tiles[x, y].height = 0;
					}
				}

				RockCreator.CreateRockCluster(mapGenData, new Vector2Int(16, 16), 1, 0);
				RockCreator.CreateRockCluster(mapGenData, new Vector2Int(5, 28), 1, 0);
				RockCreator.CreateRockCluster(mapGenData, new Vector2Int(28, 5), 1, 0);
				RockCreator.CreateRockCluster(mapGenData, new Vector2Int(28, 28), 1, 0);
				RockCreator.CreateRockCluster(mapGenData, new Vector2Int(4, 4), 1, 0);

				TreeCreator.CreateTreeNear(mapGenData, new Vector2Int(27, 27), 3);
				TreeCreator.CreateTreeNear(mapGenData, new Vector2Int(5, 27), 3);
				TreeCreator.CreateTreeNear(mapGenData, new Vector2Int(27, 5), 3);
				TreeCreator.CreateTreeNear(mapGenData, new Vector2Int(5, 5), 3);
			}

			return new MapState(mapGenData.tiles, mapGenData.seed);
		}

		private Tile GetRandomTileOnTopEdge(ref MapGenData mapGenData)
		{
			if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedTutorial)
			{
				// Before the tutorial, the top endpoint's x is drawn between Size / 6 and Size /
				// 2, and the bottom one's between Size / 2 and 2 * Size / 3, instead of the middle
				// third.
				return mapGenData.tiles[mapGenData.random.Next(mapGenData.Size / 6, mapGenData.Size / 2), mapGenData.Size - 1];
			}

			return mapGenData.tiles[mapGenData.random.Next(mapGenData.Size / 3, mapGenData.Size * 2 / 3), mapGenData.Size - 1];
		}

		private Tile GetRandomTileOnBotEdge(ref MapGenData mapGenData)
		{
			if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedTutorial)
			{
				return mapGenData.tiles[mapGenData.random.Next(mapGenData.Size / 2, mapGenData.Size * 2 / 3), 0];
			}

			return mapGenData.tiles[mapGenData.random.Next(mapGenData.Size / 3, mapGenData.Size * 2 / 3), 0];
		}
	}
}
