/*
 * Scatters randomly chosen prefab instances over a one-unit square around TileParent and merges
 * them into one mesh on TileParent's MeshFilter. SpawnChildren walks a jittered grid, asks
 * GetWeightedPrefab for a weighted random prefab, optionally raycasts for landscape below,
 * instantiates and places it, and records per-vertex colour, instance position and mirrored vertex
 * positions. The instances are then combined and hidden or destroyed, and the recorded data goes
 * into the mesh's colours and UV channels 1 and 2. The renderer is turned off when nothing
 * spawned; otherwise a LOD update is queued on the parent GameplayTileDecorator.
 */
using BitCode;
using Data;
using Framework;
using Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;
using View.Animals;
using View.Effects.TileAnims;
using View.Handlers;
using View.Tiles.Gameplay;
using Random = UnityEngine.Random;

namespace View.Decor {
    public class BatchedObjectDecorator : MonoBehaviour {
        public enum AssetFacing { Sprite, Horizontal, Vertical }

        /// <summary>
        /// Per-prefab spawn settings: uniform scale is drawn between MinScale.x and MinScale.y,
        /// colour between MinColour and MaxColour, and height offset between MinHeight and
        /// MaxHeight, while the mask fields are read by GetTextureMask.
        /// </summary>
        [System.Serializable]
        public struct PrefabToBatch {
            public bool Enabled;

            public GameObject Prefab;
            public float Weight;
            public Vector2 MinScale;
            public Vector2 MaxScale;
            public Color MinColour;
            public Color MaxColour;
            public float MinHeight;
            public float MaxHeight;
            public AssetFacing Facing;
            public bool ExcludeFromBatching;
            /// <summary>
            /// On Forest and Arboretum tiles, prefabs with isLarge set are never chosen.
            /// </summary>
            [UnityEngine.Serialization.FormerlySerializedAsAttribute("onlyAppearOnForests")]
            public bool isLarge;
            public Texture2D SpawnMask;
            public int MaskIndex;
            public float MaskRotation;
            public float MaskScale;
        }

        public Material DynamicBatchMaterial;
        [UnityEngine.Serialization.FormerlySerializedAsAttribute("GrassPrefabs")]
        public PrefabToBatch[] Prefabs;

        public GameObject TileParent;
        
        /// <summary>
        /// The grid has Subdivisions + 1 points per side, and MaxDeviation is the largest random
        /// shift of each point along X and Z.
        /// </summary>
        public int Subdivisions;
        public float MaxDeviation;

        /// <summary>
        /// Chance that a grid point is tried at all: 1 tries every point, 0.25 about one in four.
        /// </summary>
        public float SpawnChance = 1;

        public bool UseCollisions = true;

        public bool WriteFlipToColour = true;

        public ShadowCastingMode CastShadows;

        public bool ReceiveShadows;
        
        public bool DeleteAfterBatch;
        
        [UnityEngine.Serialization.FormerlySerializedAsAttribute("automaticallySpawnGrassChildren")]
        public bool automaticallySpawnChildren = true;
        [SerializeField]
        private float spawnDelay = -1;

        [SerializeField] private bool isIdeal;

        //Weighted Prefab List
        private List<PrefabToBatch> _prefabs;
        private float _totalPrefabWeight;

        private GameplayTile _tile;

        private MeshRenderer _tileParentRenderer;
        
        private GameplayTile Tile => GetTile();


        private void Awake() {
            _tileParentRenderer = TileParent.GetComponent<MeshRenderer>();
        }

        // Start is called before the first frame update
        void Start() {
            if (automaticallySpawnChildren) {
                if (spawnDelay > 0) {
                    Invoke(nameof(SpawnChildren), spawnDelay);
                } else {
                    SpawnChildren();
                }
            }

        }

        /// <summary>
        /// Keeps the parent GameplayTile once found; while none is found, every access searches
        /// again.
        /// </summary>
        GameplayTile GetTile() {
            if (_tile != null) return _tile;

            _tile = GetComponentInParent<GameplayTile>();
            return _tile;
        }

