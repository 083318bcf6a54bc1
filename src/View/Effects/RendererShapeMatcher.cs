/*
 * Chooses which of fifteen serialized shape renderers, and at what rotation, should draw a
 * highlighted tile, based on which of its eight neighbours are also highlighted. Awake first
 * registers hand-written 3x3 neighbour patterns, where 1 means highlighted, 0 not highlighted, 2
 * the tile itself and 4 either. It then expands each pattern's wildcards into every concrete
 * nine-character key and stores those keys in a string lookup. At query time the tile's neighbours
 * are encoded into the same key format and looked up directly, so matching is one dictionary
 * access rather than a scan over the patterns.
 */
using System.Collections.Generic;
using UnityEngine;
using View.Tiles;
using View.Tiles.Gameplay;

namespace View.Effects
{
    public class RendererShapeMatcher : MonoBehaviour
    {
        /// <summary>
        /// Each of these renderers is captured into a RendererWithRotation during Awake, so they
        /// must be assigned in the inspector before Awake runs; reassigning one afterwards does not
        /// update the lookup.
        /// </summary>
        [SerializeField] private Renderer fullCubeRenderer;
        [SerializeField] private Renderer allCornersRenderer;
        [SerializeField] private Renderer straightEdgeRenderer;
        [SerializeField] private Renderer lineRenderer;
        [SerializeField] private Renderer innerCornerRenderer;
        [SerializeField] private Renderer doubleInnerCornerRenderer;
        [SerializeField] private Renderer singleCornerRenderer;
        [SerializeField] private Renderer doubleCornerRenderer;
        [SerializeField] private Renderer outerCornerWithOppositeInnerCornerRenderer;
        [SerializeField] private Renderer edgeWithInnerCornerLeftRenderer;
        [SerializeField] private Renderer edgeWithInnerCornerRightRenderer;
        [SerializeField] private Renderer edgeWithInnerCornerBothRenderer;
        [SerializeField] private Renderer fourInnerCornersRenderer;
        [SerializeField] private Renderer threeInnerCornersRenderer;
        [SerializeField] private Renderer oppositeInnerCornersRenderer;

        /// <summary>
        /// Filled in Awake with every Renderer on this object and its active children; it is
        /// separate from the fifteen fields above, which are the ones TurnOffRenderers handles.
        /// </summary>
        public Renderer[] rendererChildren;

        // for each check which of the cube neighbours are also in neighbours In Range and create a state (1 if it is in range, 0 if not 2 if it's the centre tile in our case)
        // so we'll be able to pattern match 
        private Dictionary<int[,], RendererWithRotation> _patternMatching = new Dictionary<int[,], RendererWithRotation>();
        /// <summary>
        /// Maps a nine-character key (rows top to bottom, each left to right, centre always '2') to
        /// its renderer and rotation; built once from _patternMatching and the only structure read
        /// at query time.
        /// </summary>
        private Dictionary<string, RendererWithRotation> _patternLookup = new Dictionary<string, RendererWithRotation>();

        private void Awake()
        {
            // Order matters: CreatePatternLookup reads the patterns AddPatterns has just added, so
            // swapping these calls would leave the lookup empty and every query would throw.
            AddPatterns();
            CreatePatternLookup();
            rendererChildren = GetComponentsInChildren<Renderer>();
        }

        public RendererWithRotation GetCorrectRendererForHighlight(GameplayTile tile, HashSet<GameplayTile> highlightedTiles)
        {
            // The indexer throws KeyNotFoundException for an absent key, but every generated key
            // is present: it always has '2' at index 4 and 0 or 1 elsewhere, and the all-corners
            // pattern, a wildcard everywhere except the centre, expands to all 256 such keys.
            return _patternLookup[ConvertNeighboursToString(tile, highlightedTiles)];
        }


        /// <summary>
        /// Disables only the fifteen serialized shape renderers; other entries in rendererChildren
        /// keep their current state.
        /// </summary>
        public void TurnOffRenderers()
        {
            fullCubeRenderer.enabled = false;
            allCornersRenderer.enabled = false;
            straightEdgeRenderer.enabled = false;
            lineRenderer.enabled = false;
            innerCornerRenderer.enabled = false;
            doubleInnerCornerRenderer.enabled = false;
            singleCornerRenderer.enabled = false;
            doubleCornerRenderer.enabled = false;
            outerCornerWithOppositeInnerCornerRenderer.enabled = false;
            edgeWithInnerCornerLeftRenderer.enabled = false;
            edgeWithInnerCornerRightRenderer.enabled = false;
            edgeWithInnerCornerBothRenderer.enabled = false;
            fourInnerCornersRenderer.enabled = false;
            threeInnerCornersRenderer.enabled = false;
            oppositeInnerCornersRenderer.enabled = false;
        }


