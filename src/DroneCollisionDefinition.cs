/*
 * Precomputes 64 unit directions spread evenly over a sphere along a golden-angle spiral, which
 * Drone probes in order when looking for a way around an obstacle.
 */
using UnityEngine;

public static class DroneCollisionDefinition
{
    private const int NUM_VIEW_DIRECTIONS = 64; // Define how many ray traces you want

    public static readonly Vector3[] Directions;
    
    static DroneCollisionDefinition()
    {
        Directions = new Vector3[NUM_VIEW_DIRECTIONS];

        float goldenRatio = (1 + Mathf.Sqrt(5)) / 2;
        float angleIncrement = Mathf.PI * 2 * goldenRatio;

        for (int i = 0; i < NUM_VIEW_DIRECTIONS; i++)
        {
            float t = (float)i / NUM_VIEW_DIRECTIONS;
            // z equals 1-2t, so i=0 gives (0,0,1) straight ahead and i=63 gives z of about -0.97,
            // while the azimuth step of 2π times the golden ratio spreads successive points around
            // the axis.
            float inclination = Mathf.Acos(1 - 2 * t);
            float azimuth = angleIncrement * i;

            float x = Mathf.Sin(inclination) * Mathf.Cos(azimuth);
            float y = Mathf.Sin(inclination) * Mathf.Sin(azimuth);
            float z = Mathf.Cos(inclination);

            Directions[i] = new Vector3(x, y, z);
        }
    }
}
