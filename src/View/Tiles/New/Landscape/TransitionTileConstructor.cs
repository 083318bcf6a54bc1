/*
 * Builds meshes for a vertex whose surrounding cells differ. Both construction methods read the
 * vertex's cells by corner index 0 to 3 and group corners sharing landscape type and height into
 * PieceKeys. For each group they look up a prefab matching its four-corner pattern in
 * TransitionTileHolder. ConstructMesh creates a new parent with one piece per non-concrete group
 * and returns it. LandscapeTile then passes that parent's transform to ConstructConcreteMesh,
 * which adds concrete pieces under it.
 */
using System.Collections.Generic;
using Framework;
using Model;
using Sirenix.Serialization;
using UnityEngine;
using View.Tiles.Gameplay;
using View.Tiles.Landscape;

namespace View.Tiles.New.Landscape
{
    public class TransitionTileConstructor : MonoBehaviour
    {
        LandscapeTile _landscapeTile;

        void Awake()
        {
            _landscapeTile = GetComponent<LandscapeTile>();
        }

        /// <summary>
        /// Corners missing from the vertex keep the default type, zero height and a null cell, and
        /// they still take part in grouping and in the minimum height.
        /// </summary>
        public GameObject ConstructMesh(bool useGameplayTiles, Model.Region region)
        {
            LandscapeType[] vert1D = new LandscapeType[4];
            Model.Type[] type1D = new Model.Type[4];
            int[] height1D = new int[4];
            float[] height1DValues = new float[4];
            Cell[] cell1D = new Cell[4];

            Dictionary<int, Cell> dict = _landscapeTile.Vert.SurroundingCellsWith1DIndex();
            for (int i = 0; i < 4; i++)
            {
                if (dict.ContainsKey(i))
                {
                    if (useGameplayTiles)
                    {
                        vert1D[i] = dict[i].GameplayTile.Convert();
                        type1D[i] = dict[i].GameplayTile.type;
                        height1D[i] = dict[i].GameplayTile.height;
                        // height1DValues holds the offset ground height used for the minimum,
                        // while integer height1D drives grouping.
                        height1DValues[i] = dict[i].GameplayTile.height +
                                            TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(
                                                dict[i].GameplayTile.type, dict[i].Tile.oldType);
                        cell1D[i] = dict[i];
                    }
                    else
                    {
                        vert1D[i] = dict[i].Tile.Convert();
                        type1D[i] = dict[i].Tile.type;
                        height1D[i] = dict[i].Tile.height;
                        height1DValues[i] = dict[i].Tile.height +
                                            TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(
                                                dict[i].Tile.type, dict[i].Tile.oldType);
                        cell1D[i] = dict[i];
                    }
                }
            }

            // spawn keys for DRY PIECES
            List<PieceKey> separatedKeys = new List<PieceKey>();

            // Linear search over the few groups for a matching type and height; returns null when
            // none matches.
            PieceKey GetKey(LandscapeType lT, int ar)
            {
                foreach (PieceKey pk in separatedKeys)
                {
                    if (lT == pk.primaryType && ar == pk.primaryHeight)
                    {
                        return pk;
                    }
                }

                return null;
            }

            // Each corner joins the group for its type and height, and that group's key gets the
            // type at that corner while its other corners stay default. Example: corners Beach@1,
            // Beach@1, Ocean@0, Beach@1 give Beach@1 with key [Beach,Beach,default,Beach] from
            // index 0, and Ocean@0 with key [default,default,Ocean,default] from index 2.
            for (int i = 0; i < 4; i++)
            {
                PieceKey key = GetKey(vert1D[i], height1D[i]);
                if (key == null)
                {
                    key = new PieceKey(vert1D[i], height1D[i], i);
                    separatedKeys.Add(key);
                }

                key.key[i] = vert1D[i];
            }

            foreach (PieceKey pk in separatedKeys)
            {
                // make special case for rivers
                if (pk.primaryType == LandscapeType.River)
                {
                    // For a river group, each corner still at default is marked WaterBelow when a
                    // river one height lower, or ocean at the same or one lower height, occupies
                    // that corner.
                    PieceKey rH2 = GetKey(LandscapeType.River, pk.primaryHeight - 1);
                    PieceKey ocH1 = GetKey(LandscapeType.Ocean, pk.primaryHeight);
                    PieceKey ocH2 = GetKey(LandscapeType.Ocean, pk.primaryHeight - 1);
                    for (int i = 0; i < 4; i++)
                    {
                        if (pk.key[i] != default(LandscapeType)) continue;

                        if (rH2 != null && rH2.key[i] == LandscapeType.River)
                        {
                            pk.key[i] = LandscapeType.WaterBelow;
                        }

                        if (ocH1 != null && ocH1.key[i] == LandscapeType.Ocean)
                        {
                            pk.key[i] = LandscapeType.WaterBelow;
                        }

                        if (ocH2 != null && ocH2.key[i] == LandscapeType.Ocean)
                        {
                            pk.key[i] = LandscapeType.WaterBelow;
                        }
                    }
                }
            }

            // go through the keyPieces and construct the parts
            // parent for tile
            GameObject parent = new GameObject("Transition Tile");
            parent.transform.parent = transform;
            parent.transform.localPosition = Vector3.zero;

            // Every piece receives this shared component, which lets only the first ocean piece
            // keep a water surface and which LandscapeTile later collapses.
            parent.AddComponent<LandscapeTileSharedVisuals>();

            // Lowest offset ground height across all four corners, counting zero for missing
            // corners.
            float minHeight = float.MaxValue;
            foreach (float f in height1DValues)
            {
                if (f < minHeight) minHeight = f;
            }

            foreach (PieceKey pk in separatedKeys)
            {
                // Concrete groups are skipped here because ConstructConcreteMesh builds them.
                if (pk.primaryType == LandscapeType.Concrete)
                {
                    continue;
                }

                // A pattern with no stored variant produces no piece.
                TransitionTileVariant tpp = TransitionTileHolder.Instance.GetVariantFor(pk.key);
                if (tpp == null)
                {
                    continue;
                }

                TileMeshes go = Instantiate(tpp.result,
                    parent.transform.position.WithY(pk.primaryHeight),
                    Quaternion.Euler(0, tpp.rotation, 0),
                    parent.transform);
                // The position given to Instantiate is overwritten; the piece's heights come from
                // Init instead.
                go.transform.localPosition = Vector3.zero;
                // Type, height and cell come from the group's first corner. The group count and
                // vertex coordinates let Init drop cliffs on the lowest piece.
                go.Init(type1D[pk.indexInComposite],
                    height1D[pk.indexInComposite], cell1D[pk.indexInComposite], minHeight,
                    separatedKeys.Count, _landscapeTile.Vert.GetIntCoords(), vert1D,
                    parent.GetComponent<LandscapeTileSharedVisuals>());
            }

            return parent;
        }

