/*
 * Territory kinds as bit flags that combine, for example Land | FreshWater gives 3.
 */
namespace Data
{
    [System.Flags]
    public enum AnimalTerritoryTypeCategory
    {
        //Acceptable Territories
        Land = 1 << 0,
        FreshWater = 1 << 1,
        SaltWater = 1 << 2,
        Buildings = 1 << 3,
    }
}
