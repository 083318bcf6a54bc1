/*
 * Classifies map and building types through extension methods on the Type enum, so game rules can
 * ask what kind of tile or structure a type is. Most methods are fixed membership tests, but
 * several are built from others. IsRecyclable narrows IsBuilding, and CanBeMovedByMonorail and
 * MustBeRemovedBeforeLiftoff adjust IsRecyclable. The water checks are unions of the ocean, river,
 * lava, lagoon and lake groups. HasClimateImpact reads a ClimateTypeImpactConfig asset, and
 * IsRelevantOnCurrentMission reads the current mission and map through CampaignStateManager. The
 * animal territory lists are built anew on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework;
using Model.Buildings.Nature;
using Utils;

namespace Model
{
    public static class TypeExtensions
    {
        /// <summary>
        /// A superset of IsTier2Biome. It adds Greenery, Ocean, ConcreteCleanWater,
        /// RubbleCleanWater and StandaloneBamboo, none of which IsTier2Biome accepts.
        /// </summary>
        public static bool WillGenerateCurrency(this Type type)
        {
            switch (type)
            {
                case Type.Greenery:
                case Type.Fynbos:
                case Type.Wetland:
                case Type.ForestGround:
                case Type.Ocean:
                case Type.Mangroves:
                case Type.TropicalForest:
                case Type.BeachVegetation:
                case Type.Coral:
                case Type.Kelp:
                case Type.Tundra:
                case Type.Lichen:
                case Type.Forest:
                case Type.BorealForest:
                case Type.ConcreteCleanWater:
                case Type.RubbleCleanWater:
                case Type.RubbleLagoon:
                case Type.Lagoon:
                case Type.Bamboo:
                case Type.Sunflower:
                case Type.DeciduousForest:
                case Type.DeciduousForestConcrete:
                case Type.RockyScrubland:
                case Type.LakeFloorVegetation:
                case Type.StandaloneBamboo:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Also feeds IsRelevantOnCurrentMission: a tier-2 type counts as relevant only when the
        /// mission lists it or the map already holds one.
        /// </summary>
        public static bool IsTier2Biome(this Type type)
        {
            return type == Type.Fynbos || type == Type.Wetland || type == Type.ForestGround || type == Type.Mangroves
                   || type == Type.TropicalForest || type == Type.BeachVegetation || type == Type.Coral
                   || type == Type.Kelp || type == Type.Tundra || type == Type.Lichen || type == Type.Forest
                   || type == Type.BorealForest || type == Type.RubbleLagoon || type == Type.Lagoon || type == Type.Bamboo
                   || type == Type.Sunflower || type == Type.DeciduousForest || type == Type.DeciduousForestConcrete
                   || type == Type.RockyScrubland || type == Type.LakeFloorVegetation;
        }

        /// <summary>
        /// Forest, Lichen and Wetland are left out here even though they generate currency.
        /// </summary>
        public static bool IsLandVegetation(this Type type)
        {
            switch (type)
            {
                case Type.Greenery:
                case Type.Fynbos:
                case Type.ForestGround:
                case Type.BorealForest:
                case Type.TropicalForest:
                case Type.BeachVegetation:
                case Type.Tundra:
                case Type.Bamboo:
                case Type.Sunflower:
                case Type.DeciduousForest:
                case Type.DeciduousForestConcrete:
                case Type.RockyScrubland:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Bouncing follows the land-vegetation set exactly, so adding a type to IsLandVegetation
        /// also makes it bounce.
        /// </summary>
        public static bool ShouldBounceOnChange(this Type type) => type.IsLandVegetation();

        /// <summary>
        /// Equals the ContainsRiver set plus DryRiverbed and WaterRecyclerStation.
        /// </summary>
        public static bool CanSpreadRiver(this Type type)
        {
            return type == Type.DryRiverbed || type == Type.River || type == Type.Calcifier || type == Type.WaterPump
                   || type == Type.LoadingPort || type == Type.PoundLock || type == Type.WildlifeBridge
                   || type == Type.WaterRecyclerStation;
        }

        /// <summary>
        /// Equals IsLavaType plus DryRiverbed. Since DryRiverbed also passes CanSpreadRiver, either
        /// fluid may spread into it.
        /// </summary>
        public static bool CanSpreadLava(this Type type)
        {
            switch (type)
            {
                case Type.DryRiverbed:
                case Type.Lava:
                case Type.LavaSource:
                case Type.GeothermalPlant:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Covers the concrete and rubble variants as well as water, so Concrete is an ocean type
        /// here. IsCleanOcean and IsSalty give narrower views.
        /// </summary>
        public static bool IsOcean(this Type type)
        {
            return type == Type.DirtyOcean || type == Type.Ocean || type == Type.OceanRock || type == Type.CoralLabWater
                   || type == Type.Coral || type == Type.Kelp || type == Type.AlgaeGreenhouseWater
                   || type == Type.Mangroves || type == Type.Concrete || type == Type.ConcreteCleanWater
                   || type == Type.Rubble || type == Type.RubbleLagoon || type == Type.RubbleCleanWater
                   || type == Type.Lagoon;
        }

        /// <summary>
        /// Ice is the only type added to the IsOcean set.
        /// </summary>
        public static bool IsOceanOrIce(this Type type) => type.IsOcean() || type == Type.Ice;

        /// <summary>
        /// Drops DirtyOcean, Concrete and Rubble from IsOcean. ConcreteCleanWater,
        /// RubbleCleanWater, RubbleLagoon and the living ocean types still count as clean.
        /// </summary>
        public static bool IsCleanOcean(this Type type)
        {
            if (type == Type.DirtyOcean || type == Type.Concrete || type == Type.Rubble)
            {
                return false;
            }

            return type.IsOcean();
        }

        public static bool IsBeachTextureType(this Type type)
        {
            return type == Type.Beach || type == Type.BeachVegetation || type == Type.Littarium;
        }

        /// <summary>
        /// A union of the water groups that also takes in RocketSilo and every rocket stage.
        /// Example: DryRiverbed passes here through CanSpreadRiver, although HasWater rejects it.
        /// </summary>
        public static bool IsWaterTextureType(this Type type)
        {
            return type.IsOcean() || type.CanSpreadRiver() || type.ContainsRiverOrWetlands() ||
                   type.IsLavaType() || type.IsLagoon() || type.IsLake() || type == Type.RocketSilo || type.IsRocketStage();
        }

        public static bool CanHaveWaterEdge(this Type type)
        {
            return type.IsWaterTextureType() || type.IsFreshwaterLake();
        }
        
        /// <summary>
        /// Compared with IsWaterTextureType, this leaves out the lava types, the rocket types,
        /// DryRiverbed, WaterRecyclerStation and LakeVegetationator. Purifier passes through
        /// IsLagoon.
        /// </summary>
        public static bool HasWater(this Type type)
        {
            return type.IsOcean() || type.ContainsRiverOrWetlands() || type.IsLagoon() || type.IsFreshwaterLake();
        }

        /// <summary>
        /// A union of ContainsRiver and IsLavaType; DryRiverbed is in neither group, so it returns
        /// false here.
        /// </summary>
        public static bool IsWaterMorphType(this Type type)
        {
            return type.ContainsRiver() || type.IsLavaType();
        }

        public static bool ContainsRiver(this Type type)
        {
            switch (type)
            {
                case Type.River:
                case Type.WildlifeBridge:
                case Type.Calcifier:
                case Type.WaterPump:
                case Type.LoadingPort:
                case Type.PoundLock:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The default branch falls back to ContainsRiver, so the result is the four listed types
        /// plus every river type.
        /// </summary>
        public static bool ContainsRiverOrWetlands(this Type type)
        {
            switch (type)
            {
                case Type.Wetland:
                case Type.Hydroponium:
                case Type.Mangroves:
                case Type.Salinator:
                    return true;
                default:
                    return type.ContainsRiver();
            }
        }

        public static bool WillWaterCleanse(this Type type)
        {
            return type == Type.Wasteland || type == Type.Soil;
        }
        public static bool RequiresWaterDistanceCalculation(this Type type)
        {
            return type == Type.Hydroponium || type == Type.Salinator || type == Type.Airship;
        }
        
        /// <summary>
        /// Compared with WillSnowChange, this list has Concrete and Rubble but lacks Greenery,
        /// River and DirtySnow.
        /// </summary>
        public static bool WillRainChange(this Type type)
        {
            return type == Type.Ash || type == Type.DirtyOcean || type == Type.Concrete
                   || type == Type.Rubble || type == Type.Lava || type == Type.LavaSource || type == Type.DryBrush
                   || type == Type.DryRiverbed || type == Type.Wasteland || type == Type.Soil;
        }
        
        /// <summary>
        /// Greenery, River and DirtySnow change under snow but not under rain. Concrete and Rubble
        /// are absent here.
        /// </summary>
        public static bool WillSnowChange(this Type type)
        {
            return type == Type.Ash || type == Type.DirtyOcean
                                    || type == Type.Lava ||
                                    type == Type.LavaSource || type == Type.DryBrush || type == Type.DryRiverbed
                                    || type == Type.Greenery || type == Type.River || type == Type.DirtySnow || type == Type.Wasteland || type == Type.Soil;
        }

        /// <summary>
        /// True for the silo and for stages 1 through 9, while IsRocketStage excludes the silo
        /// itself.
        /// </summary>
        public static bool IsRocketSilo(this Type type) => type == Type.RocketSilo || IsRocketStage(type);

        public static bool IsRocketStage(this Type type) => type == Type.RocketStage1 || type == Type.RocketStage2
                                                            || type == Type.RocketStage3 || type == Type.RocketStage4
                                                            || type == Type.RocketStage5 || type == Type.RocketStage6
                                                            || type == Type.RocketStage7 || type == Type.RocketStage8
                                                            || type == Type.RocketStage9;

        /// <summary>
        /// Differs from IsOcean: Mineralizer is salty but not an ocean type, while Lagoon and the
        /// three rubble types are ocean types but not salty.
        /// </summary>
        public static bool IsSalty(this Type type)
        {
            switch (type)
            {
                case Type.Ocean:
                case Type.Kelp:
                case Type.AlgaeGreenhouseWater:
                case Type.OceanRock:
                case Type.Coral:
                case Type.CoralLabWater:
                case Type.Mangroves:
                case Type.Mineralizer:
                case Type.DirtyOcean:
                case Type.Concrete:
                case Type.ConcreteCleanWater:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Covers land tiles, plus River, Lava, Fissure and BurntBuilding, which other checks class
        /// as fluid or building.
        /// </summary>
        public static bool CanBeExcavated(this Type type)
        {
            switch (type)
            {
                // Land reqs
                case Type.Wasteland:
                case Type.Soil:
                case Type.Greenery:
                case Type.River:
                case Type.DryRiverbed:
                case Type.Fynbos:
                case Type.Wetland:
                case Type.ForestGround:
                case Type.Forest:
                case Type.BorealForest:
                case Type.Beach:
                case Type.BeachVegetation:
                case Type.TropicalForest:
                case Type.Mangroves:
                case Type.Snow:
                case Type.DirtySnow:
                case Type.Lava:
                case Type.Fissure:
                case Type.Tundra:
                case Type.Ash:
                case Type.DryBrush:
                case Type.BurntBuilding:
                case Type.RockyScrubland:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Mixes vegetation with several buildings. Every type that CanStartFire accepts is also in
        /// this list.
        /// </summary>
        public static bool CanBurn(this Type type)
        {
            switch (type)
            {
                case Type.Greenery:
                case Type.Fynbos:
                case Type.Forest:
                case Type.BorealForest:
                case Type.DeadForest:
                case Type.Tundra:
                case Type.ConeFilter:
                case Type.ToxinScrubber:
                case Type.Dessicator:
                case Type.Irrigator:
                case Type.Excavator:
                case Type.SolarAmplifier:
                case Type.Arboretum:
                case Type.RadialExcavator:
                case Type.IgneousHeatsink:
                case Type.Biodome:
                case Type.AlgaeGreenhouse:
                case Type.Beehive:
                case Type.DryBrush:
                case Type.AnimalObservatory:
                case Type.RockyScrubland:
                case Type.PipeHub:
                case Type.Chaparralum:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each of these four also passes CanBurn, so a tile that starts a fire can itself burn.
        /// </summary>
        public static bool CanStartFire(this Type type)
        {
            switch (type)
            {
                case Type.Fynbos:
                case Type.Tundra:
                case Type.DryBrush:
                case Type.RockyScrubland:
                    return true;
            }

            return false;
        }

        public static bool IsSnowy(this Type type) => type == Type.DirtySnow || type == Type.Snow;
        /// <summary>
        /// Adds Ice to the two snow types that IsSnowy accepts.
        /// </summary>
        public static bool CoversTile(this Type type)
        {
            return type == Type.DirtySnow || type == Type.Ice || type == Type.Snow;
        }

        public static bool WillMeltAdjacentSnow(this Type type) => type == Type.Lava || type == Type.LavaSource;

        /// <summary>
        /// GeothermalPlant counts as lava, which also puts it into IsWaterTextureType,
        /// IsWaterMorphType and CanSpreadLava.
        /// </summary>
        public static bool IsLavaType(this Type type)
        {
            return type == Type.Lava || type == Type.LavaSource || type == Type.GeothermalPlant;
        }

        /// <summary>
        /// Purifier counts as a lagoon, so it also passes HasWater and IsWaterTextureType.
        /// </summary>
        public static bool IsLagoon(this Type type)
        {
            return type == Type.Lagoon || type == Type.Purifier || type == Type.RubbleLagoon;
        }
        
        /// <summary>
        /// LakeVegetationator is a lake here but not a freshwater lake under IsFreshwaterLake.
        /// </summary>
        public static bool IsLake(this Type type)
        {
            return type == Type.LakeVegetationator || type == Type.LakeFloorVegetation || type == Type.LakeFloor;
        }

        public static bool CanConnectToPipe(this Type type)
        {
            return type == Type.Irrigator || type == Type.RadiationCleanser;
        }
        
        public static bool IsPipeNode(this Type type)
        {
            return type == Type.PipeHub;
        }
        
        /// <summary>
        /// Four types act as monorail nodes, including the undersea dredger and the recycling
        /// beacon.
        /// </summary>
        public static bool IsMonorailNode(this Type type)
        {
            return type == Type.MonorailPylon || type == Type.MonorailRecyclerStation || type == Type.UnderseaDredger || type == Type.RecyclingBeacon;
        }

        /// <summary>
        /// Narrower than ContainsRiver and IsLavaType: only the plain River and Lava tiles qualify.
        /// </summary>
        public static bool IsFluid(this Type type) => type == Type.Lava || type == Type.River;

        /// <summary>
        /// Concrete, Ice and Radiation are buildable land. The rubble types and ConcreteCleanWater
        /// are not in this list.
        /// </summary>
        public static bool IsBuildableLand(this Type type)
        {
            switch (type)
            {
                case Type.Wasteland:
                case Type.Soil:
                case Type.Greenery:
                case Type.Fynbos:
                case Type.ForestGround:
                case Type.BorealForest:
                case Type.Beach:
                case Type.BeachVegetation:
                case Type.TropicalForest:
                case Type.DirtySnow:
                case Type.Snow:
                case Type.Tundra:
                case Type.Ash:
                case Type.Concrete:
                case Type.Bamboo:
                case Type.DeciduousForest:
                case Type.DeciduousForestConcrete:
                case Type.Sunflower:
                case Type.DryBrush:
                case Type.Ice:
                case Type.Radiation:
                case Type.RockyScrubland:
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Rubble variants count as concrete too. Since they are also buildings,
        /// GetAnimalTerritoryTypesForBuildings picks them up under either test.
        /// </summary>
        public static bool IsConcrete(this Type type) => type == Type.Concrete || type == Type.ConcreteCleanWater || type.IsRubble();

        public static bool IsRubble(this Type type) => type == Type.Rubble || type == Type.RubbleLagoon || type == Type.RubbleCleanWater;

        /// <summary>
        /// BambooNursery counts as a skyscraper, and it is also one of the two types that
        /// InteractsWithSkyscraper accepts.
        /// </summary>
        public static bool IsSkyscraper(this Type type)
        {
            return type == Type.Skyscraper || type == Type.SkyscraperShell || type == Type.SkyscraperBamboo
                || type == Type.BambooNursery;
        }
        
        public static bool InteractsWithSkyscraper(this Type type)
        {
            return type == Type.LoadingPort || type == Type.BambooNursery;
        }
        
        /// <summary>
        /// An explicit list plus every IsSkyscraper and IsRocketStage type. Rubble, Fissure,
        /// LavaSource and BurntBuilding count as buildings. That makes SupportsLife false for them
        /// and adds them to the animal building territory.
        /// </summary>
        public static bool IsBuilding(this Type type)
        {
            if (type == Type.Irrigator || type == Type.Turbine || type == Type.Calcifier ||
                type == Type.Excavator || type == Type.WaterPump || type == Type.Sandbank || type == Type.Mineralizer
                || type == Type.Hydroponium || type == Type.Beehive || type == Type.WildlifeBridge
                || type == Type.WildlifeBridgeRamp
                || type == Type.ResearchCenter || type == Type.Arboretum || type == Type.Upheaver
                || type == Type.SolarAmplifier || type == Type.Dessicator
                || type == Type.Littarium || type == Type.Salinator
                || type == Type.CoralLab || type == Type.CoralLabWater
                || type == Type.MonorailPylon
                || type == Type.ShadePillar
                || type == Type.ToxinScrubber || type == Type.BurntBuilding
                || type == Type.CombustionPlant
                || type == Type.FlashFreezer
                || type == Type.CloudSeeder
                || type == Type.Dehumidifier
                || type == Type.Airship
                || type == Type.PoundLock
                || type == Type.LoadingPort
                || type == Type.RecyclingSilo
                || type == Type.MonorailRecyclerStation
                || type == Type.RecyclingBeacon
                || type == Type.StandaloneRecyclingBeacon
                || type == Type.WaterRecyclerStation
                || type == Type.Fissure
                || type == Type.LavaSource
                || type == Type.GeothermalPlant
                || type == Type.RadialExcavator
                || type == Type.IgneousHeatsink
                || type == Type.Biodome
                || type == Type.AlgaeGreenhouse
                || type == Type.SeismicResonator
                || type == Type.AnimalObservatory
                || type == Type.UnderseaDredger
                || type == Type.TidalTurbine
                || type == Type.Rubble
                || type == Type.RubbleCleanWater
                || type == Type.RubbleLagoon
                || type.IsSkyscraper()
                || type == Type.RadioactiveDepot
                || type == Type.RadioactiveDepotBroken
                || type == Type.Purifier
                || type == Type.PipeHub
                || type == Type.RadiationCleanser
                || type == Type.Heliocage
                || type == Type.DeciduousConservatory
                || type == Type.PowerPylon
                || type == Type.AirRecyclerStation
                || type == Type.RocketSilo
                ||type == Type.SeedbankUplink
                ||type.IsRocketStage()
                || type == Type.FallenSatellite
                || type == Type.RockHopper
                || type == Type.ConeFilter
                || type == Type.CarbonCompactor
                || type == Type.Chaparralum
                || type == Type.UberCloudSeeder
                || type == Type.LakeVegetationator
                || type == Type.StandaloneBamboo
                || type == Type.UberCloudSeederLava)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The listed types return false first; any other type is recyclable only if IsBuilding
        /// accepts it. Example: Turbine gives true, Beehive gives false, and Soil gives false
        /// because it is not a building.
        /// </summary>
        public static bool IsRecyclable(this Type type)
        {
            if (type == Type.Beehive || type == Type.WildlifeBridge || type == Type.WildlifeBridgeRamp || type == Type.Airship || type == Type.CoralLabWater  || type == Type.MonorailPylon || type == Type.RecyclingBeacon || type == Type.LoadingPort || type == Type.MonorailRecyclerStation || type == Type.WaterRecyclerStation || type == Type.LavaSource || type == Type.Fissure || type == Type.SkyscraperShell || type == Type.SkyscraperBamboo || type == Type.Rubble || type == Type.RubbleCleanWater || type == Type.RubbleLagoon || type == Type.RadioactiveDepot || type == Type.RadioactiveDepotBroken || type == Type.Heliocage || type == Type.RadiationCleanser || type == Type.AirRecyclerStation || type == Type.RocketSilo ||type.IsRocketStage() || type == Type.StandaloneRecyclingBeacon || type == Type.UberCloudSeederLava)
            {
                return false;
            }

            return type.IsBuilding();
        }
        
        /// <summary>
        /// Falls back to IsRecyclable, so every type that can be moved is also recyclable. Example:
        /// Skyscraper is recyclable, since only the shell and bamboo variants are excluded there,
        /// but it is kept from moving here.
        /// </summary>
        public static bool CanBeMovedByMonorail(this Type type)
        {
            if (type == Type.ShadePillar || type == Type.Skyscraper || type == Type.UnderseaDredger || type == Type.FallenSatellite || type == Type.SeedbankUplink || type == Type.AnimalObservatory)
            {
                return false;
            }

            return type.IsRecyclable();
        }

        /// <summary>
        /// The order of checks matters. BurntBuilding is a building and is not excluded by
        /// IsRecyclable, so without this first test it would return true. Six of the seven types in
        /// the next test are ones IsRecyclable rejects, yet they must still be removed.
        /// </summary>
        public static bool MustBeRemovedBeforeLiftoff(this Type type)
        {
            if (type == Type.BurntBuilding)
            {
                return false;
            }
            
            if (type == Type.MonorailPylon 
                || type == Type.RecyclingBeacon 
                || type == Type.RecyclingSilo
                || type == Type.StandaloneRecyclingBeacon
                || type == Type.RadiationCleanser
                || type == Type.Heliocage
                || type == Type.LoadingPort)
            {
                return true;
            }

            return type.IsRecyclable();
        }

        public static bool IsRecyclingStation(this Type type)
        {
            return type == Type.MonorailRecyclerStation;
        }
        
        /// <summary>
        /// Requires the ClimateTypeImpactConfig asset instance. The result is whatever that
        /// config's per-tile impact for the type reports through HasImpact.
        /// </summary>
        public static bool HasClimateImpact(this Type type)
        {
            return ScriptableObjectSingleton<Data.ClimateTypeImpactConfig>.Instance
                .GetPerTileImpactForType(type).HasImpact();
        }
        
        /// <summary>
        /// Example: Soil and Ocean give true, Lava gives false through the explicit check, and
        /// Rubble gives false because IsBuilding accepts it.
        /// </summary>
        public static bool SupportsLife(this Type type)
        {
            if (type == Type.Wasteland || type == Type.DirtyOcean || type == Type.DirtySnow
                || type == Type.Lava)
            {
                return false;
            }
            
            return !type.IsBuilding();
        }

        /// <summary>
        /// Beehive counts as a tree alongside the live and dead forest types.
        /// </summary>
        public static bool IsTree(this Type type)
        {
            return  type == Type.Forest || type == Type.DeadForest || type == Type.Beehive;
        }

        public static bool IsAirship(this Type type)
        {
            return type == Type.Airship;
        }

        public static bool CanBeOnOceanAndRiver(this Type type)
        {
            return type == Type.LoadingPort || type == Type.WaterRecyclerStation || type == Type.AirRecyclerStation ||
                   type == Type.FallenSatellite;
        }
        
        public static bool IsFreshwaterLake(this Type type)
        {
            return type == Type.LakeFloor || type == Type.LakeFloorVegetation;
        }
        
        /// <summary>
        /// OceanRock may also serve as a lake tile, besides the two freshwater lake types.
        /// </summary>
        public static bool CanBeLakeTile(this Type type)
        {
            return type.IsFreshwaterLake() || type == Type.OceanRock;
        }
        
        public static bool CanAppearWithoutPlayerBuildingDirectly(this Type type)
        {
            return type == Type.FallenSatellite || type == Type.SkyscraperShell || type == Type.RadioactiveDepotBroken;
        }

        /// <summary>
        /// WildlifeBridgeRamp shares the WildlifeBridge string; every other type maps to itself.
        /// </summary>
        public static Type GetTypeForString(this Type type)
        {
            if (type == Type.WildlifeBridgeRamp)
            {
                return Type.WildlifeBridge;
            }

            return type;
        }
        
        /// <summary>
        /// Each territory list is a new array per call. WildlifeBridge and its ramp appear in the
        /// land, freshwater and saltwater lists, and LoadingPort appears in both water lists.
        /// </summary>
        public static IEnumerable<Type> GetAnimalTerritoryTypesForLand()
        {
            return new[]
            {
                Type.Soil,
                Type.Greenery,
                Type.DeadForest,
                Type.Forest,
                Type.ForestGround,
                Type.Fynbos,
                Type.Ash,
                Type.Beach,
                Type.BeachVegetation,
                Type.TropicalForest,
                Type.Snow,
                Type.Ice,
                Type.Tundra,
                Type.DryBrush,
                Type.Sunflower,
                Type.Bamboo,
                Type.DeciduousForest,
                Type.BorealForest,
                Type.Sandbank,
                Type.WildlifeBridge,
                Type.WildlifeBridgeRamp,
                Type.RockyScrubland
            };
        }
        
        public static IEnumerable<Type> GetAnimalTerritoryTypesForFreshWater()
        {
            return new[]
            {
                Type.River,
                Type.Wetland,
                Type.WaterPump,
                Type.LoadingPort,
                Type.WildlifeBridge,
                Type.WildlifeBridgeRamp,
                Type.LakeFloor,
                Type.LakeFloorVegetation
            };
        }
        
        public static IEnumerable<Type> GetAnimalTerritoryTypesForSaltWater()
        {
            return new[]
            {
                Type.Ocean,
                Type.OceanRock,
                Type.Mangroves,
                Type.Coral,
                Type.CoralLabWater,
                Type.Kelp,
                Type.AlgaeGreenhouseWater,
                Type.Lagoon,
                Type.LoadingPort,
                Type.WildlifeBridge,
                Type.WildlifeBridgeRamp
            };
        }
        
        /// <summary>
        /// Walks every enum value from Enum.GetValues and keeps those that are buildings or
        /// concrete, so Concrete and ConcreteCleanWater join the building types. The list follows
        /// the order Enum.GetValues returns.
        /// </summary>
        public static IEnumerable<Type> GetAnimalTerritoryTypesForBuildings()
        {
            var allTypes = Enum.GetValues(typeof(Type)) as Type[];
            var allBuildings = new List<Type>();
            foreach (var type in allTypes)
            {
                if (type.IsBuilding()) allBuildings.Add(type);
                else if (type.IsConcrete()) allBuildings.Add(type);
            }
            return allBuildings;
        }

        /// <summary>
        /// Forest and DeadForest are kept out of territory used for movement.
        /// </summary>
        public static IEnumerable<Type> GetAnimalTerritoryTypesExcludedForMovement()
        {
            return new[] { Type.DeadForest, Type.Forest };
        }
        
        public static bool IsRelevantOnCurrentMission(this Type type)
        {
            // LakeFloor counts as relevant when the mission lists LakeFloorVegetation as tier 2,
            // or the map already holds any LakeFloorVegetation or LakeFloor tile.
            if (type == Type.LakeFloor)
            {
                return MonoSingleton<Global.CampaignStateManager>.Instance.GameState.MissionData.tier2Types
                           .Contains(Type.LakeFloorVegetation)
                       || MonoSingleton<Global.CampaignStateManager>.Instance.GameState.mapState.CountOfType(Type.LakeFloorVegetation) > 0
                       || MonoSingleton<Global.CampaignStateManager>.Instance.GameState.mapState.CountOfType(Type.LakeFloor) > 0;
            }
            // A type that is neither tier 2 nor snow or ice counts as relevant at once, before any
            // campaign state is read. Otherwise it needs the mission to list it or the map to hold
            // at least one. Example: Greenery gives true; Snow with no Snow tiles and not listed
            // gives false.
            return (!type.IsTier2Biome() && !type.IsRelevantOnlyWhenPresent())
                   || MonoSingleton<Global.CampaignStateManager>.Instance.GameState.MissionData.tier2Types.Contains(type)
                   || MonoSingleton<Global.CampaignStateManager>.Instance.GameState.mapState.CountOfType(type) > 0;
        }

        /// <summary>
        /// Snow, DirtySnow and Ice only count as relevant through the mission list or the map count
        /// in IsRelevantOnCurrentMission.
        /// </summary>
        public static bool IsRelevantOnlyWhenPresent(this Type type)
        {
            return type == Type.DirtySnow || type == Type.Ice || type == Type.Snow;
        }
    }
}