        /// <summary>
        /// Builds the same neighbour grid as ConvertNeighboursToString but as a 3x3 int array: row
        /// 0 holds neighbours at y offset +1, row 2 those at -1, and the column index runs from x
        /// offset -1 to +1.
        /// </summary>
        private int[,] ConvertNeighboursToPatten(GameplayTile tile, HashSet<GameplayTile> highlightedTiles)
        {
            var values = new int[3, 3];

            values[0, 0] = highlightedTiles.Contains(tile.GetNeighbourInDir(-1, 1)) ? 1 : 0;
            values[0, 1] = highlightedTiles.Contains(tile.GetNeighbourInDir(0, 1)) ? 1 : 0;
            values[0, 2] = highlightedTiles.Contains(tile.GetNeighbourInDir(1, 1)) ? 1 : 0;

            values[1, 0] = highlightedTiles.Contains(tile.GetNeighbourInDir(-1, 0)) ? 1 : 0;
            values[1, 1] = 2; // central tile
            values[1, 2] = highlightedTiles.Contains(tile.GetNeighbourInDir(1, 0)) ? 1 : 0;

            values[2, 0] = highlightedTiles.Contains(tile.GetNeighbourInDir(-1, -1)) ? 1 : 0;
            values[2, 1] = highlightedTiles.Contains(tile.GetNeighbourInDir(0, -1)) ? 1 : 0;
            values[2, 2] = highlightedTiles.Contains(tile.GetNeighbourInDir(1, -1)) ? 1 : 0;

            return values;
        }

        /// <summary>
        /// Writes the key in the same row-major order that To1DArray gives the patterns, so each
        /// character lines up with a pattern cell; the wildcard code 4 never appears in a key.
        /// Example: if only the right-hand neighbour (1,0) is highlighted the key is "000021000".
        /// </summary>
        private string ConvertNeighboursToString(GameplayTile tile, HashSet<GameplayTile> highlightedTiles)
        {
            string val = "";

            // 1 = active
            // 0 = inactive
            // 2 = centre
            // 4 = wildcard


            val += highlightedTiles.Contains(tile.GetNeighbourInDir(-1, 1)) ? "1" : "0";
            val += highlightedTiles.Contains(tile.GetNeighbourInDir(0, 1)) ? "1" : "0";
            val += highlightedTiles.Contains(tile.GetNeighbourInDir(1, 1)) ? "1" : "0";

            val += highlightedTiles.Contains(tile.GetNeighbourInDir(-1, 0)) ? "1" : "0";
            val += "2"; // central tile
            val += highlightedTiles.Contains(tile.GetNeighbourInDir(1, 0)) ? "1" : "0";

            val += highlightedTiles.Contains(tile.GetNeighbourInDir(-1, -1)) ? "1" : "0";
            val += highlightedTiles.Contains(tile.GetNeighbourInDir(0, -1)) ? "1" : "0";
            val += highlightedTiles.Contains(tile.GetNeighbourInDir(1, -1)) ? "1" : "0";

            return val;
        }

