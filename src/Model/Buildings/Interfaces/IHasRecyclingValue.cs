/*
 * Implementers report their recycling value as a single integer.
 */
namespace Model.Buildings.Interfaces
{
    public interface IHasRecyclingValue
    {
        int GetRecyclingValue();
    }
}
