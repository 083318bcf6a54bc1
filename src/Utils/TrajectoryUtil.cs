using UnityEngine;

namespace Utils
{
    public static class TrajectoryUtil
    {
        // The engine's default gravity; the project never changes it.
        private const float Gravity = 9.81f;

        /// <summary>
        /// The launch speed at which a body thrown from start at angle degrees above the
        /// horizontal lands on end under the engine's gravity. When the angle is too flat to climb
        /// to end, the speed of a 45 degree throw over the same distance is returned.
        /// </summary>
        public static float VelocityFor(Vector3 start, Vector3 end, float angle)
        {
            var flat = new Vector3(end.x - start.x, 0f, end.z - start.z);
            float distance = flat.magnitude;
            float rise = end.y - start.y;
            float radians = angle * Mathf.Deg2Rad;
            float cos = Mathf.Cos(radians);
            float denominator = 2f * cos * cos * (distance * Mathf.Tan(radians) - rise);
            if (denominator <= 0f)
            {
                return Mathf.Sqrt(Gravity * distance);
            }
            return Mathf.Sqrt(Gravity * distance * distance / denominator);
        }
    }
}
