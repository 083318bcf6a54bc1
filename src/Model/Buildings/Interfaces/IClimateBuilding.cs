/*
 * Climate buildings report their effect on the climate as a ClimateImpact value.
 */
using Data;

namespace Model.Buildings.Interfaces
{
    public interface IClimateBuilding
    {
        ClimateImpact CalcClimateImpact();
    }
}
