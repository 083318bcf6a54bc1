/*
 * Rotation contract: step forward or backward, set directly, and read back.
 */
namespace Model.Buildings.Interfaces
{
    public interface IRotatable
    {
        void Rotate(bool backwards = false);
        void SetRotation(int newRotation);
        
        int GetRotation();
    }
}