        /// <summary>
        /// Compares only the cells where toMatch holds 0 or 1, and each of those must equal state
        /// exactly; any other value in toMatch is skipped. Example: toMatch {4,1,4},{4,2,4},{4,1,4}
        /// accepts any state whose top-middle and bottom-middle cells are 1.
        /// </summary>
        private bool DoPatternsMatch(int[,] toMatch, int[,] state)
        {
            // 2 is the centre tile no need to compare it
            // 4 is wild card, the tile matches either way
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    if (toMatch[i, j] == 1 && state[i, j] != 1)
                        return false;

                    if (toMatch[i, j] == 0 && state[i, j] != 0)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each key is a fresh array, so this dictionary compares keys by reference and never
        /// rejects a pattern as a duplicate, even when two have the same contents. Patterns with
        /// fewer wildcards describe more specific shapes, and each renderer is stored with a
        /// rotation of 0, 90, 180 or 270.
        /// </summary>
        private void AddPatterns()
        {
            // No wildcards, so this expands to the single key "111121111": all eight neighbours
            // highlighted.
            _patternMatching.Add(new int[,]
            {
                {1,1,1},
                {1,2,1},
                {1,1,1},
            }, new RendererWithRotation(fullCubeRenderer, 0)); // full cube


            // inner corners
            _patternMatching.Add(new int[,]
            {
                {0,1,0},
                {1,2,1},
                {0,1,0}}, new RendererWithRotation(fourInnerCornersRenderer, 0)); // 4 direction

            // Each three-inner-corner entry is the four-direction grid with one corner set to 1,
            // and the rotation steps by 90 as that corner moves clockwise: top-right 0,
            // bottom-right 90, bottom-left 180, top-left 270.
            _patternMatching.Add(new int[,]
            {
                {0,1,1},
                {1,2,1},
                {0,1,0},
            }, new RendererWithRotation(threeInnerCornersRenderer, 0)); // upwards 3 direction
            _patternMatching.Add(new int[,]
            {
                {0,1,0},
                {1,2,1},
                {0,1,1},
            }, new RendererWithRotation(threeInnerCornersRenderer, 90)); //right 3 direction
            _patternMatching.Add(new int[,]
            {
                {0,1,0},
                {1,2,1},
                {1,1,0},
            }, new RendererWithRotation(threeInnerCornersRenderer, 180)); //downwards 3 direction
            _patternMatching.Add(new int[,]
            {
                {1,1,0},
                {1,2,1},
                {0,1,0},
            }, new RendererWithRotation(threeInnerCornersRenderer, 270)); //left 3 direction

            _patternMatching.Add(new int[,]
            {
                {0,1,0},
                {1,2,1},
                {4,0,4},
            }, new RendererWithRotation(edgeWithInnerCornerBothRenderer, 180)); // left and right 2 direction
            _patternMatching.Add(new int[,]
            {
                {4,1,0},
                {0,2,1},
                {4,1,0},
            }, new RendererWithRotation(edgeWithInnerCornerBothRenderer, 270)); // up and down 2 direction
            _patternMatching.Add(new int[,]
            {
                {4,0,4},
                {1,2,1},
                {0,1,0},
            }, new RendererWithRotation(edgeWithInnerCornerBothRenderer, 0)); // up and down 2 direction opposite
            _patternMatching.Add(new int[,]
            {
                {0,1,4},
                {1,2,0},
                {0,1,4},
            }, new RendererWithRotation(edgeWithInnerCornerBothRenderer, 90)); // left and right 2 direction opposite

            _patternMatching.Add(new int[,]
            {
                {4,1,0},
                {1,2,1},
                {0,1,4},
            }, new RendererWithRotation(oppositeInnerCornersRenderer, 0)); // left and right 2 direction
            _patternMatching.Add(new int[,]
            {
                {0,1,4},
                {1,2,1},
                {4,1,0},
            }, new RendererWithRotation(oppositeInnerCornersRenderer, 90)); // left and right 2 direction
            _patternMatching.Add(new int[,]
            {
                {4,1,0},
                {1,2,1},
                {4,0,4},
            }, new RendererWithRotation(edgeWithInnerCornerRightRenderer, 180)); // main left corner left and right
            _patternMatching.Add(new int[,]
            {
                {4,1,4},
                {0,2,1},
                {4,1,0},
            }, new RendererWithRotation(edgeWithInnerCornerRightRenderer, 270)); // main left corner up and down
            _patternMatching.Add(new int[,]
            {
                {4,0,4},
                {1,2,1},
                {0,1,4},
            }, new RendererWithRotation(edgeWithInnerCornerRightRenderer, 0)); // main left corner left and right opposite
            _patternMatching.Add(new int[,]
            {
                {0,1,4},
                {1,2,0},
                {4,1,4},
            }, new RendererWithRotation(edgeWithInnerCornerRightRenderer, 90)); // main left corner up and down opposite


            _patternMatching.Add(new int[,]
            {
                {0,1,4},
                {1,2,1},
                {4,0,4},
            }, new RendererWithRotation(edgeWithInnerCornerLeftRenderer, 180)); // main right corner left and right
            _patternMatching.Add(new int[,]
            {
                {4,1,0},
                {0,2,1},
                {4,1,4},
            }, new RendererWithRotation(edgeWithInnerCornerLeftRenderer, 270)); // main right corner up and down
            _patternMatching.Add(new int[,]
            {
                {4,0,4},
                {1,2,1},
                {4,1,0},
            }, new RendererWithRotation(edgeWithInnerCornerLeftRenderer, 0)); // main right corner left and right opposite
            _patternMatching.Add(new int[,]
            {
                {4,1,4},
                {1,2,0},
                {0,1,4},
            }, new RendererWithRotation(edgeWithInnerCornerLeftRenderer, 90)); // main right corner up and down opposite

            // Its wildcard bottom row also expands to "010121010" and "010121011", keys the four-
            // and three-inner-corner patterns above already produce; AddPatternString keeps
            // whichever entry the lookup build reaches first.
            _patternMatching.Add(new int[,]
            {
                {0,1,0},
                {1,2,1},
                {4,4,4},
            }, new RendererWithRotation(doubleInnerCornerRenderer, 180)); // left and right 1 direction left corner
            _patternMatching.Add(new int[,]
            {
                {4,1,0},
                {4,2,1},
                {4,1,0},
            }, new RendererWithRotation(doubleInnerCornerRenderer, 270)); // up and down 1 direction
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {1,2,1},
                {0,1,0},
            }, new RendererWithRotation(doubleInnerCornerRenderer, 0)); // left and right 1 direction right corner
            _patternMatching.Add(new int[,]
            {
                {0,1,4},
                {1,2,4},
                {0,1,4},
            }, new RendererWithRotation(doubleInnerCornerRenderer, 90)); // up and down 1 direction

