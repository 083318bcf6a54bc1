/*
 * Builds a triangular cloth mesh that hangs between three points, which by default are the three
 * pillars raised by PillarHeight, and reveals it by tweening the shader's _Progress value.
 * BuildShadeMesh converts the corners to local space and fills a triangular interior with rows of
 * slack catenary curves. It then adds a band of quads between the corner triangle's edges and an
 * inset outline. Each vertex gets a color that encodes band membership, distance to its nearest
 * corner and vertical offset from the corner plane. Awake sets _Progress to 0, and
 * AnimateShadeMeshConstruction later tweens it to 1.
 */
using System.Collections.Generic;
using UnityEngine;
using Framework;
using DG.Tweening;

public class ViewShadeCloth : MonoBehaviour
{
    private static readonly int Progress = Shader.PropertyToID("_Progress");
    
    public Transform Pillar1;
    public Transform Pillar2;
    public Transform Pillar3;

    public float PillarHeight = 3;
    public float OutlineThickness = 0.1f;
    public float SideLengthScale = 1.1f;
    public int Segments = 5;

    private List<Vector3> _verts;
    
    private MeshFilter _meshFilter;
    private Renderer _meshRenderer;
    
    /// <summary>
    /// Index of the first outline band vertex; vertices before it form the interior and get a red
    /// channel of 0.
    /// </summary>
    private int _outlineStartIndex;

    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
        _meshRenderer.material.SetFloat(Progress, 0);
    }

    public void BuildShadeMesh() 
    {
        BuildShadeMesh(
            Pillar1.position + PillarHeight * Vector3.up,
            Pillar2.position + PillarHeight * Vector3.up,
            Pillar3.position + PillarHeight * Vector3.up, 
            Segments);
    }
    
    public void AnimateShadeMeshConstruction()
    {
        // Tweens from the material's current _Progress value to 1 over 2 seconds, so a second call
        // after completion goes from 1 to 1.
        DOTween.To(() => _meshRenderer.material.GetFloat(Progress), p => _meshRenderer.material.SetFloat(Progress, p), 1, 2);
    }
    public void BuildShadeMesh(Vector3 p1, Vector3 p2, Vector3 p3, int segments)
    {   
        // All following geometry is in this object's local space, because mesh vertices are local
        // to the transform.
        p1 = this.transform.InverseTransformPoint(p1);
        p2 = this.transform.InverseTransformPoint(p2);
        p3 = this.transform.InverseTransformPoint(p3);

        if (_meshFilter == null) _meshFilter = this.GetComponent<MeshFilter>();
        
        // The cross product of two edges gives the triangle normal; when it points down, p2 and p3
        // are swapped so the triangle indices below always wind the same way.
        var v1 = p2 - p1;
        var v2 = p3 - p2;
        var cross = Vector3.Cross(v1, v2);

        // If the points are backwards swap p2 and p3
        if (Vector3.Dot(cross.normalized, Vector3.up) < 0)
        {
            var tempP2 = p2;
            p2 = p3;
            p3 = tempP2;
        }

        // Point the outline is pulled toward, lowered by (SideLengthScale - 1) × 50; with 1.1 it
        // sits 5 units below the centroid, and with 1 it is the centroid itself.
        var adjustedCenter = (p1 + p2 + p3) / 3 - (Vector3.up * (SideLengthScale - 1) * 50);

        // Each outline corner is its corner moved OutlineThickness toward that lowered center,
        // which insets the interior from the outer edge.
        var p1outline = p1 + (adjustedCenter - p1).normalized * OutlineThickness;
        var p2outline = p2 + (adjustedCenter - p2).normalized * OutlineThickness;
        var p3outline = p3 + (adjustedCenter - p3).normalized * OutlineThickness;

        _verts = new List<Vector3>();

        // Curve length is the straight distance times SideLengthScale, so a scale above 1 gives
        // slack. The triangle indexing below assumes each call returns segments + 1 points.
        var topEdge = MathUtils.CalculateCatenaryPoints(p2outline, p1outline,
            Vector3.Distance(p1outline, p2outline) * SideLengthScale, segments);
        var rightEdge = MathUtils.CalculateCatenaryPoints(p2outline, p3outline,
            Vector3.Distance(p2outline, p3outline) * SideLengthScale, segments);
        var leftEdge = MathUtils.CalculateCatenaryPoints(p1outline, p3outline,
            Vector3.Distance(p1outline, p3outline) * SideLengthScale, segments);

        
        _verts.AddRange(topEdge);

        // Row i spans from the i-th right-edge point to the i-th left-edge point with segments - i
        // spans, so each row has one vertex fewer than the last; with segments 2 the rows hold 3,
        // 2 and 1 vertices.
        for (var i = 1; i < rightEdge.Length; i++)
        {
            var r = rightEdge[i];
            var l = leftEdge[i];
            var lv = MathUtils.CalculateCatenaryPoints(r, l, 
                Vector3.Distance(r, l) * SideLengthScale, segments - i);
            
            _verts.AddRange(lv);
        }

        var triangles = new List<int>();
        var vertOffsetStart = 0;

        for (var i = 0; i < segments; i++)
        {
            // Skips past the previous row, which holds segments + 2 - i vertices.
            if (i > 0) vertOffsetStart += segments + 2 - i;

            for (var j = 0; j < segments - i; j++)
            {
                // Downward triangle from vertex j, the vertex j of the next row (segments + 1 - i
                // further on) and vertex j + 1; with segments 2, row 0 gives (0,3,1) and (1,4,2).
                triangles.Add(vertOffsetStart + j);
                triangles.Add(vertOffsetStart + j + (segments + 1 - i));
                triangles.Add(vertOffsetStart + j + 1);

                // The upward triangle needs vertex j + 1 of the next row, which exists only while
                // j < segments - i - 1; with segments 2 this adds only (1,3,4).
                if (j < segments - i - 1)
                {
                    triangles.Add(vertOffsetStart + j + 1);
                    triangles.Add(vertOffsetStart + j + (segments + 1 - i));
                    triangles.Add(vertOffsetStart + j + (segments + 1 - i) + 1);
                }
            }
        }

        _outlineStartIndex = _verts.Count;

        // The inner ring runs along the real corners from p2 to p1, then p3, then back toward p2.
        // The outline ring follows the same path on the inset corners, so matching positions line
        // up.
        var topEdgeOffset = MathUtils.CalculateCatenaryPoints(p2, p1, Vector3.Distance(p2, p1) * SideLengthScale, segments);
        var rightEdgeOffset = MathUtils.CalculateCatenaryPoints(p1, p3, Vector3.Distance(p1, p3) * SideLengthScale, segments);
        var leftEdgeOffset = MathUtils.CalculateCatenaryPoints(p3, p2, Vector3.Distance(p3, p2) * SideLengthScale, segments);
        
        var topEdgeOutline = MathUtils.CalculateCatenaryPoints(p2outline, p1outline, Vector3.Distance(p2outline, p1outline) * SideLengthScale, segments);
        var rightEdgeOutline = MathUtils.CalculateCatenaryPoints(p1outline, p3outline, Vector3.Distance(p1outline, p3outline) * SideLengthScale, segments);
        var leftEdgeOutline = MathUtils.CalculateCatenaryPoints(p3outline, p2outline, Vector3.Distance(p3outline, p2outline) * SideLengthScale, segments);
        
        _verts.AddRange(topEdgeOffset);
        // Dropping the first point of the second edge and both ends of the third avoids repeating
        // corners, which leaves 3 × segments vertices per ring.
        _verts.AddRange(rightEdgeOffset.SubArray(1, rightEdgeOffset.Length - 1));
        _verts.AddRange(leftEdgeOffset.SubArray(1, leftEdgeOffset.Length - 2));

        _verts.AddRange(topEdgeOutline);
        _verts.AddRange(rightEdgeOutline.SubArray(1, rightEdgeOutline.Length - 1));
        _verts.AddRange(leftEdgeOutline.SubArray(1, leftEdgeOutline.Length - 2));
        
        // This is 3 × segments + 1, one more than a ring's length, so i + edgeVertCount - 1 is the
        // outline vertex matching inner vertex i; with segments 2, rings have 6 vertices.
        var edgeVertCount = (segments + 1) * 3 - 2;

        for (var i = _outlineStartIndex; i < _outlineStartIndex + edgeVertCount - 1; i++)
        {
            // The last inner vertex closes the loop by joining back to the first vertex of each
            // ring.
            if (i == _outlineStartIndex + edgeVertCount - 2)
            {
                triangles.Add(i);
                triangles.Add(i + edgeVertCount - 1);
                triangles.Add(i + 1);

                triangles.Add(i - edgeVertCount + 2);
                triangles.Add(i);
                triangles.Add(i + 1);
            }
            else
            {
                triangles.Add(i);
                triangles.Add(i + edgeVertCount - 1);
                triangles.Add(i + 1);

                triangles.Add(i + 1);
                triangles.Add(i + edgeVertCount - 1);
                triangles.Add(i + edgeVertCount);
            }
        }

        var colors = new Color32[_verts.Count];



        // Centroid of the real corners, not the lowered center, used as the reference distance for
        // green.
        var center = (p1 + p2 + p3) / 3;

        var lp1 = Vector3.Distance(center, p1);
        var lp2 = Vector3.Distance(center, p2);
        var lp3 = Vector3.Distance(center, p3);

        var p = new Plane(p1, p2, p3);

        for (var i = 0; i < _verts.Count; i++)
        {
            var vert = _verts[i];

            var color = new Color32(0, 255, 0, 0);
            
            color.r = (byte) (i < _outlineStartIndex ? 0 : 255);

            var l1 = Vector3.Distance(vert, p1);
            var l2 = Vector3.Distance(vert, p2);
            var l3 = Vector3.Distance(vert, p3);

            // Green is the distance to the nearest corner divided by that corner's distance to the
            // centroid, clamped to 0..1. A vertex on a corner gets 0, and one at least that far
            // away gets 255. Ties go to the earlier branch.
            if (l1 <= l2 && l1 <= l3)
            {
                color.g = (byte)(Mathf.Clamp01(l1 / lp1) * 255);
            }

            else if (l2 <= l3 && l2 <= l1)
            {
                color.g = (byte) (Mathf.Clamp01(l2 / lp2) * 255);
            }

            else if (l3 <= l1 && l3 <= l2)
            {
                color.g = (byte)(Mathf.Clamp01(l3 / lp3) * 255);
            }

            // Blue is 255 times the y of the offset from the vertex to
            // MathUtils.ProjectPointOnPlane's result for the corner plane; a y of 0.5 gives 127.
            color.b = (byte)((MathUtils.ProjectPointOnPlane(p, vert) - vert).y * 255);

            colors[i] = color;
        }
        

        
        // Each call creates a new mesh that replaces the filter's mesh, and normals are computed
        // from the final triangles.
        var mesh = new Mesh();
        mesh.name = "ShadeClothMesh";
        mesh.vertices = _verts.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.colors32 = colors;
        mesh.RecalculateNormals();

        _meshFilter.mesh = mesh;
    }

    /// <summary>
    /// Same slack catenary as the mesh edges, for a single curve.
    /// </summary>
    public Vector3[] CalcCaternary(Vector3 start, Vector3 end, int segments)
    {
        return MathUtils.CalculateCatenaryPoints(start, end, Vector3.Distance(start, end) * SideLengthScale, segments);
    }
}
