/*
 * Builds a hill-and-dale map: cliff plateaus around nine points, six lakes, rivers from lakes to
 * cliffs with rocks and trees near each cliff, then a random rotation of the whole grid. All
 * randomness comes from mapGenData.random, so every value depends on the order of the draws below,
 * and adding or moving one shifts all later results. Obstacles are set up without clearing the
 * edges. After river cleanup a height pass makes sure no tile above height 1 has a 4-neighbour
 * below height 1.
 */
using System;
using System.Collections.Generic;
using Global;
using MapGeneration;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace MapGeneration.Generators;

public class HillAndDale : IGenerator
{
	public MapState GenerateMap(GameState gameState)
	{
		MapGenData mapGenData = new MapGenData(global::Config.GameConstants.MapSize);
		ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, clearEdges: false, gameState);
		// Six points vary within small boxes (System.Random.Next excludes the upper bound, so
		// Next(12, 16) gives 12..15), and three are fixed near the (1, 62), (62, 62) and (62, 1)
		// corners.
		List<Tile> cliffPoints = new List<Tile>
		{
			mapGenData.GetTile(mapGenData.random.Next(12, 16), mapGenData.random.Next(47, 51)),
			mapGenData.GetTile(mapGenData.random.Next(11, 15), mapGenData.random.Next(25, 29)),
			mapGenData.GetTile(mapGenData.random.Next(32, 36), mapGenData.random.Next(7, 10)),
			mapGenData.GetTile(mapGenData.random.Next(33, 37), mapGenData.random.Next(33, 37)),
			mapGenData.GetTile(mapGenData.random.Next(45, 49), mapGenData.random.Next(48, 52)),
			mapGenData.GetTile(mapGenData.random.Next(51, 54), mapGenData.random.Next(21, 25)),
			mapGenData.GetTile(1, 62),
			mapGenData.GetTile(62, 62),
			mapGenData.GetTile(62, 1)
		};
		foreach (Tile cliffPoint in cliffPoints)
		{
			// Radius 8..17 for the first tier, which sits at height 1.
			int cliffRadius = mapGenData.random.Next(8, 18);
			CliffCreator.CreateCliffAt(mapGenData, cliffPoint, cliffRadius, 1, false, false);
			if (mapGenData.random.Value() > 0.5f)
			{
				// Optional second tier at height 2 sized up to 30% of the first; for cliffRadius = 10 that
				// gives 0 to 3.
				CliffCreator.CreateCliffAt(mapGenData, cliffPoint, Mathf.RoundToInt(cliffRadius * 0.3f * mapGenData.random.Value()), 2, false, false);
			}
		}
		CliffCreator.SmoothCliffs(mapGenData, 1, Model.Type.None);
		List<Tile> lakePoints = new List<Tile>
		{
			mapGenData.GetTile(mapGenData.random.Next(22, 26), mapGenData.random.Next(21, 25)),
			mapGenData.GetTile(mapGenData.random.Next(28, 32), mapGenData.random.Next(48, 52)),
			mapGenData.GetTile(mapGenData.random.Next(3, 7), mapGenData.random.Next(39, 43)),
			mapGenData.GetTile(mapGenData.random.Next(52, 56), mapGenData.random.Next(37, 41)),
			mapGenData.GetTile(mapGenData.random.Next(47, 51), mapGenData.random.Next(8, 12)),
			mapGenData.GetTile(mapGenData.random.Next(7, 11), mapGenData.random.Next(6, 10))
		};
		foreach (Tile lakePoint in lakePoints)
		{
			// Lake size argument from Next(5, 10), giving 5..9.
			LakeCreator.CreateLakeAt(mapGenData, lakePoint, mapGenData.random.Next(5, 10));
		}
		List<Tile> riverSources = new List<Tile>(lakePoints);
		Tile rockTile;
		// Shuffle reorders cliffPoints in place; with 9 cliff points and 6 lakes every cliff gets a
		// river, as riverSources is never emptied.
		foreach (Tile cliffPoint in Shuffle(cliffPoints, mapGenData.random))
		{
			if (riverSources.Count == 0)
			{
				break;
			}
			// Lakes are picked with replacement, so one lake can feed several cliffs while another
			// feeds none.
			Tile source = riverSources[mapGenData.random.Next(0, riverSources.Count)];
			RiverCreator.CreateRiver(mapGenData, source, cliffPoint, 1);
			// A rock cluster is placed only when a non-obstacle tile is found near the cliff
			// point.
			rockTile = mapGenData.GetNonObstacleNear(cliffPoint, null, 1, 100);
			if (rockTile != null)
			{
				RockCreator.CreateRockCluster(mapGenData, rockTile, 3, 1);
			}
			// The last argument is Next(Size / 10, Size / 6); for Size 64 that is Next(6, 10),
			// giving 6..9.
			TreeCreator.CreateTreeNear(mapGenData, new Vector2Int(cliffPoint.x, cliffPoint.z), mapGenData.random.Next(mapGenData.Size / 10, mapGenData.Size / 6));
		}
		UnityEngine.Vector2Int[] clusterPoints;
		foreach (Tile lakePoint in lakePoints)
		{
			// About half the lakes get a Wasteland cluster of radius 2 at their centre, written
			// straight into tiles[,] after an explicit bounds check.
			if (!(mapGenData.random.Value() <= 0.5f))
			{
				clusterPoints = CartesianUtils.GetClusterAt(new Vector2Int(lakePoint.x, lakePoint.z), 2f, 1, 3, mapGenData.random);
				for (int j = 0; j < clusterPoints.Length; j++)
				{
					Vector2Int v = clusterPoints[j];
					if (mapGenData.IsWithinBounds(v.x, v.y))
					{
						mapGenData.tiles[v.x, v.y].type = Model.Type.Wasteland;
					}
				}
			}
		}
		// Cleanup runs after every river and lake edit and before the height pass, and the array
		// it returns replaces tiles.
		mapGenData.tiles = RiverCreator.CleanRivers(mapGenData.tiles);
		// Single pass: each tile above height 1 lifts its 4-neighbours below 1 up to 1; for
		// example, a height-2 tile beside a height-0 tile makes that tile height 1.
		foreach (Tile tile in mapGenData.tiles)
		{
			if (tile != null && tile.height > 1)
			{
				foreach (Tile neighbour in tile.Get4Neighbours(mapGenData.tiles))
				{
					if (neighbour != null && neighbour.height < 1)
					{
						neighbour.height = 1;
					}
				}
			}
		}
		// Four equal chances: one clockwise turn, one anticlockwise, two clockwise turns, or no
		// change.
		float rotationRoll = mapGenData.random.Value();
		if (rotationRoll < 0.25f)
		{
			mapGenData.tiles = MapRotator.RotateMatrix(mapGenData, mapGenData.tiles, clockwise: true);
		}
		else if (rotationRoll < 0.5f)
		{
			mapGenData.tiles = MapRotator.RotateMatrix(mapGenData, mapGenData.tiles, clockwise: false);
		}
		else if (rotationRoll < 0.75f)
		{
			mapGenData.tiles = MapRotator.RotateMatrix(mapGenData, mapGenData.tiles, clockwise: true);
			mapGenData.tiles = MapRotator.RotateMatrix(mapGenData, mapGenData.tiles, clockwise: true);
		}
		// Rotation comes last, so the fixed corner and box coordinates above can end up in any of
		// four orientations.
		return new MapState(mapGenData.tiles, mapGenData.seed);
	}

	private Tile GetRandomTileOnTopEdge(ref MapGenData mapGenData)
	{
		if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedTutorial)
		{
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

	/// <summary>
	/// Fisher-Yates shuffle; Range(0, n + 1) lets an element stay where it is, and the list is
	/// changed in place.
	/// </summary>
	private static IList<T> Shuffle<T>(IList<T> list, System.Random random)
	{
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int index = random.Range(0, n + 1);
			T value = list[index];
			list[index] = list[n];
			list[n] = value;
		}
		return list;
	}
}