            // straight edges
            _patternMatching.Add(new int[,]
            {
                {4,0,4},
                {1,2,1},
                {1,1,1},
            }, new RendererWithRotation(straightEdgeRenderer, 180)); // left
            _patternMatching.Add(new int[,]
            {
                {1,1,4},
                {1,2,0},
                {1,1,4},
            }, new RendererWithRotation(straightEdgeRenderer, 270)); // up
            // The open side is a row or column of 0 with wildcard corners, and the other six
            // neighbours must be 1; here the bottom row is the open side at rotation 0.
            _patternMatching.Add(new int[,]
            {
                {1,1,1},
                {1,2,1},
                {4,0,4},
            }, new RendererWithRotation(straightEdgeRenderer, 0)); // right
            _patternMatching.Add(new int[,]
            {
                {4,1,1},
                {0,2,1},
                {4,1,1},
            }, new RendererWithRotation(straightEdgeRenderer, 90)); // down

            _patternMatching.Add(new int[,]
            {
                {0,1,4},
                {1,2,4},
                {4,4,0},
            }, new RendererWithRotation(outerCornerWithOppositeInnerCornerRenderer, 0)); //bottom left, left with opposite line
            _patternMatching.Add(new int[,]
            {
                {4,1,0},
                {4,2,1},
                {0,4,4},
            }, new RendererWithRotation(outerCornerWithOppositeInnerCornerRenderer, 90)); // top left, up with opposite line
            _patternMatching.Add(new int[,]
            {
                {0,4,4},
                {4,2,1},
                {4,1,0},
            }, new RendererWithRotation(outerCornerWithOppositeInnerCornerRenderer, 180)); // top right, up with opposite line
            _patternMatching.Add(new int[,]
            {
                {4,4,0},
                {1,2,4},
                {0,1,4},
            }, new RendererWithRotation(outerCornerWithOppositeInnerCornerRenderer, 270)); // bottom right, right with opposite line

