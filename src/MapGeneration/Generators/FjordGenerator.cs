/*
 * Builds a fjord-shaped map in a fixed order of passes on one MapGenData grid and returns it as a
 * MapState with a per-tile typesBeneath array. Water comes first: an inlet basin and a channel
 * down to the z = 0 edge, later marked as obstacles. Then land rims and edge bands are raised to
 * height 1, rocks are scattered, a few water spots are deepened and rivers are drawn. Ash is
 * spread by Perlin noise, and last every non-water tile is covered with DirtySnow while its
 * earlier type is kept in typesBeneath. Most coordinates are literal numbers up to 64, while array
 * sizes and several loops use GameConstants.MapSize or mapData.Size.
 */
using System;
using System.Collections.Generic;
using MapGeneration;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace MapGeneration.Generators;

public class FjordGenerator : IGenerator
{
	public MapState GenerateMap(GameState gameState)
	{
		MapGenData mapData = new MapGenData(global::Config.GameConstants.MapSize);
		// Flat index m * Size + n for tile (m, n); it is filled only in the final pass, so water
		// tiles keep the array's default value.
		Model.Type[] typesBeneath = new Model.Type[global::Config.GameConstants.MapSize * global::Config.GameConstants.MapSize];

		// Local helper that lowers every DirtyOcean tile still at height -2 in the 3x3 block
		// centred on tile to -3, skipping null results from GetTile.
		void CreateDeepArea(Tile tile)
		{
			for (int i = -1; i <= 1; i++)
			{
				for (int j = -1; j <= 1; j++)
				{
					Tile blockTile = mapData.GetTile(tile.x + i, tile.z + j);
					if (!(blockTile == null) && blockTile.type == Model.Type.DirtyOcean && blockTile.height == -2)
					{
						mapData.SetTileHeight(blockTile.x, blockTile.z, -3);
					}
				}
			}
		}
		// The base terrain and obstacle grid come from this call, and every later pass writes over
		// it.
		ObstacleCreator.SetUpMapAndCreateObstacles(mapData, clearEdges: true, gameState);
		// Inlet: a roughly round water basin of radius 22 around (32, 20), at height -2.
		foreach (Vector2Int inletPoint in CartesianUtils.GetFilledImperfectCircle(22, new Vector2Int(32, 20), 1.5f, 2, mapData.random))
		{
			mapData.SetTile(inletPoint.x, inletPoint.y, Model.Type.DirtyOcean, -2);
		}
		// Channel: columns x = 24..45 (i + 32 - 8) over rows z = 0..17, all water at -2.
		for (int i = 0; i < 22; i++)
		{
			for (int j = 0; j < 18; j++)
			{
				Vector2Int channelPoint = new Vector2Int(i + 32 - 8, j);
				mapData.SetTile(channelPoint.x, channelPoint.y, Model.Type.DirtyOcean, -2);
				// Only the two outer columns (x = 24 and x = 45) get bumps: a 25% chance (Value()
				// > 0.75), then a 50/50 split between widening the water and pushing land into it.
				if (i == 0 || i == 21)
				{
					if (mapData.random.Value() > 0.75f)
					{
						if (mapData.random.Value() > 0.5f)
						{
							foreach (Vector2Int bumpPoint in CartesianUtils.GetClusterAt(channelPoint, 1.4f, 1, 2, mapData.random))
							{
								mapData.SetTile(bumpPoint.x, bumpPoint.y, Model.Type.DirtyOcean, -2);
							}
						}
						else
						{
							foreach (Vector2Int bumpPoint in CartesianUtils.GetClusterAt(channelPoint, 1.4f, 1, 2, mapData.random))
							{
								mapData.SetTile(bumpPoint.x, bumpPoint.y, Model.Type.Wasteland, 0);
								// The bounds check guards the direct obstacles index, since
								// cluster points around row z = 0 can fall outside the grid.
								if (mapData.IsWithinBounds(bumpPoint))
								{
									// Land bumps are cleared as obstacles here; the next pass then
									// flags every remaining water tile again.
									mapData.obstacles[bumpPoint.x, bumpPoint.y].isObstacle = false;
								}
							}
						}
					}
				}
			}
		}
		// Every DirtyOcean tile, bump water included, becomes an obstacle before the later
		// GetNonObstacleNear lookups for rocks and river ends.
		for (int k = 0; k < mapData.Size; k++)
		{
			for (int l = 0; l < mapData.Size; l++)
			{
				if (mapData.tiles[k, l].type == Model.Type.DirtyOcean)
				{
					mapData.obstacles[k, l].isObstacle = true;
				}
			}
		}
		// Two rims of radius 32 centred on the corners (64, 64) and (0, 64) raise land to height
		// 1.
		foreach (Vector2Int rimPoint in CartesianUtils.GetFilledImperfectCircle(32, new Vector2Int(64, 64), 1.5f, 2, mapData.random))
		{
			mapData.SetTile(rimPoint.x, rimPoint.y, Model.Type.Wasteland, 1);
		}
		foreach (Vector2Int rimPoint in CartesianUtils.GetFilledImperfectCircle(32, new Vector2Int(0, 64), 1.5f, 2, mapData.random))
		{
			mapData.SetTile(rimPoint.x, rimPoint.y, Model.Type.Wasteland, 1);
		}
		// Three bands four tiles wide are set to height 1: x = 60..63, x = 0..3 and z = 60..63;
		// the inner row of each (x = 60, x = 3, z = 60) gets a 20% chance per tile of a small
		// extra cluster.
		for (int l = 60; l < 64; l++)
		{
			for (int k = 0; k < 64; k++)
			{
				Vector2Int bandPoint = new Vector2Int(l, k);
				mapData.SetTile(bandPoint.x, bandPoint.y, Model.Type.Wasteland, 1);
				if (l == 60 && mapData.random.Value() > 0.8f)
				{
					foreach (Vector2Int clusterPoint in CartesianUtils.GetClusterAt(bandPoint, 1.2f, 1, 3, mapData.random))
					{
						mapData.SetTile(clusterPoint.x, clusterPoint.y, Model.Type.Wasteland, 1);
					}
				}
			}
		}
		for (int m = 0; m < 4; m++)
		{
			for (int n = 0; n < 64; n++)
			{
				Vector2Int bandPoint = new Vector2Int(m, n);
				mapData.SetTile(bandPoint.x, bandPoint.y, Model.Type.Wasteland, 1);
				if (m == 3 && mapData.random.Value() > 0.8f)
				{
					foreach (Vector2Int clusterPoint in CartesianUtils.GetClusterAt(bandPoint, 1.2f, 1, 3, mapData.random))
					{
						mapData.SetTile(clusterPoint.x, clusterPoint.y, Model.Type.Wasteland, 1);
					}
				}
			}
		}
		int x = 0;
		while (x < 64)
		{
			for (int l = 60; l < 64; l++)
			{
				Vector2Int bandPoint = new Vector2Int(x, l);
				mapData.SetTile(bandPoint.x, bandPoint.y, Model.Type.Wasteland, 1);
				if (l == 60 && mapData.random.Value() > 0.8f)
				{
					foreach (Vector2Int clusterPoint in CartesianUtils.GetClusterAt(bandPoint, 1.2f, 1, 3, mapData.random))
					{
						mapData.SetTile(clusterPoint.x, clusterPoint.y, Model.Type.Wasteland, 1);
					}
				}
			}
			x++;
		}
		// Four rock clusters of size 1 at the quarter points of the map, then 12 more with a size
		// from Range(4, 8) near random interior tiles.
		RockCreator.CreateRockCluster(mapData, RockCreator.GetPointAsFunctionOfMapSize(mapData, 0.25f, 0.75f), 1, 0);
		RockCreator.CreateRockCluster(mapData, RockCreator.GetPointAsFunctionOfMapSize(mapData, 0.25f, 0.25f), 1, 0);
		RockCreator.CreateRockCluster(mapData, RockCreator.GetPointAsFunctionOfMapSize(mapData, 0.75f, 0.25f), 1, 0);
		RockCreator.CreateRockCluster(mapData, RockCreator.GetPointAsFunctionOfMapSize(mapData, 0.75f, 0.75f), 1, 0);
		for (int i = 0; i < 12; i++)
		{
			Tile rockTile = mapData.GetNonObstacleNear(new Vector2Int(mapData.random.Range(1, mapData.Size - 1), mapData.random.Range(1, mapData.Size - 1)), 1);
			RockCreator.CreateRockCluster(mapData, rockTile, mapData.random.Range(4, 8), 2);
		}
		// Deep spots sit at fixed points in the inlet and channel; only tiles that are still water
		// at -2 by now are lowered to -3.
		CreateDeepArea(mapData.GetTile(38, 22));
		CreateDeepArea(mapData.GetTile(27, 21));
		CreateDeepArea(mapData.GetTile(38, 10));
		CreateDeepArea(mapData.GetTile(27, 8));
		// River ends are moved to nearby non-obstacle tiles; the centre river runs from (32, 38)
		// to the top edge at width 3.
		Tile middleRiverEnd = mapData.GetNonObstacleNear(new Vector2Int(32, 64), 1);
		Tile middleRiverStart = mapData.GetNonObstacleNear(new Vector2Int(32, 38), 1);
		RiverCreator.CreateRiver(mapData, middleRiverStart, middleRiverEnd, 3);
		// Side rivers at rows z = 4, 16, 28, 40 and 52 run from the centre line x = 32 out to x =
		// 64, and the next loop mirrors them out to x = 0.
		for (int row = 4; row < 64; row += 12)
		{
			Tile riverEnd = mapData.GetNonObstacleNear(new Vector2Int(64, row), 1);
			Tile riverStart = mapData.GetNonObstacleNear(new Vector2Int(32, row), 1);
			RiverCreator.CreateRiver(mapData, riverStart, riverEnd, 1);
		}
		for (int l = 4; l < 64; l += 12)
		{
			Tile riverEnd = mapData.GetNonObstacleNear(new Vector2Int(0, l), 1);
			Tile riverStart = mapData.GetNonObstacleNear(new Vector2Int(32, l), 1);
			RiverCreator.CreateRiver(mapData, riverStart, riverEnd, 1);
		}
		// Two more rivers run the full height at x = 48 and x = 16.
		Tile rightRiverStart = mapData.GetNonObstacleNear(new Vector2Int(48, 0), 1);
		Tile rightRiverEnd = mapData.GetNonObstacleNear(new Vector2Int(48, 64), 1);
		RiverCreator.CreateRiver(mapData, rightRiverStart, rightRiverEnd, 1);
		Tile leftRiverStart = mapData.GetNonObstacleNear(new Vector2Int(16, 0), 1);
		Tile leftRiverEnd = mapData.GetNonObstacleNear(new Vector2Int(16, 64), 1);
		RiverCreator.CreateRiver(mapData, leftRiverStart, leftRiverEnd, 1);
		// A random Perlin offset, so each seed samples a different patch of noise.
		int noiseOffset = mapData.random.Next(1000, 10000);
		for (int l = 0; l < mapData.Size; l++)
		{
			for (int n = 0; n < mapData.Size; n++)
			{
				// A tile turns to Ash only where the noise is above 0.325 and the tile is still
				// Wasteland, so no other type is replaced.
				if (!(Mathf.PerlinNoise(l * 0.15f + noiseOffset, n * 0.15f + noiseOffset) <= 0.325 || mapData.tiles[l, n].type != Model.Type.Wasteland))
				{
					mapData.SetTileType(l, n, Model.Type.Ash);
				}
			}
		}
		for (int m = 0; m < mapData.Size; m++)
		{
			for (int n = 0; n < mapData.Size; n++)
			{
				// Runs last, so typesBeneath records each tile's type after every earlier pass
				// before DirtySnow covers it; water is left uncovered.
				if (mapData.GetTile(m, n).type != Model.Type.DirtyOcean)
				{
					typesBeneath[m * mapData.Size + n] = mapData.tiles[m, n].type;
					mapData.SetTileType(m, n, Model.Type.DirtySnow);
				}
			}
		}
		return new MapState(mapData.tiles, mapData.seed)
		{
			typesBeneath = typesBeneath
		};
	}

	private Tile[] GetNeighbours(Tile tile, MapGenData mapGenData)
	{
		int x = tile.x;
		int z = tile.z;
		List<Tile> neighbours = new List<Tile>();
		for (int i = -1; i <= 1; i++)
		{
			for (int j = -1; j <= 1; j++)
			{
				if (i != 0 || j != 0)
				{
					if (x + i >= 0 && x + i < mapGenData.Size && z + j >= 0 && z + j < mapGenData.Size && mapGenData.IsWithinBounds(x + i, z + j))
					{
						Tile neighbour = mapGenData.tiles[x + i, z + j];
						if (neighbour)
						{
							neighbours.Add(neighbour);
						}
					}
				}
			}
		}
		return neighbours.ToArray();
	}
}
