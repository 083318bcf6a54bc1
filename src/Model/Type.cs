/*
 * Integer codes for tile and building kinds, kept in numbered blocks: below 50, then ranges
 * starting at 100, 200, 300, 400 and 500. Unity stores enum fields by their integer value, so an
 * existing member has to keep its number, or saved and inspector data will read as a different
 * kind.
 */
using System;

namespace Model
{
    [Serializable] //needed for being attached to gameobjects. Needs to stay above the buildings
    public enum Type
    {
        //0 is reserved for null (empty air), and -1 for non-animal occupied spaces that can be moved into an animal
        None = 0,
        /// <summary>
        /// The values in this block are explicit, so inserting a member cannot shift the others. 13
        /// and 20 are unused.
        /// </summary>
        Wasteland = 1,
        Soil = 2,
        Greenery = 3,
        DryRiverbed = 4,
        River = 5,
        Rock = 6,
        DeadForest = 7,
        Forest = 8,
        Ocean = 9,
        ForestGround = 10,
        Fynbos = 11,
        Wetland = 12,
        Ash = 14,
        DirtyOcean = 15,
        Beach = 16,
        BeachVegetation = 17,
        Mangroves = 18,
        TropicalForest = 19,
        Coral = 21,
        Fissure = 22,
        DirtySnow = 23,
        Snow = 24,
        Lava = 25,
        LavaSource = 26,
        Tundra = 27,
        Kelp = 28,
        Lichen = 29,
        Ice = 30,
        OceanRock = 31,

        DryBrush = 32,

        Concrete = 33,
        ConcreteCleanWater = 34,
        Radiation = 35,
        Lagoon = 36,
        Bamboo = 37,
        Sunflower = 38,
        DeciduousForest = 39,
        DeciduousForestConcrete = 40,
        BorealForest = 41,
        RockyScrubland = 42,
        LakeFloor = 43,
        LakeFloorVegetation = 44,
        Fireweed = 45,
        FirePit = 46,
        GraniteConcrete = 47,
        Stone = 48,
        ResourceWaterWell = 49,

        /// <summary>
        /// From Turbine = 100 the numbering is implicit, so CarbonCompactor is 123, and inserting a
        /// member mid-block renumbers every member after it.
        /// </summary>
        Turbine = 100,
        ToxinScrubber,
        Irrigator,
        Excavator,
        WaterPump,
        Calcifier,
        WaterPumpEngine,
        Sandbank,
        Mineralizer,
        Exploder,
        GeothermalPlant,
        UnderseaDredger,
        TidalTurbine,
        Rubble,
        Skyscraper,
        SkyscraperShell,
        RadioactiveDepot,
        RadioactiveDepotBroken,
        RubbleCleanWater,
        RubbleLagoon,
        ConeFilter,
        PipeHub,
        PipeHubEngine,
        CarbonCompactor,
        
        /// <summary>
        /// From ResearchCenter = 200 the values count up to BambooNursery = 223.
        /// </summary>
        ResearchCenter = 200,
        Hydroponium,
        Beehive,
        Arboretum,
        Upheaver,
        SolarAmplifier,
        Dessicator,
        BurntBuilding,
        Salinator,
        Littarium,
        ShadePillar,
        CoralLab,
        MonorailPylon,
        CoralLabWater,
        RadialExcavator,
        IgneousHeatsink,
        Biodome,
        AlgaeGreenhouse,
        SeismicResonator,
        AlgaeGreenhouseWater,
        RadialExcavatorHill,
        Purifier,
        SkyscraperBamboo,
        BambooNursery,
        /// <summary>
        /// The explicit 225 leaves 224 unused. Heliocage through PowerPylon take 226 to 228.
        /// </summary>
        RadiationCleanser = 225,
        Heliocage,
        DeciduousConservatory,
        PowerPylon,
        /// <summary>
        /// The explicit 230 leaves 229 unused. StandaloneBamboo ends up as 232.
        /// </summary>
        Chaparralum = 230,
        LakeVegetationator,
        StandaloneBamboo,

        /// <summary>
        /// Airship = 300 through AirRecyclerStation = 307. 308 is unused.
        /// </summary>
        Airship = 300,
        LoadingPort,
        PoundLock,
        RecyclingSilo,
        WaterRecyclerStation,
        MonorailRecyclerStation,
        RecyclingBeacon,
        AirRecyclerStation,
        
        //OLD CAMPAIGN UNLOCKABLES
        RocketSilo = 309,//renamed
        /// <summary>
        /// The explicit 313 leaves 310 to 312 unused. RocketStage1 to RocketStage9 become 314 to
        /// 322, and FallenSatellite to WildlifeBridgeRamp become 323 to 328.
        /// </summary>
        SeedbankUplink = 313,

        RocketStage1,
        RocketStage2,
        RocketStage3,
        RocketStage4,
        RocketStage5,
        RocketStage6,
        RocketStage7,
        RocketStage8,
        RocketStage9,

        FallenSatellite,
        RockHopper,
        SonicPulse,
        WildlifeBridge,
        StandaloneRecyclingBeacon,
        WildlifeBridgeRamp,

        /// <summary>
        /// Numbering jumps to 402. FlashFreezer is 403, and CloudSeeder to UberCloudSeederLava take
        /// 404 to 407.
        /// </summary>
        CombustionPlant = 402,
        FlashFreezer,

        CloudSeeder,
        Dehumidifier,
        UberCloudSeeder,
        UberCloudSeederLava,

        /// <summary>
        /// AnimalObservatory = 500 and AllRocketSilo = 501.
        /// </summary>
        AnimalObservatory = 500,
        AllRocketSilo,
    }
}