        //Pick a random prefab using their weights
        private PrefabToBatch GetWeightedPrefab(Vector3 localPos) {
            // The candidate list is built on the first call after SpawnChildren resets it, and
            // again on any call while it is empty, so a spawn mask is sampled at the position of
            // the call that builds the list, not at each point.
            if (_prefabs == null || _prefabs.Count == 0) {
                _totalPrefabWeight = 0;
                _prefabs = new List<PrefabToBatch>();
                foreach (PrefabToBatch prefab in Prefabs) {
                    Lib.TypeComponent childType = GetComponent<Lib.TypeComponent>();
                    bool show = false;
                    // On forest-type tiles, prefabs count only when this object has a
                    // TypeComponent of ForestGround, Forest or BorealForest; without one, every
                    // prefab is skipped and no candidates result.
                    if (Tile != null) {
                        if (Tile.type == Type.Forest || Tile.type == Type.ForestGround ||    Tile.type == Type.BorealForest || Tile.type == Type.Arboretum) {
                            if (childType == null || (childType.type != Type.ForestGround && childType.type != Type.Forest && childType.type != Type.BorealForest))
                                continue;
                            if (Tile.type == Type.ForestGround || Tile.type == Type.BorealForest) {
                                if (!prefab.Enabled) {
                                    continue;
                                } 
                                    show = true;
                            }   else {
                                if (!prefab.Enabled || prefab.isLarge) continue;
                                    show = true;
                            }
                        }
                    } 
                    
                    // Any enabled prefab that got past the checks above is shown, so show equals
                    // Enabled for every prefab reaching this point.
                    if (prefab.Enabled) {
                        show = true;
                    }
                    
                    if(show) {
                       
                        if (prefab.SpawnMask != null) {
                            Vector3 worldPos = TileParent.transform.TransformPoint(localPos);
                            float mask = GetTextureMask(worldPos, prefab);
                            // A mask value above 0.5 always passes and 0 never does; a value of
                            // 0.3 passes when Random.value is below 0.29, so about 29 percent of
                            // the time.
                            if (mask > Mathf.Min(Random.value + 0.01f, 0.5f)) {
                                _prefabs.Add(prefab);
                            }
                        } else {
                            _prefabs.Add(prefab);
                        }
                    }
                }
                foreach (PrefabToBatch prefab in _prefabs) {
                    _totalPrefabWeight += prefab.Weight;
                }
            }

            // Weights act as consecutive ranges: with weights 2 and 1, a draw of 1.5 picks the
            // first and 2.5 the second. The total is raised to at least 1, so with weights 0.3 and
            // 0.2 a draw of 0.7 passes every entry and the empty default comes back, leaving that
            // point bare.
            float rand = Random.value * Mathf.Max(_totalPrefabWeight, 1);
            foreach (PrefabToBatch prefab in _prefabs) {
                rand -= prefab.Weight;
                if (rand < 0) {
                    return prefab;
                }
            }
            return new PrefabToBatch();
        }