            // cubie inner corners
            _patternMatching.Add(new int[,]
            {
                {0,1,4},
                {1,2,4},
                {4,4,4},
            }, new RendererWithRotation(innerCornerRenderer, 180)); // bottom left, only on left
            _patternMatching.Add(new int[,]
            {
                {4,1,0},
                {4,2,1},
                {4,4,4},
            }, new RendererWithRotation(innerCornerRenderer, 270)); // top left, only on left
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {4,2,1},
                {4,1,0},
            }, new RendererWithRotation(innerCornerRenderer, 0)); // top right, only on left
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {1,2,4},
                {0,1,4},
            }, new RendererWithRotation(innerCornerRenderer, 90)); // bottom right, only on right

            // cubie single corners
            _patternMatching.Add(new int[,]
            {
                {4,1,4},
                {1,2,4},
                {4,4,4},
            }, new RendererWithRotation(singleCornerRenderer, 0)); // bottom left, only on left
            _patternMatching.Add(new int[,]
            {
                {4,1,4},
                {4,2,1},
                {4,4,4},
            }, new RendererWithRotation(singleCornerRenderer, 90)); // top left, only on left
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {4,2,1},
                {4,1,4},
            }, new RendererWithRotation(singleCornerRenderer, 180)); // top right, only on left
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {1,2,4},
                {4,1,4},
            }, new RendererWithRotation(singleCornerRenderer, 270)); // bottom right, only on right


            // cubie lines
            _patternMatching.Add(new int[,]
            {
                {4,1,4},
                {4,2,4},
                {4,1,4},
            }, new RendererWithRotation(lineRenderer, 0)); // left and right pole
            // Matches any key whose left and right neighbours are highlighted, regardless of the
            // other six; "000121000" is also produced by the doubleCorner patterns at 90 and 270
            // and by allCorners, so the entry that wins again depends on enumeration order.
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {1,2,1},
                {4,4,4},
            }, new RendererWithRotation(lineRenderer, 90)); // up and down pole

            // cubie double corners
            _patternMatching.Add(new int[,]
            {
                {4,1,4},
                {4,2,4},
                {4,4,4},
            }, new RendererWithRotation(doubleCornerRenderer, 0)); // left bottom and top
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {4,2,4},
                {4,1,4},
            }, new RendererWithRotation(doubleCornerRenderer, 180)); // right top and bottom
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {4,2,1},
                {4,4,4},
            }, new RendererWithRotation(doubleCornerRenderer, 90)); // up left and right
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {1,2,4},
                {4,4,4},
            }, new RendererWithRotation(doubleCornerRenderer, 270)); // down left and right

            // Wildcards in all eight neighbour cells, so it expands to all 256 possible keys and
            // supplies a result for any combination no earlier-enumerated pattern claimed; it is
            // the only pattern that matches a tile with no highlighted neighbours, "000020000".
            _patternMatching.Add(new int[,]
            {
                {4,4,4},
                {4,2,4},
                {4,4,4},
            }, new RendererWithRotation(allCornersRenderer, 0)); // all corners
        }

        /// <summary>
        /// The order in which the dictionary enumerates its entries decides which pattern keeps a
        /// key that several patterns expand to, because AddPatternString ignores keys that are
        /// already present.
        /// </summary>
        private void CreatePatternLookup()
        {
            foreach (var pattern in _patternMatching)
            {
                // Starts the recursion with an empty prefix; each wildcard doubles the output, so
                // a pattern with n wildcards adds up to 2^n keys, for example 6 wildcards give 64.
                AddPatternString("", To1DArray(pattern.Key), pattern.Value);
            }
        }

        /// <summary>
        /// Recursively builds keys one character at a time; s is the prefix so far, and its length
        /// is the index of the next cell to read in vals.
        /// </summary>
        private void AddPatternString(string s, int[] vals, RendererWithRotation r)
        {
            int size = s.Length;

            // A complete key: the first pattern to reach it keeps it, so later overlapping
            // patterns are dropped silently instead of throwing on a duplicate Add.
            if (size == 9)
            {
                if (!_patternLookup.ContainsKey(s))
                    _patternLookup.Add(s, r);

                return;
            }

            if (s.Length > 9)
            {
                Debug.LogError("String creation error");
                return;
            }

            // A wildcard branches into both a '0' and a '1' continuation; any other value,
            // including the centre 2, is appended as its digit.
            if (vals[size] == 4)
            {
                AddPatternString(s + "0", vals, r);
                AddPatternString(s + "1", vals, r);
            }
            else
                AddPatternString(s + vals[size], vals, r);
        }


        /// <summary>
        /// Flattens row by row, starting with row 0, which matches the character order
        /// ConvertNeighboursToString writes; a 3x3 input yields 9 values.
        /// </summary>
        private static int[] To1DArray(int[,] input)
        {
            int[] output = new int[input.Length];

            var index = 0;
            for (var i = 0; i <= input.GetUpperBound(0); i++)
                for (var j = 0; j <= input.GetUpperBound(1); j++)
                    output[index++] = input[i, j];

            return output;
        }
    }

    /// <summary>
    /// Pairs a shape renderer with the angle chosen for it; the patterns here use 0, 90, 180 or
    /// 270, and every key expanded from one pattern shares the same instance.
    /// </summary>
    public class RendererWithRotation
    {
        public Renderer renderer;
        public float rotation;

        public RendererWithRotation(Renderer renderer, float rotation)
        {
            this.renderer = renderer;
            this.rotation = rotation;
        }
    }
}
