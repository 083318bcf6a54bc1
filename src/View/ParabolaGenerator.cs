/*
 * Draws an arc on the LineRenderer once at Start: x and z move linearly from pointA to pointB,
 * while y eases up to height and then down to pointB.y.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace View
{
  public class ParabolaGenerator : MonoBehaviour
  {
    public LineRenderer lineRenderer;

    public Vector3 pointA;
    public Vector3 pointB;
    
    public float height = 3.0f;
    public int resolution;

    void Start()
    {
      GenerateParabola();
    }

    void GenerateParabola()
    {
      List<Vector3> points = new List<Vector3>();

      for (int i = 0; i <= resolution; i++)
      {
        float t = (float)i / resolution;
        float x = Mathf.Lerp(pointA.x, pointB.x, t);
        
        float y;
        // The split uses integer division: with resolution 10, i 0–4 rise with t × 2 from 0 to
        // 0.8, and i 5–10 fall with t × 2 − 1 from 0 to 1.
        if (i < resolution / 2)
        {
          y = DOVirtual.EasedValue(pointA.y, height, t * 2f, Ease.OutQuad);
        }
        else
        {
          y = DOVirtual.EasedValue(height, pointB.y, t * 2f - 1f, Ease.InQuad);
        }
        
        float z = Mathf.Lerp(pointA.z, pointB.z, t);

        points.Add(new Vector3(x, y, z));
      }

      lineRenderer.positionCount = points.Count;
      lineRenderer.SetPositions(points.ToArray());
    }
  }
}
