/*
 * Draws an arc between two world points on the attached LineRenderer, which starts hidden. Draw
 * works out a peak height, samples the curve in GenerateParabolaPoints and shows the line. Hide
 * switches the line off again.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace View
{
    [RequireComponent(typeof(LineRenderer))]
    public class ParabolicLine : MonoBehaviour
    {
        private LineRenderer _lineRenderer;
        
        void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            // Keeps the line invisible until the first Draw call supplies positions.
            _lineRenderer.enabled = false;
        }

        public void Draw(Vector3 from, Vector3 to)
        {
            // The sampled points are world coordinates, so the line does not follow this object's
            // transform.
            _lineRenderer.useWorldSpace = true;

            // Peak sits 1.5 units above the higher endpoint and then gains one unit per 10 units of
            // distance, e.g. from y=0 to y=2 over 25 units gives 3.5 + 2 = 5.5.
            float height = Mathf.Max(from.y, to.y) + 1.5f;
            int distHeight = Mathf.RoundToInt(Vector3.Distance(from, to) / 10f);
            
            var points = GenerateParabolaPoints(from, to, height + distHeight);
            _lineRenderer.positionCount = points.Length;
            _lineRenderer.SetPositions(points);

            _lineRenderer.enabled = true;
        }
        
        public void Hide()
        {
            _lineRenderer.enabled = false;
        }
        private Vector3[] GenerateParabolaPoints(Vector3 pointA, Vector3 pointB, float height, int resolution = 32)
        {
            List<Vector3> points = new List<Vector3>();

            // Uses t <= resolution, so the default resolution of 32 gives 33 points, including
            // both endpoints.
            for (int t = 0; t <= resolution; t++)
            {
                var percent = (float)t / resolution;
                var lerpX = Mathf.Lerp(pointA.x, pointB.x, percent);
                // For the first half (t < 16 when resolution is 32), y eases up from pointA.y to
                // the peak with OutQuad, slowing as it nears the top. From t = 16 on, y eases down
                // from the peak to pointB.y with InQuad. X and Z are interpolated linearly, so the
                // arc stays above the straight line between the points.
                var lerpHeight = t < resolution / 2 ? DOVirtual.EasedValue(pointA.y, height, percent * 2, Ease.OutQuad) : DOVirtual.EasedValue(height, pointB.y, percent * 2 - 1, Ease.InQuad);
                var lerpZ = Mathf.Lerp(pointA.z, pointB.z, percent);
                var point = new Vector3(lerpX, lerpHeight, lerpZ);
				
                points.Add(point);
            }

            return points.ToArray();
        }
    }
}
