/*
 * Builds a terraced map. Every tile starts at height 3, then rock clusters and a main
 * top-to-bottom river with two branches are laid down. Three height tiers are painted as fans that
 * widen below the river, and dry riverbed tributaries are walked out from fixed rows of the main
 * river. Skyscraper and geothermal sites are carved into open Wasteland found by GetSpaceNear, and
 * their extra blocks, rubble and pylons are queued in a BuildingInstantiationData list that leaves
 * with the MapState. All random draws come from mapGenData.random, so reordering steps changes
 * which values each step receives.
 */
using System.Collections.Generic;
using System.Linq;
using static MapGeneration.MapPathfinder;
using Global;
using Utils;
using Config;
using Model;
using Model.State;
using UnityEngine;

namespace MapGeneration.Generators
{
	public class ContinentalOutskirtGenerator : IGenerator
	{
		/// <summary>
		/// Order matters: terracing and tributaries read the river's tiles, and buildings come last
		/// so GetSpaceNear only sees the Wasteland left after rivers and rocks.
		/// </summary>
		public MapState GenerateMap(GameState gameState)
        {
			var mapGenData = new MapGenData(GameConstants.MapSize);
			ObstacleCreator.SetUpMapAndCreateObstacles(mapGenData, true, gameState, false);
			var buildingsToInstantiate = new List<MapState.BuildingInstantiationData>();
			int tiers = 3;
			// Every tile starts at the top tier, 3; the terracing loop below then sets tiles
			// inside its fans to 2, 1 or 0.
			for (var x = 0; x < mapGenData.Size; x++)
			{
				for (var y = 0; y < mapGenData.Size; y++)
				{
					mapGenData.SetTileHeight(x, y, tiers);
					var obs = mapGenData.obstacles[x, y].isObstacle;
				}
			}
			// One rock cluster per quarter point (Size / 4 or 3 * Size / 4 on each axis), moved
			// onto a circle whose radius is drawn between Size / 20 and Size / 10.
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
			}
			RockCreator.CreateRockCluster(mapGenData, mapGenData.GetTile(32, 32), 4);
			RockCreator.CreateRockCluster(mapGenData, mapGenData.GetTile(60, 60), 4);
			// The bottom tile is drawn once and shared as the end of the main river and both
			// branches, so all three meet there.
			Tile randomTileOnBotEdge = GetRandomTileOnBotEdge(ref mapGenData);
			var river = RiverCreator.CreateRiver(mapGenData, GetRandomTileOnTopEdge(ref mapGenData), randomTileOnBotEdge, 2, false);
			// Last throws if the main river has no tile on row 30 (or row 10 below); with several
			// tiles on a row, the last one in list order is used.
			var deltaRiverTarget = river.Last(r => r.vector2Int.y == 30).vector2Int;

			RiverCreator.CreateRiver(mapGenData, mapGenData.GetTile(deltaRiverTarget.x, deltaRiverTarget.y), randomTileOnBotEdge, 3, false);
			deltaRiverTarget = river.Last(r => r.vector2Int.y == 10).vector2Int; //10 is the height of the bend
			RiverCreator.CreateRiver(mapGenData, mapGenData.GetTile(deltaRiverTarget.x, deltaRiverTarget.y), randomTileOnBotEdge, 4, false);


			
			// Tiers are painted from 2 down to 0, each from its startY to row 0, so a lower tier
			// overwrites a higher one where their fans overlap. Example: y = 2 gives round(62 *
			// 2.75 / 3 + 2) = round(58.83) = 59, and y = 1 gives round(38.17) = 38.
			for (var y = tiers - 1; y >= 0; y--)
            {
				var startY = Mathf.RoundToInt((62f * (y + 0.75f) / tiers) + 2);
				var riverTruePoint = river.Last(r => r.vector2Int.y == startY).vector2Int;
				var nextRiverX = riverTruePoint.x;
				for (int i = startY; i >= 0; i--)
				{
					var distFromStart = startY - i;
					// Width grows roughly with the square of the distance below startY: d = 0
					// gives 0, d = 1 gives round(1 + 7^0.3) = round(2.79) = 3, and d = 2 gives
					// round(4 + 14^0.3) = round(6.21) = 6. A fan soon spans the map and is clipped
					// by IsWithinBounds.
					var sandbarWidth = Mathf.RoundToInt(Mathf.Pow(distFromStart, 2) * 1 + Mathf.Pow(distFromStart * 7, 0.3f));
					// Only tiles in the main river list count here; the branch paths returned
					// above are not kept.
					foreach (var t in river.Where(r => r.vector2Int.y == i))
                    {
						// Blends this tile's x with the previous centre 1:2 using integer
						// division, which damps river wiggles; the range then covers sandbarWidth
						// / 2 tiles either side, right end excluded.
						var riverX = (t.vector2Int.x + nextRiverX * 2) / 3;
						for (int x = riverX - sandbarWidth / 2; x < riverX + sandbarWidth / 2; x++)
                        {
							if (mapGenData.IsWithinBounds(x, i)) mapGenData.SetTileHeight(x, i, y);
                        }

						nextRiverX = riverX;
					}
				}
			}

