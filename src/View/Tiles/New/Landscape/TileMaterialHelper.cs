/*
 * A ScriptableObject singleton that holds tile materials and chooses which one draws a tile's
 * ground. The type-based lookup is the core. The Tile and GameplayTile overloads first redirect
 * tiles that were ocean rock to the water-floor material in Tropical and Polar regions. The
 * transition lookup special-cases wasteland and ice before falling back to the ground rules. Two
 * tiles share visual attributes when their chosen ground materials are the same object.
 */
using Framework;
using Controller;
using Model;
using UnityEngine;
using View.Tiles.Gameplay;
using Type = Model.Type;
using Utils;


namespace View.Tiles.New.Landscape
{
	public class TileMaterialHelper : ScriptableObjectSingleton<TileMaterialHelper>
	{
		public Material groundMaterial;
		public Material wastelandTransitionMaterial;
		public Material lavaMaterial;
		public Material iceMaterial;
		public Material radiationMaterial;
		public Material concreteMaterial;
		public Material concreteGreenMaterial;
		public Material concreteDeciduousForestRootsMaterial;
		public Material waterFloorMaterial;
		public Material waterSurfaceMaterial;
		public Material snowMaterial;
		public Material dirtySnowMaterial;
		public Material groundCutawayMaterial;

		public Material GetMaterialForGround(Tile tile)
		{
			// Example: in the Polar region, a tile whose oldType is OceanRock gets
			// waterFloorMaterial whatever its current type is; in any other region only the
			// current type counts.
			if (MonoSingleton<GameController>.Instance.Region == Region.Tropical || MonoSingleton<GameController>.Instance.Region == Region.Polar)
			{
				if (tile.oldType == Type.OceanRock)
					return waterFloorMaterial;
			}
			return GetMaterialForGround(tile.type);
		}

		public Material GetMaterialForGround(GameplayTile gameplayTile)
		{
			// Same rule as the Tile overload, but oldType is read through UnderlyingTile and the
			// current type comes from the gameplay tile.
			if (MonoSingleton<GameController>.Instance.Region == Region.Tropical || MonoSingleton<GameController>.Instance.Region == Region.Polar)
			{
				if (gameplayTile.UnderlyingTile.oldType == Type.OceanRock)
					return waterFloorMaterial;
			}
			return GetMaterialForGround(gameplayTile.type);
		}

		public Material GetMaterialForGround(Type type)
		{
			// Water and lava types, plus buildings that stand in water, all share the water-floor
			// material.
			switch (type)
			{
				case Type.DryRiverbed:
				case Type.River:
				case Type.Ocean:
				case Type.Wetland:
				case Type.DirtyOcean:
				case Type.Mangroves:
				case Type.Coral:
				case Type.Lava:
				case Type.LavaSource:
				case Type.Kelp:
				case Type.OceanRock:
				case Type.Lagoon:
				case Type.LakeFloor:
				case Type.LakeFloorVegetation:
				case Type.WaterPump:
				case Type.Calcifier:
				case Type.Mineralizer:
				case Type.GeothermalPlant:
				case Type.UnderseaDredger:
				case Type.TidalTurbine:
				case Type.Skyscraper:
				case Type.SkyscraperShell:
				case Type.Hydroponium:
				case Type.Salinator:
				case Type.CoralLabWater:
				case Type.AlgaeGreenhouseWater:
				case Type.Purifier:
				case Type.SkyscraperBamboo:
				case Type.BambooNursery:
				case Type.LakeVegetationator:
				case Type.LoadingPort:
				case Type.PoundLock:
				case Type.WaterRecyclerStation:
				case Type.AirRecyclerStation:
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
				case Type.WildlifeBridge:
					return waterFloorMaterial;
				case Type.Ice:
					return iceMaterial;
				case Type.Concrete:
				case Type.ConcreteCleanWater:
				case Type.Rubble:
				case Type.RubbleCleanWater:
				case Type.RubbleLagoon:
					// Without a live GameController this returns plain concrete. Otherwise the
					// FernsOnConcrete climate flag swaps in the green variant.
					if (MonoSingleton<GameController>.Instance &&
						MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.GetValue("FernsOnConcrete"))
					{
						return concreteGreenMaterial;
					}
					else
					{
						return concreteMaterial;
					}
				default:
					return groundMaterial;
			}
		}

		public bool ShareVisualAttributes(Tile a, Tile b)
		{
			// Compares material object identity, so two distinct materials with identical settings
			// count as different.
			return GetMaterialForGround(a) == GetMaterialForGround(b);
		}

		public bool ShareVisualAttributes(GameplayTile a, GameplayTile b)
		{
			return GetMaterialForGround(a) == GetMaterialForGround(b);
		}

		public Material GetMaterialWaterSurface(Type type)
		{
			if (type.IsLavaType())
			{
				return lavaMaterial;
			}
			return waterSurfaceMaterial;
		}

		public Material GetTransitionMaterialForType(GameplayTile gameplayTile)
		{
			// Both checks run before GetMaterialForGround, so wasteland and ice skip the
			// ocean-rock redirect. A former ocean-rock ice tile in the Polar region still gets
			// iceMaterial here.
			if (gameplayTile.type == Type.Wasteland)
			{
				return wastelandTransitionMaterial;
			}
			else if (gameplayTile.type == Type.Ice)
			{
				return iceMaterial;
			}

			return GetMaterialForGround(gameplayTile);
		}
	}
}
