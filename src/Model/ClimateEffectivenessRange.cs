/*
 * Climate suitability grades, from CantBuild (0) up to Ideal (3).
 */
namespace Model
{
    public enum ClimateEffectivenessRange
    {
        CantBuild,
        Poor,
        Adequate,
        Ideal,
    }
}
