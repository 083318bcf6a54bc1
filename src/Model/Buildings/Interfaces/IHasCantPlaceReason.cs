/*
 * Buildings implementing this report why placement fails as a CantPlaceReason value.
 */
namespace Model.Buildings.Interfaces
{
    public interface IHasCantPlaceReason
    {
        CantPlaceReason GetCantPlaceReason();
    }
}
