/*
 * Keeps a lattice of shared grid points, one more than the map size on each axis, so every map
 * quad has four corner points, and reshapes that lattice in place. DistortQuads nudges one random
 * movable corner of each quad toward or away from the quad's centre according to its area, and
 * RelaxQuads pulls corners toward the square their quad would form around its centre.
 * UpdateQuadsAfterChange flags and offsets points where one tile type meets three tiles of
 * another. The two shaping passes collect per-point vectors in a dictionary and apply them only
 * after every quad is visited, so a point shared by several quads moves once by the combined
 * amount, and points on the outer rows and columns never move. Gizmos draw the lattice while it is
 * selected in play mode.
 */
using Controller.Map;
using Model;
using Model.State;
using Utils;
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace Controller
{
    public class IrregularGridController : MonoSingleton<IrregularGridController>, MonoBehaviourMethodExtensions.ILateStart
    {
        /// <summary>
        /// These count grid points, not quads: a MapSize of 10 gives 11 points per axis, and the
        /// loops that run while x &lt; W - 1 visit 10 quads.
        /// </summary>
        public static int W = Config.GameConstants.MapSize + 1;
        public static int H = Config.GameConstants.MapSize + 1;

        /// <summary>
        /// This is the length of each distort step; the summed direction is normalized first, so a
        /// chosen point moves exactly this far per call.
        /// </summary>
        private const float DistortForce = 0.02f;
        /// <summary>
        /// This scales the raw, unnormalized sum of relax vectors, so a larger shape error gives a
        /// larger move.
        /// </summary>
        private const float RelaxForce = 0.001f;

        public const float CornerDelta = 0.25f;
        public const float QuadOffsetX = -0.5f;
        public const float QuadOffsetY = -0.5f;

        public Point[,] Grid => null;

        public override void Awake()
        {
            base.Awake();
        }

        public override void LateStart()
        {
            base.LateStart();

            UpdateViewTileMeshes();
        }

        public void UpdateViewTileMeshes()
        {
        }

        public void DistortQuads()
        {
            // Holds one direction per chosen point; a point picked by several quads sums their
            // unit vectors before the final normalization.
            Dictionary<Point, Vector2> pointToRandomVector = new Dictionary<Point, Vector2>();

            //Handle normal internal quads
            for (int x = 0; x < W - 1; x++)
            {
                for (int y = 0; y < H - 1; y++)
                {
                    //Gather first 
                    Point tl = Grid[x, y];
                    Point tr = Grid[x + 1, y];
                    Point bl = Grid[x, y + 1];
                    Point br = Grid[x + 1, y + 1];

                    //So that we can loop through and make sure the `found` ones are limited to the 4 around `x,z`, not just anywhere in the grid
                    List<Point> quadPoints = new List<Point>
                    {
                        tl,
                        tr,
                        bl,
                        br
                    };

                    //We need to remove 
                    if(x == 0 || y == 0) quadPoints.Remove(tl);
                    // A corner is dropped when it lies on the lattice border; tr sits at column x
                    // + 1, so it is on the edge when x + 1 == W - 1 or y == 0. With W = H = 11,
                    // the quad at x = 9, y = 0 keeps only bl.
                    if(x + 1 == W - 1 || y == 0) quadPoints.Remove(tr);
                    if(x == 0 || y + 1 == H - 1) quadPoints.Remove(bl);
                    if(x + 1 == W - 1 || y + 1 == H - 1) quadPoints.Remove(br);

                    Vector2 quadCenter = (tl.V + tr.V + bl.V + br.V) / 4f;
                    // Picks one movable corner uniformly; the int overload of Random.Range
                    // excludes its upper bound, so the index stays inside the list.
                    Point found = quadPoints[Random.Range(0, quadPoints.Count)];

                    // The arguments are passed as bl, br, tl, tr, so CalcAreaOfQuad splits the
                    // quad along its tl-br diagonal. A quad whose area is above 1, such as a 1.1
                    // by 1.1 square (1.21), has its chosen corner pulled toward the centre to
                    // shrink it; an area of 1 or less pushes the corner outward.
                    if (CalcAreaOfQuad(bl.V, br.V, tl.V, tr.V) > 1)
                    {
                        if (!pointToRandomVector.ContainsKey(found))
                            pointToRandomVector.Add(found, (quadCenter - found.V).normalized);
                        else
                            pointToRandomVector[found] += (quadCenter - found.V).normalized;
                    }
                    else
                    {
                        if (!pointToRandomVector.ContainsKey(found))
                            pointToRandomVector.Add(found, (found.V - quadCenter).normalized);
                        else
                            pointToRandomVector[found] += (found.V - quadCenter).normalized;
                    }
                }
            }

            foreach (KeyValuePair<Point, Vector2> kvp in pointToRandomVector)
            {
                // Normalizing again makes the step length independent of how many quads chose the
                // point; a sum that cancels to nearly zero normalizes to zero in Unity and leaves
                // the point where it is.
                kvp.Key.AddToVector(kvp.Value.normalized * DistortForce);
            }
        }


        public void RelaxQuads()
        {
            Dictionary<Point, Vector2> relaxForceVectors = new Dictionary<Point, Vector2>();

            //Handle normal internal quads
            for (int x = 0; x < W - 1; x++)
            {
                for (int y = 0; y < H - 1; y++)
                {
                    //Gather quad children 

                    Point tl, tr, bl, br;
                   tl = Grid[x, y];
                   tr = Grid[x + 1, y];
                   bl = Grid[x, y + 1];
                   br = Grid[x + 1, y + 1];

                    List<Point> quadPoints = new List<Point>
                    {
                        tl, tr, bl,br
                    };

                    // Same border rule as in DistortQuads; here the list only decides which
                    // corners receive a force, while all four corners still shape the target
                    // square.
                    if(x == 0 || y == 0) quadPoints.Remove(tl);
                    if(x + 1 == W - 1 || y == 0) quadPoints.Remove(tr);
                    if(x == 0 || y + 1 == H - 1) quadPoints.Remove(bl);
                    if(x + 1 == W - 1 || y + 1 == H - 1) quadPoints.Remove(br);


                    //Calculate their relax force vectors
                    Vector2 quadCenter = (tl.V + tr.V + bl.V + br.V) / 4f;
                    // Each corner offset is rotated into tl's frame so the four can be averaged.
                    // For a unit square with tl (0,0), tr (1,0), bl (0,1) and br (1,1), every
                    // offset rotates to (-0.5,-0.5), so the average equals A and no force results.
                    Vector2 A = tl.V - quadCenter;
                    Vector2 B = tr.V - quadCenter;
                    Vector2 rotatedB = RotateVector(270, B);
                    Vector2 D = br.V - quadCenter;
                    Vector2 rotatedD = RotateVector(180, D);
                    Vector2 C = bl.V - quadCenter;
                    Vector2 rotatedC = RotateVector(90, C);

                    // A + rotate270(B) + rotate90(C) + rotate180(D)
                    Vector2 cptl = (A + rotatedB + rotatedC + rotatedD) / 4;
                    Vector2 cptr = cptl;
                    Vector2 cpbl = cptl;
                    Vector2 cpbr = cptl;

                    // Rotating the averaged offset back gives an ideal square around the centre;
                    // in the unit square example, rotating (-0.5,-0.5) by -270 gives (0.5,-0.5),
                    // which is exactly tr's current offset.
                    cptr = RotateVector(-270, cptr);
                    cpbr = RotateVector(-180, cpbr);
                    cpbl = RotateVector(-90, cpbl);
                    cptl = quadCenter + cptl;
                    cptr = quadCenter + cptr;
                    cpbr = quadCenter + cpbr;
                    cpbl = quadCenter + cpbl;

                    // Each relax vector is the gap between a corner and its ideal position, and it
                    // is summed across every quad that shares the point.
                    Vector2 tlRelax = cptl - tl.V;
                    Vector2 trRelax = cptr - tr.V;
                    Vector2 blRelax = cpbl - bl.V;
                    Vector2 brRelax = cpbr - br.V;

                    if (quadPoints.Contains(tl))
                    {
                        // Seeds a zero entry so the += below has a key to read.
                        if (!relaxForceVectors.ContainsKey(tl))
                            relaxForceVectors[tl] = Vector2.zero;

                        relaxForceVectors[tl] += tlRelax;
                    }
                    if (quadPoints.Contains(tr))
                    {
                        if (!relaxForceVectors.ContainsKey(tr))
                            relaxForceVectors[tr] = Vector2.zero;

                        relaxForceVectors[tr] += trRelax;
                    }
                    if (quadPoints.Contains(bl))
                    {
                        if (!relaxForceVectors.ContainsKey(bl))
                            relaxForceVectors[bl] = Vector2.zero;

                        relaxForceVectors[bl] += blRelax;
                    }
                    if (quadPoints.Contains(br))
                    {
                        if (!relaxForceVectors.ContainsKey(br))
                            relaxForceVectors[br] = Vector2.zero;

                        relaxForceVectors[br] += brRelax;
                    }
                }
            }

            foreach (KeyValuePair<Point, Vector2> kvp in relaxForceVectors)
            {
                // Unlike distortion, the summed vector is applied without normalizing, scaled by
                // RelaxForce.
                kvp.Key.AddToVector(kvp.Value * RelaxForce);
            }
        }

        public void UpdateQuadsAfterChange()
        {
            // Only interior points are visited because each needs four surrounding tiles; point
            // (x, z) is the shared corner of the tiles at columns x - 1 to x and rows z - 1 to z.
            for (int x = 1; x < W - 1; x++)
            {
                for (int z = 1; z < H - 1; z++)
                {
                    Point grid = Grid[x, z];

                    MapState mapState = MapController.Instance.MapState;
                    Tile a = mapState.GetTile(x, z);
                    Tile b = mapState.GetTile(x - 1, z);
                    Tile c = mapState.GetTile(x, z - 1);
                    Tile d = mapState.GetTile(x - 1, z - 1);

                    List<TypeCount> uniqueTileTypeCount = new List<TypeCount>();

                    Tile[] arr = new Tile[]
                    {
                        a, b, c, d
                    };

                    // Groups the four tiles by type; matching ignores height, and the height
                    // stored is that of the first tile of each type.
                    foreach (Tile tile in arr)
                    {
                        TypeCount existingTypeCount = null;
                        foreach (TypeCount tc in uniqueTileTypeCount)
                        {
                            if (tile.type == tc.typeHeight.type)
                            {
                                existingTypeCount = tc;
                                break;
                            }
                        }

                        if (existingTypeCount == null)
                        {
                            existingTypeCount = new TypeCount();
                            existingTypeCount.typeHeight.type = tile.type;
                            existingTypeCount.typeHeight.height = tile.height;
                            uniqueTileTypeCount.Add(existingTypeCount);
                        }

                        existingTypeCount.count += 1;
                    }

                    // A corner needs exactly two types split one and three, such as three tiles of
                    // one type and a single tile of another; a two-two split, or three or more
                    // types, clears the flag.
                    if (uniqueTileTypeCount.Count == 2)
                    {
                        //CONSIDERED A FULL CORNER COVER IF 1/4 OF THE QUAD IS ONE TYPE
                        if ((uniqueTileTypeCount[0].count == 1 && uniqueTileTypeCount[1].count == 3) ||
                            (uniqueTileTypeCount[0].count == 3 && uniqueTileTypeCount[1].count == 1))
                            grid.isCorner = true;
                        else
                            grid.isCorner = false;
                    }
                    else
                    {
                        grid.isCorner = false;
                    }

                    if (grid.isCorner)
                    {
                        Tile t = null;
                        // The lone tile's type is the one with count 1; only one tile has that
                        // type, so the loop below finds it and t is set.
                        TypeHeight th = uniqueTileTypeCount[0].count == 1 ? uniqueTileTypeCount[0].typeHeight : uniqueTileTypeCount[1].typeHeight;
                        foreach (Tile tile in arr)
                        {
                            if (tile.type == th.type && tile.height == th.height)
                            {
                                t = tile;
                                break;
                            }
                        }

                        // Adds a unit vector pointing from the grid point toward the lone tile's x
                        // and z coordinates; repeated calls keep adding to vectorOffset.
                        Vector2 dir = (new Vector2(t.x, t.z) - grid.V).normalized;
                        grid.vectorOffset += dir;
                        // Draws a magenta line to that tile in the Scene view, lasting 100
                        // seconds.
                        Debug.DrawLine(new Vector3(grid.V.x, 0, grid.V.y), new Vector3(t.x, 0, t.z), Color.magenta, 100);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a type and height with the number of the four tiles around a point that have that
        /// type.
        /// </summary>
        private class TypeCount
        {
            public TypeHeight typeHeight;
            public int count;
        }

        /// <summary>
        /// This is held as a field of the TypeCount class, so its members can be assigned in place
        /// through existingTypeCount.typeHeight.
        /// </summary>
        private struct TypeHeight
        {
            public Type type;
            public int height;
        }

        /// <summary>
        /// Rotates counterclockwise by theta degrees using the standard 2D rotation matrix; a theta
        /// of 90 turns (1,0) into (0,1), up to float rounding.
        /// </summary>
        private Vector2 RotateVector(float theta, Vector2 v)
        {
            theta *= Mathf.Deg2Rad;
            float x = v.x * Mathf.Cos(theta) - v.y * Mathf.Sin(theta);
            float y = v.x * Mathf.Sin(theta) + v.y * Mathf.Cos(theta);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Adds two triangle areas found with Heron's formula, where s is half the perimeter; both
        /// triangles share side c, the diagonal from bl to tr. A unit square gives 0.5 + 0.5 = 1.
        /// </summary>
        private float CalcAreaOfQuad(Vector2 tl, Vector2 tr, Vector2 bl, Vector2 br)
        {
            float a = Vector2.Distance(bl, tl);
            float b = Vector2.Distance(tl, tr);
            float c = Vector2.Distance(bl, tr);
            float s = (a + b + c) / 2f;
            float x = Mathf.Sqrt(s * (s - a) * (s - b) * (s - c));

            a = Vector2.Distance(bl, br);
            b = Vector2.Distance(br, tr);
            s = (a + b + c) / 2f;
            float y = Mathf.Sqrt(s * (s - a) * (s - b) * (s - c));

            return x + y;
        }
        
        private void OnDrawGizmosSelected()
        {
            // Skips drawing outside play mode.
            if (!Application.isPlaying) return;

            Gizmos.color = Color.white;
            // Points are drawn on the XZ plane, with V.y used as z; every shared edge is drawn
            // twice, once from each end.
            for (int x = 0; x < W; x++)
            {
                for (int y = 0; y < H; y++)
                {
                    Point p = Grid[x, y];
                    Point up = null, down = null, left = null, right = null;

                    if(y + 1 < H) up = Grid[x, y + 1];
                    if(y - 1 >= 0) down = Grid[x, y - 1];
                    if(x - 1 >= 0) left = Grid[x - 1, y];
                    if(x + 1 < W) right = Grid[x + 1, y];

                    Vector3 vP = new Vector3(p.V.x, 0, p.V.y);
                    // Points flagged as corners by UpdateQuadsAfterChange are drawn in magenta.
                    Gizmos.color = p.isCorner ? Color.magenta : Color.white;
                    Gizmos.DrawWireSphere(vP, 0.1f);
                    Gizmos.color = Color.white;

                    if (up != null)
                    {
                        Vector3 vUp = new Vector3(up.V.x, 0, up.V.y);
                        Gizmos.DrawLine(vP, vUp);
                    }
                    if (down != null)
                    {
                        Vector3 vDown = new Vector3(down.V.x, 0, down.V.y);
                        Gizmos.DrawLine(vP, vDown);
                    }
                    if (left != null)
                    {
                        Vector3 vLeft = new Vector3(left.V.x, 0, left.V.y);
                        Gizmos.DrawLine(vP, vLeft);
                    }
                    if (right != null)
                    {
                        Vector3 vRight = new Vector3(right.V.x, 0, right.V.y);
                        Gizmos.DrawLine(vP, vRight);
                    }
                }
            }
        }
    }
}
