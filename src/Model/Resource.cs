/*
 * Resource codes 1 to 17 and 100 to 103. No member is 0, so default(Resource) matches none of
 * them.
 */
using System;

namespace Model
{
    [Serializable]
    public enum Resource
    {
        Power = 1,
        Sunlight,
        Currency,
        Humidity,
        Temperature,
        Recycling,
        Animals,
        Waterfall,
        Shade,
        MonorailAccess,
        Heat,
        SeismicResonance,
        HighGround,
        LowGround,
        CliffFace,
        PipeAccess,
        SatelliteUplink,

        ClimateTempUp = 100,
        ClimateTempDown,
        ClimateHumUp,
        ClimateHumDown,
    }
}
