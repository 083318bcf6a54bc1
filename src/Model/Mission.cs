using System;
using Data;

namespace Model
{
    /// <summary>
    /// Values are grouped in blocks of ten per region, so each new level goes in its region's
    /// block.
    /// </summary>
    [Serializable]
    public enum Mission
    {
        None,
        TestMission,
        FXTestMission,
        RecordingMission,
        /// <summary>
        /// The explicit value restarts numbering, so the next entries run on from 11.
        /// </summary>
        TemperateRiver = 10,
        TemperateQuarry,
        TemperateBay,
        TemperateHillAndDale,
        TropicalIsland = 20,
        TropicalArchipelago,
        TropicalCaldera,
        PolarVolcano = 30,
        PolarFjord,
        /// <summary>
        /// Set to 32 explicitly, which also follows on from PolarFjord at 31.
        /// </summary>
        SubpolarRiver = 32,
        Sandbox = 40,
        CoastalCity = 50,
        IslandCity,
        ContinentalOutskirt,
        
        //FOR ANIMAL TEST MISSIONS
        AnimalTestMissionTemperate = 100,
        AnimalTestMissionTropical = 101,
        AnimalTestMissionPolar = 102,
        AnimalTestMissionCity = 103,
        
        //If we are making a proper level. Add only above this
    }
}
