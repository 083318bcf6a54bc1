/*
 * A static table of vertical offsets: ground relative to tile height by type, extra offsets for
 * buildings, and the water or lava surface above the ground. In the ground lookup the checks run
 * in order. Placement on a former river or ocean beats mission rules, and mission rules beat the
 * general type table. Height comparisons add each tile's ground offset to its height and compare
 * the sums approximately.
 */
using Model;
using Controller;
using Type = Model.Type;
using UnityEngine;
using View.Buildings;
using View.Tiles.Gameplay;


namespace View.Tiles.New.Landscape
{
	public static class TypeGroundHeightOffsetConfig
	{
		public static float GetGroundOffsetFromHeightForType(Type type, Type oldType = Type.None)
		{
			// A type that can stand on water takes its offset from what was there before: former
			// River gives -0.5 and former ocean gives 0, ahead of any per-type value.
			if (type.CanBeOnOceanAndRiver() && oldType == Type.River)
			{
				return -0.5f;
			}

			if (type.CanBeOnOceanAndRiver() && oldType.IsOcean())
			{
				return 0.0f;
			}

			// In the CoastalCity and IslandCity missions or the Tropical region, these station
			// types sit at 0 instead of the -0.5 the table below would give.
			if (GameController.Instance.Mission == Mission.CoastalCity || GameController.Instance.Mission == Mission.IslandCity || GameController.Instance.Region == Region.Tropical)
			{
				switch (type)
				{
					case Type.LoadingPort:
					case Type.WaterRecyclerStation:
					case Type.AirRecyclerStation:
					case Type.FallenSatellite:
						return 0.0f;
				}
			}

			switch (type)
			{
				case Type.Concrete:
				case Type.ConcreteCleanWater:
				case Type.DeciduousForestConcrete:
				case Type.Rubble:
				case Type.RubbleCleanWater:
				case Type.RubbleLagoon:
					return 0.2f;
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
					return -0.5f;
				case Type.Beach:
				case Type.BeachVegetation:
				case Type.Ice:
				case Type.Littarium:
					return -0.24f;
			}

			// Any type not listed gets no offset.
			return 0;
		}

		public static float GetOffsetForBuilding(ViewBuilding building)
		{
			// Offsets accumulate. A Turbine in the Polar region on former ocean whose root tile
			// has concrete height gets -0.5, then another -0.5, for -1. A PoundLock starts at +1.
			float result = 0;

			switch (building.type)
			{
				case Type.Turbine:
				case Type.MonorailPylon:
				case Type.StandaloneRecyclingBeacon:
					if (GameController.Instance.Region == Region.Tropical || GameController.Instance.Region == Region.Polar)
					{
						if (building.GetRootTile.UnderlyingTile.oldType.IsOcean())
						{
							result = -0.5f;
						}
					}
					break;
				case Type.PoundLock:
					result = 1;
					break;
			}
			// This root tile comes from the model building, while the ocean check above goes
			// through the view's root tile.
			Tile rootTile = building.UnderlyingBuilding.RootTile;
			if (rootTile.HasConcreteHeight())
			{
				switch (building.type)
				{
					case Type.Turbine:
					case Type.MonorailPylon:
					case Type.RecyclingBeacon:
					case Type.StandaloneRecyclingBeacon:
						result -= 0.5f;
						break;
				}
			}

			if (building.type == Type.Beehive && rootTile.oldType == Type.DeciduousForest)
			{
				result -= 1;
			}

			return result;
		}

		public static float GetSurfaceOffsetFromGround(Type type)
		{
			// River, lava and wetland types put their surface half a unit above the ground; all
			// others sit on it.
			if (type.CanSpreadRiver() || type.CanSpreadLava() || type.ContainsRiverOrWetlands())
			{
				return 0.5f;
			}

			return 0;
		}

		public static bool CompareTileHeights(Tile a, Tile b)
		{
			// Example: a Concrete tile at height 2 (2 + 0.2) matches a tile at height 2.2 whose
			// type has no offset.
			return Mathf.Approximately(a.height + GetGroundOffsetFromHeightForType(a.type, a.oldType),
				b.height + GetGroundOffsetFromHeightForType(b.type, b.oldType));
		}

		public static bool CompareGameplayTileHeights(GameplayTile a, GameplayTile b)
		{
			return Mathf.Approximately(a.height + GetGroundOffsetFromHeightForType(a.type, a.UnderlyingTile.oldType),
				b.height + GetGroundOffsetFromHeightForType(b.type, b.UnderlyingTile.oldType));
		}
	}
}