			MakeRiverTributaries(mapGenData, river);

			GenerateBuildings(mapGenData, buildingsToInstantiate);
			return new MapState(mapGenData.tiles, mapGenData.seed)
			{
				buildingsToInstantiateOnLoad = buildingsToInstantiate
			};
		}

		/// <summary>
		/// Coordinates are drawn in fixed bands, but each site is then moved by GetSpaceNear to a
		/// nearby open area, so these are only starting points.
		/// </summary>
		private void GenerateBuildings(MapGenData mapGenData, List<MapState.BuildingInstantiationData> buildingsToInstantiate)
        {
			GenerateSkyscraper(mapGenData, buildingsToInstantiate, mapGenData.random.Next(10, 30), mapGenData.random.Next(55, 61));
			GenerateSkyscraper(mapGenData, buildingsToInstantiate, mapGenData.random.Next(55, 61), mapGenData.random.Next(20, 30));
			GenerateSkyscraper(mapGenData, buildingsToInstantiate, mapGenData.random.Next(40, 50), mapGenData.random.Next(55, 61));
			GenerateSkyscraper(mapGenData, buildingsToInstantiate, mapGenData.random.Next(55, 61), mapGenData.random.Next(40, 50));

			GenerateGeothermal(mapGenData, buildingsToInstantiate, mapGenData.random.Next(5, 15), mapGenData.random.Next(5, 15));
			GenerateGeothermal(mapGenData, buildingsToInstantiate, mapGenData.random.Next(40, 50), mapGenData.random.Next(5, 15));
			GenerateGeothermal(mapGenData, buildingsToInstantiate, mapGenData.random.Next(10, 25), mapGenData.random.Next(38, 48));
			GenerateGeothermal(mapGenData, buildingsToInstantiate, mapGenData.random.Next(35, 50), mapGenData.random.Next(35, 50));
		}