        public void SpawnChildren() {
            if (!_tileParentRenderer) {
                _tileParentRenderer = TileParent.GetComponent<MeshRenderer>();
            }

            // Every existing child of TileParent, including interaction slots moved there by an
            // earlier run, is destroyed before spawning again.
            RemoveBatchFromParent(TileParent.transform);

            _prefabs = null;

            List<MeshFilter> allChildren = new List<MeshFilter>((Subdivisions + 1) * (Subdivisions + 1));
            List<Vector3> prefabPosition = new List<Vector3>();
            List<Color> vertexColors = new List<Color>();
            
            List<Vector3> flippedVertexPositions = new List<Vector3>();

            Vector3 position = TileParent.transform.position;

            // The corners span one unit around TileParent and tl - br is (1, 0, 1), so with
            // Subdivisions 3 the points sit at 0, 0.25, 0.5 and 0.75 along X and Z before jitter.
            Vector3 tl = position + new Vector3(0.5f, 0, 0.5f);
            Vector3 br = position + new Vector3(-0.5f, 0, -0.5f);
            
            for (int x = 0; x < Subdivisions + 1; x++) {
                for (int z = 0; z < Subdivisions + 1; z++) {
                    if (Random.value > SpawnChance) continue;
                    Vector3 worldPos = tl - br;
                    worldPos /= Subdivisions + 1;
                    worldPos.x *= x;
                    worldPos.z *= z;
                    worldPos.x += Random.Range(-MaxDeviation, MaxDeviation);
                    worldPos.z += Random.Range(-MaxDeviation, MaxDeviation);
                    
                    // Wrapping into [0, 1) keeps jittered points inside the square, so a point
                    // pushed past one edge reappears at the opposite edge; its Y stays at
                    // TileParent's height.
                    worldPos.x = PositiveMod(worldPos.x, 1);
                    worldPos.z = PositiveMod(worldPos.z, 1);

                    worldPos += br;

                    PrefabToBatch prefab = GetWeightedPrefab(worldPos);
                    if (prefab.Prefab == null) continue;
                    Quaternion rot = Quaternion.identity;
                    // Sprite instances face the camera's forward direction at spawn time;
                    // Horizontal and Vertical share one fixed diagonal rotation.
                    switch (prefab.Facing) {
                        case AssetFacing.Sprite:
                        default:
                            rot = Quaternion.LookRotation(Camera.main.transform.forward, Vector3.up);
                            break;
                        case AssetFacing.Horizontal:
                        case AssetFacing.Vertical:
                            rot = Quaternion.LookRotation(new Vector3(1, 0, 1), Vector3.up);
                            break;
                    }

                    bool canSpawn = true;
                    if (UseCollisions) {
                        // The ray starts half a unit above the point and reaches 1.1 units down,
                        // so a point spawns only with Landscape-layer geometry within about 0.6
                        // units below it.
                        canSpawn = Physics.Raycast(worldPos + Vector3.up * 0.5f, -Vector3.up, out RaycastHit hit, 1.1f, (int)LayerMasks.Landscape);
                    }
                    
                   
                    if (canSpawn) {
                        GameObject go = Instantiate(
                            prefab.Prefab,
                            worldPos+ Vector3.up * Random.Range(prefab.MinHeight, prefab.MaxHeight), rot, TileParent.transform);
                        go.transform.localScale = Mathf.Lerp(prefab.MinScale.x, prefab.MinScale.y, Random.value) * Vector3.one;

                        go.layer = LayerMask.NameToLayer("LodObjects");
                        if (Application.isPlaying) {
                            // In play mode each instance spawned on an ideal tile has an even
                            // chance to bounce the tile and play its sound, so one spawn run can
                            // trigger both several times.
                            if (isIdeal) {
                                if (Random.value < 0.5f) {
                                    TileAnimCircleTween.BounceTile(Tile);
                                    ScriptableObjectSingleton<AudioHolder>.Instance.PlayIdealTileSound(Tile.type);
                                }
                            }
                            
                        }
                        


                        allChildren.Add(go.GetComponent<MeshFilter>());
                        MeshFilter mf = go.GetComponent<MeshFilter>();
                        Mesh mesh = mf.sharedMesh;
                        for (int v = 0; v < mesh.vertexCount; v++) {
                            // Each vertex is mirrored across its mesh's local X before going to
                            // world space, and these positions fill UV channel 2 of the merged
                            // mesh.
                            Vector3 vertPos = mesh.vertices[v];
                            vertPos.x *= -1;
                            Vector3 newPos = go.transform.TransformPoint(vertPos);
                            flippedVertexPositions.Add(newPos);
                        }

                        int prefabVertCount = mesh.vertexCount;

                        if (WriteFlipToColour) {
                            Color newColor = Color.Lerp(prefab.MinColour, prefab.MaxColour, Random.value);
                            // Alpha is 0 or 1 at random per instance, and the colour and the
                            // instance position are repeated for each of its vertices so they line
                            // up with the merged vertex order.
                            newColor.a = Random.value > 0.5f ? 1 : 0;
                            for (int v = 0; v < prefabVertCount; v++) {
                                prefabPosition.Add(go.transform.position);
                                vertexColors.Add(newColor);
                            }
                        } else {
                            // Without WriteFlipToColour the mesh's own colours are used and UV
                            // channel 1 gets no entries.
                            vertexColors.AddRange(mf.sharedMesh.colors);
                        }

                        AnimalInteractionSlot[] interactionSlots = go.GetComponentsInChildren<AnimalInteractionSlot>();
                        foreach (var slot in interactionSlots) {
                            Component component = slot;

                            // Interaction slots move under TileParent at the same world position,
                            // so they stay in the scene after the instance is hidden or destroyed.
                            Vector3 deltaPos = component.transform.position - go.transform.position;
                            
                            component.transform.parent = TileParent.transform;
                            component.transform.position = go.transform.position + deltaPos;
                        }
                    }
                }
            }

            Mesh finalMesh = new Mesh();
            finalMesh.name = "combinedObjects";
            CombineInstance[] combineInstances = new CombineInstance[allChildren.Count];
            for (int i = 0; i < allChildren.Count; i++) {
                combineInstances[i].mesh = allChildren[i].sharedMesh;
                // Subtracting TileParent's position offsets each matrix by it, so TileParent's own
                // transform places the merged vertices; the UV data recorded above keeps the world
                // positions taken before this shift.
                allChildren[i].transform.position -= TileParent.transform.position;
                combineInstances[i].transform = allChildren[i].transform.localToWorldMatrix;
                if (DeleteAfterBatch) {
                    allChildren[i].gameObject.SmartDestroy();
                } else {
                    allChildren[i].gameObject.SetActive(false);
                }
            }
            
            finalMesh.CombineMeshes(combineInstances, true, true, false);
            finalMesh.colors = vertexColors.ToArray();
            finalMesh.SetUVs(1, prefabPosition);
            finalMesh.SetUVs(2, flippedVertexPositions);
            finalMesh.tangents = null;
            finalMesh.normals = null;


            TileParent.GetComponent<MeshFilter>().mesh = finalMesh;
            _tileParentRenderer.receiveShadows = ReceiveShadows;
            _tileParentRenderer.shadowCastingMode = CastShadows;
            // An empty result, for example when every point was skipped, leaves the renderer off
            // and queues no LOD update.
            _tileParentRenderer.enabled = finalMesh.vertexCount > 0;
            if (_tileParentRenderer.enabled) {
                GameplayTileDecorator gtd = GetComponentInParent<GameplayTileDecorator>();
                if (gtd != null) {
                    gtd.QueueLod();
                }
            }
        }

