/*
 * Three animal categories: Land, Water and Air, numbered 0 to 2.
 */
namespace Data
{
    public enum AnimalCategory
    {
        Land,
        Water,
        Air
    }
}
