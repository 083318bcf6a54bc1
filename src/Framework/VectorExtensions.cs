using UnityEngine;

namespace Framework
{
    public static class VectorExtensions
    {
        public static Vector3 WithX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);

        public static Vector3 WithY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);

        public static Vector3 WithZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);

        public static Vector2 WithX(this Vector2 v, float x) => new Vector2(x, v.y);

        public static Vector2 WithY(this Vector2 v, float y) => new Vector2(v.x, y);

        public static Vector3 PlusX(this Vector3 v, float x) => new Vector3(v.x + x, v.y, v.z);

        public static Vector3 PlusY(this Vector3 v, float y = 1f) => new Vector3(v.x, v.y + y, v.z);

        /// <summary>
        /// The same direction with the given length.
        /// </summary>
        public static Vector3 WithMagnitude(this Vector3 v, float magnitude) => v.normalized * magnitude;

        public static Vector2 XY(this Vector3 v) => new Vector2(v.x, v.y);

        public static Vector2 ToVector2(this Vector3 v) => new Vector2(v.x, v.y);

        public static Vector3 ToVector3(this Vector2 v) => new Vector3(v.x, v.y, 0f);

        /// <summary>
        /// The ground-plane position: x stays x and z becomes y.
        /// </summary>
        public static Vector2 ToVector2XZ(this Vector3 v) => new Vector2(v.x, v.z);

        /// <summary>
        /// A ground-plane position back in 3D: y becomes z, at height 0.
        /// </summary>
        public static Vector3 ToVector3XZ(this Vector2 v) => new Vector3(v.x, 0f, v.y);

        /// <summary>
        /// The vector from this point to the target.
        /// </summary>
        public static Vector3 HeadingTo(this Vector3 from, Vector3 to) => to - from;

        /// <summary>
        /// The unit vector from this point towards the target.
        /// </summary>
        public static Vector3 DirectionTo(this Vector3 from, Vector3 to) => (to - from).normalized;

        /// <summary>
        /// Turned a quarter turn counter-clockwise.
        /// </summary>
        public static Vector2 Perpendicular(this Vector2 v) => new Vector2(-v.y, v.x);

        /// <summary>
        /// Turned counter-clockwise by the given degrees.
        /// </summary>
        public static Vector2 Rotate(this Vector2 v, float degrees)
        {
            float radians = degrees * Mathf.Deg2Rad;
            float cos = Mathf.Cos(radians), sin = Mathf.Sin(radians);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }

        public static Vector2 Rotated(this Vector2 v, float degrees) => v.Rotate(degrees);

        /// <summary>
        /// The vector or its opposite, with even chances (engine's Random).
        /// </summary>
        public static Vector2 FlipRandom(this Vector2 v) => Random.value < 0.5f ? -v : v;

        /// <summary>
        /// The rotation about z that turns +x to point along the vector (2D facing).
        /// </summary>
        public static Quaternion ToRotation(this Vector2 v) => Quaternion.Euler(0f, 0f, Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg);

        public static Vector2Int Rounded(this Vector2 v) => new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));

        public static bool HasNaNComponent(this Vector3 v) => float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);

        public static Vector3 GetForwardVector(this Quaternion rotation) => rotation * Vector3.forward;

        /// <summary>
        /// False for a rotation with a NaN component or of zero length, which cannot be applied.
        /// </summary>
        public static bool IsValid(this Quaternion rotation)
        {
            if (float.IsNaN(rotation.x) || float.IsNaN(rotation.y) || float.IsNaN(rotation.z) || float.IsNaN(rotation.w))
            {
                return false;
            }
            return rotation.x * rotation.x + rotation.y * rotation.y + rotation.z * rotation.z + rotation.w * rotation.w > 1e-6f;
        }

        /// <summary>
        /// Where the ray meets the plane, if it does (in front of its origin).
        /// </summary>
        public static bool IntersectsPlane(this Ray ray, Plane plane, out Vector3 point)
        {
            if (plane.Raycast(ray, out float distance))
            {
                point = ray.GetPoint(distance);
                return true;
            }
            point = Vector3.zero;
            return false;
        }
    }
}
