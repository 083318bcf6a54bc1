/*
 * Builds a six-point array between origin and destination from interpolated points raised with
 * PlusY by arcHeight or fractions of it. arcBias sets the first point's interpolation fraction,
 * and destination itself sits fourth.
 */
using Framework;
using UnityEngine;

public class PathBuilder
{
    public static Vector3[] SimpleCubicArc(Vector3 origin, Vector3 destination, float arcHeight = 4f, float arcBias = 0.5f) {
        return new[]
        {
            Vector3.Lerp(origin, destination, arcBias).PlusY(arcHeight),
            origin.PlusY(arcHeight * .25f),
            Vector3.Lerp(origin, destination, .3f).PlusY(arcHeight),
            destination,
            Vector3.Lerp(origin, destination, .75f).PlusY(arcHeight),
            destination.PlusY(arcHeight * .5f),
        };
    }
}
