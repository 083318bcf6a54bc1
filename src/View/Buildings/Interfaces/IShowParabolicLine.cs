/*
 * Supplies origin and target points and validity for drawing a parabolic line.
 */
using UnityEngine;

namespace View.Buildings.Interfaces
{
    public interface IShowParabolicLine
    {
        public Vector3 GetOriginPoint();
        public Vector3 GetTargetPoint();
        public bool IsValid();
    }
}
