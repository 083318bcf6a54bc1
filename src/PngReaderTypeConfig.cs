/*
 * Static tables that turn integer codes into map data. One height byte is split: the part above
 * the ones digit gives terrain height, and the ones digit gives concrete height. A separate table
 * maps codes to building types. Every lookup uses the dictionary indexer, so a code missing from a
 * table throws KeyNotFoundException instead of returning a default.
 */
using System.Collections.Generic;

public static class PngReaderTypeConfig
{
    /// <summary>
    /// Keys are multiples of ten. 100 to 120 give heights 1 to 3, 200 to 220 give -1 to -3, and 0
    /// gives 0.
    /// </summary>
    private static Dictionary<int, int> heightLookup
    = new Dictionary<int, int>() {
        {0, 0 }, {100, 1 }, {110, 2 }, {120, 3 },
        {200, -1 }, {210, -2 }, {220, -3 }
    };
    /// <summary>
    /// Keyed by the ones digit only. Digits 6 to 9 have no entry and throw.
    /// </summary>
    private static Dictionary<int, int> concreteHeightLookup
    = new Dictionary<int, int>() {
        {0, -99 },
         {1, -2 }, {2, -1 }, {3, 0 }, {4, 1 }, {5, 2 },
    };
    /// <summary>
    /// Several codes share a type: 154 and 161, 163 and 168, 162 and 170, 206 and 210, and 207 and
    /// 211. Unlisted codes such as 111 or 164 throw when looked up.
    /// </summary>
    public static Dictionary<int, Model.Type> buildingLookup = new Dictionary<int, Model.Type>() {
        { 1, Model.Type.Turbine },
        { 2, Model.Type.ToxinScrubber },
        { 3, Model.Type.Irrigator },
        { 4, Model.Type.Excavator },
        { 5, Model.Type.WaterPump },
        { 6, Model.Type.Calcifier },
        { 7, Model.Type.WaterPumpEngine },
        { 8, Model.Type.Sandbank },
        { 9, Model.Type.Mineralizer },
        { 10, Model.Type.Exploder },
        { 11, Model.Type.GeothermalPlant },
        { 12, Model.Type.UnderseaDredger },
        { 13, Model.Type.TidalTurbine },
        { 14, Model.Type.ConeFilter },
        { 15, Model.Type.PipeHub },
        { 16, Model.Type.PipeHubEngine },
        { 17, Model.Type.CarbonCompactor },
        { 100, Model.Type.ResearchCenter },
        { 101, Model.Type.Hydroponium },
        { 102, Model.Type.Beehive },
        { 103, Model.Type.Arboretum },
        { 104, Model.Type.SolarAmplifier },
        { 105, Model.Type.Salinator },
        { 106, Model.Type.Littarium },
        { 107, Model.Type.ShadePillar },
        { 108, Model.Type.CoralLab },
        { 109, Model.Type.CoralLabWater },
        { 110, Model.Type.MonorailPylon },
        { 112, Model.Type.RadialExcavator },
        { 113, Model.Type.RadialExcavatorHill },
        { 114, Model.Type.IgneousHeatsink },
        { 115, Model.Type.Biodome },
        { 116, Model.Type.AlgaeGreenhouse },
        { 117, Model.Type.AlgaeGreenhouseWater },
        { 118, Model.Type.SeismicResonator },
        { 119, Model.Type.Purifier },
        { 120, Model.Type.SkyscraperBamboo },
        { 121, Model.Type.BambooNursery },
        { 123, Model.Type.RadiationCleanser },
        { 124, Model.Type.Heliocage },
        { 125, Model.Type.DeciduousConservatory },
        { 126, Model.Type.PowerPylon },
        { 150, Model.Type.Airship },
        { 151, Model.Type.LoadingPort },
        { 152, Model.Type.MonorailRecyclerStation },
        { 153, Model.Type.PoundLock },
        { 154, Model.Type.RecyclingBeacon },
        { 155, Model.Type.RecyclingSilo },
        { 156, Model.Type.WaterRecyclerStation },
        { 157, Model.Type.CloudSeeder },
        { 158, Model.Type.CombustionPlant },
        { 159, Model.Type.Dehumidifier },
        { 160, Model.Type.FlashFreezer },
        { 161, Model.Type.RecyclingBeacon },
        { 162, Model.Type.AirRecyclerStation },
        { 163, Model.Type.RocketSilo },
        { 167, Model.Type.SeedbankUplink },
        { 168, Model.Type.RocketSilo },
        { 169, Model.Type.RocketStage1 },
        { 170, Model.Type.AirRecyclerStation },
        { 171, Model.Type.AnimalObservatory },
        { 172, Model.Type.RockHopper },
        { 200, Model.Type.Fissure },
        { 201, Model.Type.LavaSource },
        { 202, Model.Type.BurntBuilding },
        { 203, Model.Type.Rubble },
        { 204, Model.Type.Skyscraper },
        { 205, Model.Type.SkyscraperShell },
        { 206, Model.Type.RadioactiveDepot },
        { 207, Model.Type.RadioactiveDepotBroken },
        { 208, Model.Type.RubbleCleanWater },
        { 209, Model.Type.RubbleLagoon },
        { 210, Model.Type.RadioactiveDepot },
        { 211, Model.Type.RadioactiveDepotBroken },
    };


    public static int GetHeightFromByte(int heightByte)
    {
        // Example: byte 113 has anchor 3 and key 110, so the height is 2. Byte 130 yields key 130,
        // which is absent, so it throws.
        int anchor = heightByte % 10;
        return heightLookup[heightByte - anchor];
    }

    public static int GetConcreteHeightFromByte(int heightByte)
    {
        // Example: byte 113 has anchor 3, so the concrete height is 0. Byte 110 has anchor 0,
        // which gives -99.
        int anchor = heightByte % 10;
        return concreteHeightLookup[anchor];
    }
}