        private float GetTextureMask(Vector3 worldPos, PrefabToBatch prefabToBatch) {
            // The mask is sampled from world X and Z, rotated by MaskRotation, scaled by MaskScale
            // times half the texture width and rounded to a pixel; MaskIndex picks the channel, 0
            // to 3 for r, g, b and a.
            Vector2 texCoord = worldPos.ToVector2XZ();
            texCoord = texCoord.Rotated(prefabToBatch.MaskRotation);
            texCoord *= prefabToBatch.MaskScale * prefabToBatch.SpawnMask.width * 0.5f;
            return prefabToBatch.SpawnMask.GetPixel(
                Mathf.RoundToInt(texCoord.x), 
                Mathf.RoundToInt(texCoord.y))[prefabToBatch.MaskIndex];
        }

        private float PositiveMod(float a, float n) {
            // Unlike %, the result takes the sign of n: PositiveMod(-0.1, 1) gives 0.9.
            float r = a % n;
            if (r < 0) {
                r += n;
            }
            return r;
        }

        public void SetDynamicBatch() {
            TileParent.GetComponent<MeshRenderer>().sharedMaterial = DynamicBatchMaterial;
        }

        public void DeleteObjects() {
            // Removes every TileParent child and the merged mesh, leaving the renderer's shadow
            // and enabled settings unchanged.
            RemoveBatchFromParent(TileParent.transform);
            TileParent.GetComponent<MeshFilter>().mesh = null;
        }

        private void RemoveBatchFromParent(Transform parent) {
            foreach(Transform child in parent.GetChildren()) {
                child.gameObject.SmartDestroy();
            }
        }
    }
}