        /// <summary>
        /// Only corners whose tile has a concrete height become Concrete at that concrete height;
        /// the others stay default at zero.
        /// </summary>
        public void ConstructConcreteMesh(Transform parent)
        {
            LandscapeType[] vert1D = new LandscapeType[4];
            int[] height1D = new int[4];
            Cell[] cell1D = new Cell[4];

            Dictionary<int, Cell> dict = _landscapeTile.Vert.SurroundingCellsWith1DIndex();
            for (int i = 0; i < 4; i++)
            {
                if (!dict.ContainsKey(i))
                    continue;

                if (dict[i].Tile.HasConcreteHeight())
                {
                    vert1D[i] = LandscapeType.Concrete;
                    height1D[i] = dict[i].Tile.concreteHeight;
                    cell1D[i] = dict[i];
                }
            }

            List<PieceKey> concreteKeys = new List<PieceKey>();

            PieceKey GetConcreteKey(LandscapeType lT, int x)
            {
                foreach (PieceKey pk in concreteKeys)
                {
                    if (lT == pk.primaryType && x == pk.primaryHeight)
                    {
                        return pk;
                    }
                }

                return null;
            }

            // Grouped exactly as in ConstructMesh.
            for (int i = 0; i < 4; i++)
            {
                PieceKey cKey = GetConcreteKey(vert1D[i], height1D[i]);
                if (cKey == null)
                {
                    cKey = new PieceKey(vert1D[i], height1D[i], i);
                    concreteKeys.Add(cKey);
                }

                cKey.key[i] = vert1D[i];
            }

            // Minimum over all four integer heights, so any non-concrete or missing corner makes
            // it zero.
            float minConcreteHeight = float.MaxValue;
            foreach (int height in height1D)
            {
                if (height < minConcreteHeight) minConcreteHeight = height;
            }

            foreach (PieceKey pk in concreteKeys)
            {
                if (pk.primaryType == LandscapeType.Concrete)
                {
                    TransitionTileVariant tpp = TransitionTileHolder.Instance.GetVariantFor(pk.key);


                    if (tpp == null)
                    {
                        continue;
                    }

                    // The full concrete quad is recognized by comparing key hashes with the
                    // holder's concreteQuad.
                    int hashedKey = tpp.GetHashCode();
                    bool isConcreteQuad =
                        hashedKey.Equals(TransitionTileHolder.Instance.concreteQuad.GetHashCode());

                    if (isConcreteQuad)
                    {
                        // A full quad is skipped when every surrounding cell's gameplay height is
                        // above the minimum concrete height. One cell at or below it keeps the
                        // quad.
                        bool vertEqual = true;
                        foreach (Cell cell in _landscapeTile.Vert.surroundingCells.Values)
                        {
                            if (cell.GameplayTile.height <= minConcreteHeight)
                            {
                                vertEqual = false;
                            }
                        }

                        if (vertEqual)
                        {
                            continue;
                        }
                    }

                    TileMeshes go = Instantiate(tpp.result,
                        parent.position.WithY(pk.primaryHeight),
                        Quaternion.Euler(0, tpp.rotation, 0),
                        parent);

                    // The position is reset again, and InitConcrete sets the heights. The parent
                    // must carry a LandscapeTileSharedVisuals.
                    go.transform.localPosition = Vector3.zero;
                    go.InitConcrete(height1D[pk.indexInComposite], cell1D[pk.indexInComposite],
                        parent.GetComponent<LandscapeTileSharedVisuals>());

                    // Only the full quad is checked for shadows, using the same rule as a plain
                    // landscape quad.
                    if (isConcreteQuad)
                    {
                        _landscapeTile.TurnOnQuadShadowsIfRequired(go.GetComponentInChildren<Renderer>());
                    }
                }
            }
        }

        /// <summary>
        /// One group of corners with equal type and height. indexInComposite is the first corner
        /// that created the group, and key holds its four-corner pattern.
        /// </summary>
        class PieceKey
        {
            public LandscapeType primaryType;
            public int primaryHeight;
            public int indexInComposite;

            public LandscapeType[] key;

            public PieceKey(LandscapeType primaryType, int primaryHeight, int indexInComposite)
            {
                this.primaryType = primaryType;
                this.primaryHeight = primaryHeight;
                this.indexInComposite = indexInComposite;
                this.key = new LandscapeType[4];
            }

            /// <summary>
            /// Logs the group's type, height and key for debugging.
            /// </summary>
            public void Print()
            {
                string text =
                    $"Primary settings {primaryType.ToString()} {primaryHeight.ToString()}\n";
                text +=
                    $"{key[0].ToString()},{key[1].ToString()},{key[2].ToString()},{key[3].ToString()}";
                Debug.Log(text);
            }
        }
    }
}
