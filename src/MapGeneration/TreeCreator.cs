/*
 * Plants a single dead forest tile on wasteland at a fixed distance from a point, and gives up
 * with a warning when none is found.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace MapGeneration
{
    public static class TreeCreator
    {
        public static void CreateTreeNear(this MapGenData mapGenData, Vector2Int p, int distAway)
        {
            // Ten samples are tried; the eleventh pass logs the warning and returns without
            // planting.
            var MAX_ITERATIONS = 10;
            Vector2Int pos;
            do
            {
                MAX_ITERATIONS--;
                if (MAX_ITERATIONS < 0)
                {
                    Debug.LogWarning("Stopped infinite loop in CreateTreeNear");
                    return;
                }

                // Every sample uses the same distAway; unlike GetNonObstacleNear, the radius is
                // never widened.
                pos = CartesianUtils.GetRandomPointOnCircle(distAway, p, mapGenData.random);
            } while (!mapGenData.IsWithinBounds(pos.x, pos.y) || mapGenData.tiles[pos.x, pos.y].type != Model.Type.Wasteland);

            mapGenData.tiles[pos.x, pos.y].type = Model.Type.DeadForest;
        }
    }
}
