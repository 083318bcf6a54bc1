/*
 * Implementers follow the rotation of a given IRotatable object.
 */
using Model.Buildings.Interfaces;

namespace View
{
    public interface ITrackRotation
    {
        void TrackRotation(IRotatable rotatable);
    }

}
