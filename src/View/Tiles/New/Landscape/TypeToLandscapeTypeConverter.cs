/*
 * Maps a tile to the landscape category used to shape terrain. A building first takes its category
 * from the type it replaced: concrete, ocean, beach (except for a listed set of building types),
 * or ice. Tiles whose type IsRocketSilo ignore that result. Otherwise the current type decides.
 * Station types become Ocean in the city missions, silo and rocket-stage tiles are Ground only in
 * a central square, and some infrastructure sits on Concrete in the City region. Both public
 * overloads share this path and pass whichever tile form they have so that coordinates can be
 * read.
 */
using Model;
using Controller;
using View.Tiles.Gameplay;
using Type = Model.Type;
using Utils;


namespace View.Tiles.New.Landscape
{
	public static class TypeToLandscapeTypeConverter
	{
		public static LandscapeType Convert(this Tile tile)
		{
			var checkResult = PrevTypeChecks(tile);
			// Empty means no previous-type rule matched. Silo tiles ignore a match so that the
			// position rule in ConvertType applies to them.
			if (checkResult != LandscapeType.Empty && !tile.type.IsRocketSilo())
				return checkResult;

			return ConvertType(tile.type, tile, null);
		}

		public static LandscapeType Convert(this GameplayTile gameplayTile)
		{
			var checkResult = PrevTypeChecks(gameplayTile.UnderlyingTile);
			if (checkResult != LandscapeType.Empty && !gameplayTile.type.IsRocketSilo())
				return checkResult;

			return ConvertType(gameplayTile.type, null, gameplayTile);
		}

		static LandscapeType PrevTypeChecks(Tile tile)
		{
			if (tile.type.IsBuilding())
			{
				// Checked in this order, so a building over former concrete is Concrete even if
				// other tests would also match.
				if (tile.oldType.IsConcrete())
				{
					return LandscapeType.Concrete;
				}
				else if (tile.oldType.IsOcean())
				{
					return LandscapeType.Ocean;
				}
				else if (tile.oldType.IsBeachTextureType() && tile.type != Type.ShadePillar &&
						 tile.type != Type.Airship && tile.type != Type.MonorailRecyclerStation &&
						 tile.type != Type.AnimalObservatory && tile.type != Type.Excavator &&
						 tile.type != Type.RecyclingSilo)
				{
					return LandscapeType.Beach;
				}
				else if (tile.oldType == Type.Ice)
				{
					return LandscapeType.Ice;
				}
			}

			return LandscapeType.Empty;
		}

		static LandscapeType ConvertType(Type type, Tile tile = null, GameplayTile gameplayTile = null)
		{
			if (MonoSingleton<GameController>.Instance.Mission == Mission.CoastalCity ||
				MonoSingleton<GameController>.Instance.Mission == Mission.IslandCity)
			{
				// In these city missions these stations read as Ocean rather than the River they
				// get below.
				switch (type)
				{
					case Type.WaterRecyclerStation:
					case Type.LoadingPort:
					case Type.AirRecyclerStation:
						return LandscapeType.Ocean;
				}
			}

			// The silo square covers x and z in (half - 4, half + 4]. For instance, if half were
			// 20, coordinates 17 to 24 inclusive qualify, an 8-wide square.
			int half = Config.GameConstants.MapSize / 2;
			int siloOffset = 4;
			// The range test assumes RocketStage1 through RocketStage9 are contiguous in the enum.
			if (type == Type.RocketSilo ||
				(type >= Type.RocketStage1 && type <= Type.RocketStage9))
			{
				// A Tile, when given, is the only form checked; the gameplay tile is consulted
				// only when no Tile was passed.
				if (tile != null)
				{
					if (tile.x > half - siloOffset && tile.x <= half + siloOffset &&
						tile.z > half - siloOffset && tile.z <= half + siloOffset)
					{
						return LandscapeType.Ground;
					}
				}
				else if (gameplayTile != null && (gameplayTile.X > half - siloOffset && gameplayTile.X <= half + siloOffset &&
											 gameplayTile.Z > half - siloOffset && gameplayTile.Z <= half + siloOffset))
				{
					return LandscapeType.Ground;
				}

				// Silo tiles outside the square, or with neither tile form supplied, are Ocean.
				return LandscapeType.Ocean;
			}
			
			switch (type)
			{
				case Type.DryRiverbed:
				case Type.River:
				case Type.Wetland:
				case Type.Mangroves:
				case Type.Lava:
				case Type.LavaSource:
				case Type.WaterPump:
				case Type.Calcifier:
				case Type.GeothermalPlant:
				case Type.Hydroponium:
				case Type.Salinator:
				case Type.LoadingPort:
				case Type.PoundLock:
				case Type.WaterRecyclerStation:
				case Type.AirRecyclerStation:
				case Type.WildlifeBridge:
					return LandscapeType.River;
				case Type.Beach:
				case Type.BeachVegetation:
				case Type.Littarium:
					return LandscapeType.Beach;
				case Type.Ice:
					return LandscapeType.Ice;
				case Type.Ocean:
				case Type.DirtyOcean:
				case Type.Coral:
				case Type.Kelp:
				case Type.OceanRock:
				case Type.Lagoon:
				case Type.LakeFloor:
				case Type.LakeFloorVegetation:
				case Type.Mineralizer:
				case Type.UnderseaDredger:
				case Type.TidalTurbine:
				case Type.Skyscraper:
				case Type.SkyscraperShell:
				case Type.CoralLabWater:
				case Type.AlgaeGreenhouseWater:
				case Type.Purifier:
				case Type.BambooNursery:
				case Type.LakeVegetationator:
				case Type.RocketSilo:
				case Type.RocketStage1:
				case Type.RocketStage2:
				case Type.RocketStage3:
				case Type.RocketStage4:
				case Type.RocketStage5:
				case Type.RocketStage6:
				case Type.RocketStage7:
				case Type.RocketStage8:
				case Type.RocketStage9:
				case Type.FallenSatellite:
					return LandscapeType.Ocean;
				case Type.Concrete:
				case Type.ConcreteCleanWater:
				case Type.DeciduousForestConcrete:
				case Type.Rubble:
				case Type.RubbleCleanWater:
				case Type.RubbleLagoon:
					return LandscapeType.Concrete;
				
				default:
					// Outside the City region every unlisted type is Ground. In City, these
					// infrastructure types sit on Concrete.
					if (MonoSingleton<GameController>.Instance.Region != Region.City)
						return LandscapeType.Ground;
					
					switch (type)
					{
						case Type.Turbine:
						case Type.MonorailPylon:
						case Type.PowerPylon:
						case Type.RecyclingBeacon:
						case Type.StandaloneRecyclingBeacon:
						case Type.CombustionPlant:
						case Type.FlashFreezer:
						case Type.CloudSeeder:
						case Type.Dehumidifier:
							return LandscapeType.Concrete;
						
						default:
							return LandscapeType.Ground;
					}
			}
		}
	}
}
