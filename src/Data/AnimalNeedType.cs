/*
 * Six kinds of animal need, implicitly numbered 0 (Space) to 5 (Air).
 */
namespace Data
{
    public enum AnimalNeedType
    {
        Space,
        Shelter,
        Water,
        Food,
        Temp,
        Air
    }
}