		private void GenerateSkyscraper(MapGenData mapGenData, List<MapState.BuildingInstantiationData> buildingsToInstantiate, int x, int y)
        {
			// Asks for a free 5×5 block at (x - 1, y - 1), so shifting by one leaves a 3×3
			// footprint with a one-tile Wasteland margin on every side.
			var origin = GetSpaceNear(mapGenData, new Vector2Int(x - 1, y - 1), 5, 1);
			x = origin.x + 1;
			y = origin.y + 1;

			int minHeight = 4;
			int xs = 3;
			int ys = 3;

			// The footprint takes the lowest height over the whole 5×5 block, margin included,
			// capped at 4.
			for (int i = -1; i < xs + 1; i++)
            {
				for (int j = -1; j < ys + 1; j++)
                {
					if (mapGenData.IsWithinBounds(x + i, y + j))
                    {
						var tile = mapGenData.GetTile(x + i, y + j);
						if (tile.height < minHeight)
                        {
							minHeight = tile.height;
                        }
                    }
				}
			}

			for (int i = x; i < x + xs; i++)
            {
				for (int j = y; j < y + ys; j++)
                {
					mapGenData.SetTile(i, j, Type.SkyscraperShell, minHeight);
					mapGenData[i, j].concreteHeight = -99;
                }
            }
			buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.SkyscraperShell, x, y, 3));

			// The loop bound calls random.Next(3, 6) again on every check, so the number of
			// surrounding blocks is not a single draw.
			for (int k = 0; k < mapGenData.random.Next(3, 6); k++)
            {
				GenerateSurroundingBuildings(mapGenData, buildingsToInstantiate, x, y);
			}
		}

		private void GenerateSurroundingBuildings(MapGenData mapGenData, List<MapState.BuildingInstantiationData> buildingsToInstantiate, int x, int y)
		{
			int xs = mapGenData.random.Next(2, 4);
			int ys = mapGenData.random.Next(2, 4);
			var origin = GetSpaceNear(mapGenData, new Vector2Int(x - 1, y - 1), Mathf.Max(xs, ys) + 2, 1);
			// GetSpaceNear returns its input unchanged when it gives up; matching that value means
			// no space was found, and no block is placed.
			if (x == origin.x + 1 && y == origin.y + 1) return;
			x = origin.x + 1;
			y = origin.y + 1;

			int minHeight = 6;
			int maxHeight = 0;
			List<Vector2Int> corners = new List<Vector2Int>();

			for (int i = 0; i < xs; i++)
			{
				for (int j = 0; j < ys; j++)
				{
					var tile = mapGenData.GetTile(x + i, y + j);
					if (tile.height < minHeight)
					{
						minHeight = tile.height;
					}
					if (tile.height > maxHeight)
					{
						maxHeight = tile.height;
					}
					// With a side of 2, every tile on that axis is an edge, so a 2×2 block lists
					// all four tiles as corners.
					if (i == 0 || i == xs - 1)
                    {
						if (j == 0 || j == ys - 1)
                        {
							corners.Add(new Vector2Int(x + i, y + j));
                        }
                    }
				}
			}
			// The floor sits 1 to 3 above the lowest tile, at least 1 above the highest, and never
			// above 5. Example: heights 2 to 3 with a draw of 1 give min(5, max(3, 4)) = 4.
			int floorHeight = Mathf.Min(5, Mathf.Max(minHeight + mapGenData.random.Next(1, 4), maxHeight + 1));
			for (int i = 0; i < xs; i++)
			{
				for (int j = 0; j < ys; j++)
				{
					if (mapGenData[x + i, y + j].type.IsSkyscraper()) continue;
					mapGenData.SetTile(x + i, y + j, Type.Concrete, floorHeight);
				}
			}
			// When the draw exceeds 0.2, one corner is lowered by one and gets rubble. If the
			// block is at least 3×3 and the chosen corner is its origin, a 2×2 patch is lowered
			// instead and the rubble uses 2.
			if (Utils.RandomExtensions.Value(mapGenData.random) > 0.2f)
			{
				Vector2Int eggCoords = corners[mapGenData.random.Next(corners.Count())];
				if(eggCoords.x == x && eggCoords.y == y && xs >= 3 && ys >= 3)
                {
					for (int i = 0; i <= 1; i++)
					{
						for (int j = 0; j <= 1; j++)
						{
							mapGenData.SetTile(eggCoords.x + i, eggCoords.y + j, Type.Concrete, floorHeight - 1);
						}
					}
					buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.Rubble, eggCoords.x, eggCoords.y, 2));
					return;
				}
				mapGenData.SetTile(eggCoords.x, eggCoords.y, Type.Concrete, floorHeight - 1);
				buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.Rubble, eggCoords.x, eggCoords.y, 1));
			}
		}

		private void GenerateGeothermal(MapGenData mapGenData, List<MapState.BuildingInstantiationData> buildingsToInstantiate, int x, int y)
		{
			// Placement works as for a skyscraper, but the minimum height comes only from the 3×3
			// footprint. GetTile is read without bounds checks; GetSpaceNear's 5×5 check covers
			// this footprint when it finds a space.
			var origin = GetSpaceNear(mapGenData, new Vector2Int(x - 1, y - 1), 5, 1);
			x = origin.x + 1;
			y = origin.y + 1;

			int minHeight = 4;
			int xs = 3;
			int ys = 3;

			for (int i = 0; i < xs; i++)
			{
				for (int j = 0; j < ys; j++)
				{
					var tile = mapGenData.GetTile(x + i, y + j);
					if (tile.height < minHeight)
					{
						minHeight = tile.height;
					}
				}
			}

			for (int i = 0; i < xs; i++)
			{
				for (int j = 0; j < ys; j++)
				{
					mapGenData.SetTile(x + i, y + j, Type.GeothermalPlant, minHeight);
				}
			}
			buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.GeothermalPlant, x, y, 3));
			GeneratePylons(mapGenData, buildingsToInstantiate, x, y);
		}

		private void GeneratePylons(MapGenData mapGenData, List<MapState.BuildingInstantiationData> buildingsToInstantiate, int x, int y)
        {
			int distance = 4; //from first pylon

			List<Vector2Int> pylonCoords = new List<Vector2Int>();
			int tries = 30;
			// Up to 31 attempts (tries runs 30 down to 0), stopping once a run of three is found;
			// the longest run seen is kept.
			while (pylonCoords.Count < 3 && tries >= 0)
            {
				int thisDistance = distance + mapGenData.random.Next(-1, 1);
				List<Vector2Int> thesePylonCoords = new List<Vector2Int>();
				tries --;

				int centreAngleVariant = mapGenData.random.Next(-1, 2);

				// Pylons step away from the map origin along (x, y) / |(x, y)|, scaled by
				// thisDistance and rounded, with the jitter added to x and subtracted from y.
				// Example: a plant at (30, 40) with distance 4 and no jitter gives offset (2, 3),
				// so pylons go at (32, 43), (34, 46) and (36, 49).
				float centreDistance = Mathf.Sqrt(Mathf.Pow(x, 2) + Mathf.Pow(y, 2));
				int xOffset = Mathf.RoundToInt(thisDistance * ((float)x/centreDistance)) + centreAngleVariant;
				int yOffset = Mathf.RoundToInt(thisDistance * ((float)y/centreDistance)) - centreAngleVariant;
				Vector2Int offset = new Vector2Int(xOffset, yOffset);
				for (int i = 1; i < 4; i++)
                {
					var point = new Vector2Int(x + i * offset.x, y + i * offset.y);
					// A run ends at the first point off the map or on anything other than
					// Wasteland or Concrete.
					if (!mapGenData.IsWithinBounds(point)) break;
					var pointType = mapGenData.GetTile(point.x, point.y).type;
					if (pointType != Type.Wasteland && pointType != Type.Concrete) break;
					thesePylonCoords.Add(point);
				}
				if(thesePylonCoords.Count > pylonCoords.Count)
                {
					pylonCoords = new List<Vector2Int>(thesePylonCoords);
                }
				if(tries == 0)
                {
					// Logged only on the final attempt, whatever that attempt found.
					Debug.Log($"failed generating {pylonCoords.Count} pylons, distance = {thisDistance}, ({xOffset},{yOffset})");
				}
			}
			foreach(var coord in pylonCoords)
            {
				var originTile = mapGenData.GetTile(coord.x, coord.y);
				// Pylons on open ground become Rock, lowered by one for each of the west and south
				// neighbours lying below the running target; Concrete tiles keep their floor.
				if (originTile.type != Type.Concrete)
				{
					var targetHeight = originTile.height;
					if (mapGenData.IsWithinBounds(coord.x - 1, coord.y) && mapGenData.GetTile(coord.x - 1, coord.y).height < targetHeight) targetHeight--;
					if (mapGenData.IsWithinBounds(coord.x, coord.y - 1) && mapGenData.GetTile(coord.x, coord.y - 1).height < targetHeight) targetHeight--;

					mapGenData.SetTile(coord.x, coord.y, Type.Rock, targetHeight);
				}					
				buildingsToInstantiate.Add(new MapState.BuildingInstantiationData(Type.PowerPylon, coord.x, coord.y, 1));
            }
        }

		/// <summary>
		/// Walks six dry riverbeds from fixed rows of the main river, alternating wedges around
		/// 225° and 314°, which head toward lower y; each row must lie on the river or Last throws.
		/// </summary>
		private void MakeDeltaRivers(MapGenData mapGenData, List<AStarVector2Int> majorRiver)
		{
			MakeDeltaRiver(mapGenData, 80, majorRiver.Last(r => r.vector2Int.y == 62).vector2Int, 225, 200, 230);
			MakeDeltaRiver(mapGenData, 80, majorRiver.Last(r => r.vector2Int.y == 54).vector2Int, 314, 300, 340);
			MakeDeltaRiver(mapGenData, 40, majorRiver.Last(r => r.vector2Int.y == 40).vector2Int, 225, 220, 230);
			MakeDeltaRiver(mapGenData, 40, majorRiver.Last(r => r.vector2Int.y == 30).vector2Int, 314, 300, 320);
			MakeDeltaRiver(mapGenData, 40, majorRiver.Last(r => r.vector2Int.y == 20).vector2Int, 225, 220, 230);
			MakeDeltaRiver(mapGenData, 40, majorRiver.Last(r => r.vector2Int.y == 15).vector2Int, 314, 300, 320);
		}
		/// <summary>
		/// Like MakeDeltaRivers, but wedges around 46° and 136° head toward higher y, alternating
		/// sides.
		/// </summary>
		private void MakeRiverTributaries(MapGenData mapGenData, List<AStarVector2Int> majorRiver)
        {
			MakeDeltaRiver(mapGenData, 80, majorRiver.Last(r => r.vector2Int.y == 53).vector2Int, 46, 20, 50);
			MakeDeltaRiver(mapGenData, 80, majorRiver.Last(r => r.vector2Int.y == 42).vector2Int, 136, 125, 150);
			MakeDeltaRiver(mapGenData, 40, majorRiver.Last(r => r.vector2Int.y == 35).vector2Int, 46, 40, 50);
			MakeDeltaRiver(mapGenData, 40, majorRiver.Last(r => r.vector2Int.y == 22).vector2Int, 136, 125, 150);
			MakeDeltaRiver(mapGenData, 40, majorRiver.Last(r => r.vector2Int.y == 13).vector2Int, 46, 40, 50);
			MakeDeltaRiver(mapGenData, 40, majorRiver.Last(r => r.vector2Int.y == 9).vector2Int, 136, 125, 150);
		}

		private void MakeDeltaRiver(MapGenData mapGenData, float angleVariation, Vector2Int startRiverCoords, float angle, float minAngle, float maxAngle)
        {
			Vector2Int point = startRiverCoords;
			int safetyCounter = 0;
			while (mapGenData.IsWithinBounds(point) && safetyCounter < 200)
			{
				safetyCounter++;
				mapGenData.SetTileType(point.x, point.y, Type.DryRiverbed);
				// Each component is 0.707 times the cosine or sine, rounded, so it reaches ±1 only
				// above about 0.707 in size. Thus 46° steps (0, 1), 136° steps (-1, 0), and angles
				// near an exact diagonal give a zero step that only the 200-step cap ends.
				point += new Vector2Int(
					Mathf.RoundToInt(0.707f * Mathf.Cos(angle * Mathf.Deg2Rad)),
					Mathf.RoundToInt(0.707f * Mathf.Sin(angle * Mathf.Deg2Rad))
					);
				// Jitters by up to ±angleVariation degrees, then clamps into [minAngle, maxAngle];
				// against a narrow wedge, a variation of 40 or 80 often lands on a bound.
				angle = (float)(angle + (mapGenData.random.NextDouble() * 2 - 1) * angleVariation);
				angle = Mathf.Max(Mathf.Min(angle, maxAngle), minAngle);
				// If the overall heading from the start has left the wedge, the angle is set to
				// the opposite bound to pull the path back.
				var diff = point - startRiverCoords;
				var realAngle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
				if (realAngle < 0) realAngle += 360;
				if (realAngle < minAngle) angle = maxAngle;
				if (realAngle > maxAngle) angle = minAngle;
			}
		}

		/// <summary>
		/// Tries random points on a circle of radius distAway around p and accepts the first whose
		/// size × size square, with that point as its lowest corner, is on the map and all
		/// Wasteland. About every ten failures the radius grows by one; after 100 attempts it logs
		/// a warning and returns p unchanged.
		/// </summary>
		private Vector2Int GetSpaceNear(MapGenData mapGenData, Vector2Int p, int size, int distAway = 1)
        {
			int attempt = 0;

			int globalCounter = 100;
			while (true)
			{
				attempt++;
				globalCounter--;
				if (globalCounter < 0)
				{
					Debug.LogWarning("Stopped infinite loop in GetSpaceNear");
					return p;
				}

				if (attempt > 10)
				{
					attempt = 0;
					distAway += 1;
				}
				var isValid = true;
				var t = CartesianUtils.GetRandomPointOnCircle(distAway, new Vector2Int(p.x, p.y), mapGenData.random);
				for (int x = 0; x < size; x++)
				{
					for (int y = 0; y < size; y++)
					{
						if (!mapGenData.IsWithinBounds(t.x + x, t.y + y) || mapGenData.GetTile(t.x + x, t.y + y).type != Type.Wasteland)
						{
							isValid = false;
						}
					}
				}
				if (isValid)
				{
					return t;
				}
			}
		}
		/// <summary>
		/// Picks x from the middle third of the top row (y = Size - 1); the bottom-edge picker does
		/// the same on row 0.
		/// </summary>
		private Tile GetRandomTileOnTopEdge(ref MapGenData mapGenData)
		{
			return mapGenData.tiles[mapGenData.random.Next(mapGenData.Size / 3, mapGenData.Size * 2 / 3), mapGenData.Size - 1];
		}

		private Tile GetRandomTileOnBotEdge(ref MapGenData mapGenData)
		{
			return mapGenData.tiles[mapGenData.random.Next(mapGenData.Size / 3, mapGenData.Size * 2 / 3), 0];
		}
	}
}
