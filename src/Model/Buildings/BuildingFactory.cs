/*
 * Creates Building objects from a Type value and supplies each type's BuildingData asset. Both
 * extension methods share one array holding every BuildingData asset under the Resources folder
 * "BuildingData/". Whichever method runs first fills that array, and it is kept for the rest of
 * the session. CreateBuilding looks up the asset whose buildingType matches, picks the Building
 * subclass for that Type and hands it the asset. Building's lazy BuildingData property calls
 * GetBuildingDataForType to recover the asset for any building whose asset field is still null.
 */
using System;
using Model.Buildings.City;
using Model.Buildings.Climate;
using Model.Buildings.Nature;
using Model.Buildings.Tier1;
using Model.Buildings.Tier2;
using Model.Buildings.Tier3;
using UnityEngine;

namespace Model.Buildings
{
    public static class BuildingFactory
    {
        // Create a Building from ScriptableObjects, but with the
        // level of plumbing (PolymorphicObject) present in this project
        private static Data.BuildingData[] _buildingDatas;

        /// <summary>
        /// Linear scan that returns the first asset whose buildingType equals type, or null when
        /// none matches. If two assets share a type, the one earlier in the loaded array wins.
        /// </summary>
        public static Data.BuildingData GetBuildingDataForType(this Type type)
        {
            // Same lazy load as in CreateBuilding, so the two methods can be called in either
            // order.
            if (_buildingDatas == null)
            {
                _buildingDatas = Resources.LoadAll<Data.BuildingData>("BuildingData/");   
            }

            foreach (var data in _buildingDatas)
            {
                if (data.buildingType == type)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// x and z become the building's root tile, the corner from which its footprint extends in
        /// +x and +z. size is read only by the BurntBuilding case and the three Rubble cases; every
        /// other case ignores it.
        /// </summary>
        public static Building CreateBuilding(this Type type, int x, int z, int size = 0)
        {
            // Lazy load all building datas
            if (_buildingDatas == null)
            {
                _buildingDatas = Resources.LoadAll<Data.BuildingData>("BuildingData/");   
            }

            // Find the building data
            Data.BuildingData buildingData = null;
            // Same first-match rule as GetBuildingDataForType, done inline. buildingData stays
            // null if no asset has this type.
            foreach (var data in _buildingDatas)
            {
                if (data.buildingType == type)
                {
                    buildingData = data;
                    break;
                }
            }

            // Several Type values share one class and differ only by the asset passed in. For
            // example, RubbleLagoon creates a Rubble carrying the RubbleLagoon asset, so its
            // footprint, cost, range and allowed tiles come from that asset and not from the
            // class.
            switch (type)
            {
                case Type.Turbine: return new Turbine(x, z, buildingData);
                case Type.ToxinScrubber: return new ToxinScrubber(x, z, buildingData);
                case Type.WaterPump: return new WaterPump(x, z, buildingData);
                case Type.Irrigator: return new Irrigator(x, z, buildingData);
                case Type.Excavator: return new Excavator(x, z, buildingData);
                case Type.Calcifier: return new Calcifier(x, z, buildingData);
                case Type.Sandbank: return new Sandbank(x, z, buildingData);
                case Type.Mineralizer: return new Mineralizer(x, z, buildingData);
                case Type.Beehive: return new Beehive(x, z, buildingData);
                case Type.Hydroponium: return new Hydroponium(x, z, buildingData);
                case Type.ResearchCenter: return new ResearchCenter(x, z, buildingData);
                case Type.SolarAmplifier: return new SolarAmplifier(x, z, buildingData);
                case Type.Dessicator: return new Dessicator(x, z, buildingData);
                case Type.BurntBuilding: return new BurntBuilding(x, z, buildingData, size);
                case Type.Arboretum: return new Arboretum(x, z, buildingData);
                case Type.Salinator: return new Salinator(x, z, buildingData);
                case Type.Littarium: return new Littarium(x, z, buildingData);
                case Type.ShadePillar: return new ShadePillar(x, z, buildingData);
                case Type.CoralLab: return new CoralLab(x, z, buildingData);
                case Type.CoralLabWater: return new CoralLabWater(x, z, buildingData);
                case Type.MonorailPylon: return new MonorailPylon(x, z, buildingData);
                case Type.PoundLock: return new PoundLock(x, z, buildingData);
                case Type.RecyclingSilo: return new RecyclingSilo(x, z, buildingData);
                case Type.Airship: return new Model.Buildings.Tier3.Airship(x, z, buildingData);
                case Type.WaterRecyclerStation: return new WaterRecyclerStation(x, z, buildingData);
                case Type.MonorailRecyclerStation: return new MonorailRecyclerStation(x, z, buildingData);
                case Type.LoadingPort: return new LoadingPort(x, z, buildingData);
                case Type.RecyclingBeacon: return new RecyclingBeacon(x, z, buildingData);
                case Type.StandaloneRecyclingBeacon: return new StandaloneRecyclingBeacon(x, z, buildingData);
                case Type.Fissure: return new Fissure(x, z, buildingData);
                case Type.LavaSource: return new LavaSource(x, z, buildingData);
                case Type.Exploder: return new Exploder(x, z, buildingData);
                case Type.GeothermalPlant: return new GeothermalPlant(x, z, buildingData);
                case Type.RadialExcavator: return new RadialExcavator(x, z, buildingData);
                case Type.RadialExcavatorHill: return new RadialExcavatorHill(x, z, buildingData);
                case Type.IgneousHeatsink: return new IgneousHeatsink(x, z, buildingData);
                case Type.AlgaeGreenhouse: return new AlgaeGreenhouse(x, z, buildingData);
                case Type.AlgaeGreenhouseWater: return new AlgaeGreenhouseWater(x, z, buildingData);
                case Type.SeismicResonator: return new SeismicResonator(x, z, buildingData);
                case Type.Biodome: return new Biodome(x, z, buildingData);
                case Type.AnimalObservatory: return new AnimalObservatory(x, z, buildingData);
                case Type.FlashFreezer: return new FlashFreezer(x, z, buildingData);
                case Type.CombustionPlant: return new CombustionPlant(x, z, buildingData);
                case Type.CloudSeeder: return new CloudSeeder(x, z, buildingData);
                case Type.Dehumidifier: return new Dehumidifier(x, z, buildingData);
                case Type.UnderseaDredger: return new UnderseaDredger(x, z, buildingData);
                case Type.TidalTurbine: return new TidalTurbine(x, z, buildingData);
                // The three rubble types fall through to one Rubble constructor that also takes
                // size, as BurntBuilding does.
                case Type.Rubble: 
                case Type.RubbleCleanWater:
                case Type.RubbleLagoon:
                    return new Rubble(x, z, buildingData, size);
                // All three skyscraper types build the same Skyscraper class. Its Type property
                // still reports the variant, because the Building constructor copies type from the
                // asset.
                case Type.Skyscraper: 
                case Type.SkyscraperShell:
                case Type.SkyscraperBamboo:
                    var skyscraper = new Skyscraper(x, z, buildingData);
                    return skyscraper;
                case Type.BambooNursery: return new BambooNursery(x, z, buildingData);
                case Type.RadioactiveDepot: return new RadioactiveDepot(x, z, buildingData);
                case Type.RadioactiveDepotBroken: return new RadioactiveDepotBroken(x, z, buildingData);
                case Type.Purifier: return new Purifier(x, z, buildingData);
                // The PipeHub type maps to the PipeHub2X2 class.
                case Type.PipeHub: return new PipeHub2X2(x, z, buildingData);
                case Type.RadiationCleanser: return new RadiationCleanser(x, z, buildingData);
                case Type.Heliocage: return new Heliocage(x, z, buildingData);
                case Type.DeciduousConservatory: return new DeciduousConservatory(x, z, buildingData);
                case Type.PowerPylon: return new PowerPylon(x, z, buildingData);
                case Type.AirRecyclerStation: return new AirRecyclerStation(x, z, buildingData);
                case Type.RocketSilo: return new RocketSilo(x, z, buildingData);
                case Type.SeedbankUplink: return new SeedbankUplink(x, z, buildingData);
                // The nine rocket stages share RocketStage and receive their stage number as an
                // argument. For example, RocketStage3 builds RocketStage(x, z, data, 3) with the
                // RocketStage3 asset.
                case Type.RocketStage1: return new RocketStage(x, z, buildingData, 1);
                case Type.RocketStage2: return new RocketStage(x, z, buildingData, 2);
                case Type.RocketStage3: return new RocketStage(x, z, buildingData, 3);
                case Type.RocketStage4: return new RocketStage(x, z, buildingData, 4);
                case Type.RocketStage5: return new RocketStage(x, z, buildingData, 5);
                case Type.RocketStage6: return new RocketStage(x, z, buildingData, 6);
                case Type.RocketStage7: return new RocketStage(x, z, buildingData, 7);
                case Type.RocketStage8: return new RocketStage(x, z, buildingData, 8);
                case Type.RocketStage9: return new RocketStage(x, z, buildingData, 9);
                case Type.FallenSatellite: return new FallenSatellite(x, z, buildingData);
                case Type.RockHopper: return new RockHopper(x, z, buildingData);
                case Type.ConeFilter: return new ConeFilter(x, z, buildingData);
                case Type.CarbonCompactor: return new CarbonCompactor(x, z, buildingData);
                case Type.SonicPulse: return new SonicPulse(x, z, buildingData);
                case Type.WildlifeBridge: return new WildlifeBridge(x, z, buildingData);
                case Type.Chaparralum: return new Chaparralum(x, z, buildingData);
                case Type.UberCloudSeeder: return new UberCloudSeeder(x, z, buildingData);
                case Type.UberCloudSeederLava: return new UberCloudSeederLava(x, z, buildingData);
                case Type.LakeVegetationator: return new LakeVegetationator(x, z, buildingData);
                case Type.StandaloneBamboo: return new StandaloneBamboo(x, z, buildingData);
            }

            // Reached for any Type without a case, so callers get null rather than a plain
            // Building, whose constructor is protected.
            return null;
        }

        /// <summary>
        /// Creates an unplaced instance at (-1, -1) with size 0. Members that only read
        /// BuildingData, such as Cost, Footprint, Range or AllowedOnTile, work on it. RootTile,
        /// Height and the footprint loops look up the map at x and z, so they depend on a real
        /// position being set first.
        /// </summary>
        public static Building CreateBuilding(this Type type)
        {
            return type.CreateBuilding(-1, -1);
        }
    }
}
