/*
 * Reduces renderer count by merging, per rect of a RectGroup, all landscape tile mesh renderers
 * that use one shared material into a single runtime mesh. OptimizeMeshes starts a coroutine that
 * walks the rects and waits while map sync is unstable. It collects matching meshes in world
 * space, creates the combined object under the mesh parent and disables the source renderers.
 * TurnOffMeshOptimizationFor reverses this for one rect, so a later pass rebuilds it. Per-rect
 * state lives in RectData structs inside a dictionary, so every change is written back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;
using View.Tiles.New.Landscape;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;

namespace Lib.View
{
    public class MeshCombiner
    {
        public RectGroup RectGroup => _rects;

        readonly Material _sharedMaterial;
        readonly RectGroup _rects;
        private bool _useUInt32;
        private Transform _meshParent;
        /// <summary>
        /// Holds one entry for every rect of the group, created in the constructor. RectData is a
        /// struct, so edits are stored back with _rectData[rect] = data.
        /// </summary>
        private Dictionary<Rect, RectData> _rectData;
        /// <summary>
        /// Handle of the running pass, or null once it has finished.
        /// </summary>
        private Coroutine _optimizeMeshes;

        /// <summary>
        /// Every rect starts with empty collections and no combined filter, so IsOptimized is false
        /// for all of them.
        /// </summary>
        public MeshCombiner(RectGroup rectGroup, Material material, Transform meshParent, bool useUInt32 = false)
        {
            _optimizeMeshes = null;
            _sharedMaterial = material;
            _rects = rectGroup;
            _useUInt32 = useUInt32;
            _rectData = new Dictionary<Rect, RectData>();
            _meshParent = meshParent;
            foreach (Rect rect in rectGroup)
            {
                _rectData[rect] = new RectData
                {
                    TrackedLandscapeTiles = new HashSet<LandscapeTile>(),
                    DisabledRenderers = new List<MeshRenderer>(),
                    CombinedMeshFilter = null
                };
            }
        }

        public void OptimizeMeshes()
        {
            // A repeated call stops the pass in progress and starts over. Rects that the stopped
            // pass had already merged stay optimized and are skipped.
            if (_optimizeMeshes != null)
            {
                CoroutineUtils.StopCoroutine(_optimizeMeshes);
                _optimizeMeshes = null;
            }
            _optimizeMeshes = CoroutineUtils.StartCoroutine(OptimizeMeshesRoutine());
        }

        IEnumerator OptimizeMeshesRoutine()
        {
            foreach (Rect rect in _rects)
            {
                if (this._rectData[rect].IsOptimized)
                    continue;

                // Stability is checked before every rect that still needs work, polling once per
                // second.
                while (!MonoSingleton<MapSyncController>.Instance.IsStable)
                    yield return new WaitForSeconds(1f);
                
                List<CombineInstance> combineInstances = new List<CombineInstance>();
                RectData _rectData = this._rectData[rect];

                // Rect edges are rounded and the max edge is excluded. For example, a rect at x 5
                // with width 5 covers columns 5 to 9.
                for (int x = Utils.FloatExtensions.RoundToInt(rect.xMin); x < Utils.FloatExtensions.RoundToInt(rect.xMax); x++)
                {
                    for (int y = Utils.FloatExtensions.RoundToInt(rect.yMin); y < Utils.FloatExtensions.RoundToInt(rect.yMax); y++)
                    {
                        LandscapeTile landscapeTile = MonoSingleton<MapController>.Instance.GetLandscapeTile(x, y);

                        if (!landscapeTile)
                            continue;

                        bool isUsed = false;
                        // Only renderers whose shared material is exactly this combiner's material
                        // are taken. A tile with several matches adds each of them.
                        foreach (MeshRenderer meshRenderer in landscapeTile.GetComponentsInChildren<MeshRenderer>())
                        {
                            if (meshRenderer.sharedMaterial != _sharedMaterial)
                                continue;

                            isUsed = true;

                            MeshFilter meshFilter = meshRenderer.gameObject.GetComponent<MeshFilter>();
                            
                            combineInstances.Add(new CombineInstance
                            {
                                mesh = meshFilter.sharedMesh,
                                transform = meshFilter.transform.localToWorldMatrix
                            });
                            _rectData.DisabledRenderers.Add(meshRenderer);

                        }
                        // Only tiles that contributed a renderer are tracked, so changes to other
                        // tiles never undo this rect's merge.
                        if (isUsed)
                        {
                            _rectData.TrackedLandscapeTiles.Add(landscapeTile);
                        }
                    }
                }


                // some rects wont have anything to combine 
                if (combineInstances.Count != 0)
                {
                    // The object is created at the world origin and assigning the parent keeps its
                    // world transform, so the baked world-space vertices land in place.
                    GameObject parentGo = new GameObject($"{_sharedMaterial.name}{rect}")
                    {
                        transform =
                        {
                            parent = _meshParent
                        }
                    };

                    var optimiseMesh = new Mesh();
                    if (_useUInt32)
                    {
                        // set mesh to use UInt32 to handle > 65535 vertices
                        optimiseMesh.indexFormat = IndexFormat.UInt32;
                    }

                    optimiseMesh.CombineMeshes(combineInstances.ToArray());

                    optimiseMesh.Optimize();
                    optimiseMesh.name = $"Runtime mesh {_sharedMaterial}";


                    var meshRenderer = parentGo.AddComponent<MeshRenderer>();
                    meshRenderer.sharedMaterial = _sharedMaterial;

                    var meshFilter = parentGo.AddComponent<MeshFilter>();

                    meshFilter.sharedMesh = optimiseMesh;


                    // Sources are disabled only after the combined renderer exists. The list is
                    // kept so that TurnOffMeshOptimizationFor can enable them again.
                    foreach (MeshRenderer disabledRenderer in _rectData.DisabledRenderers)
                    {
                        disabledRenderer.enabled = false;
                    }

                    _rectData.CombinedMesh = optimiseMesh;
                    _rectData.CombinedMeshGo = parentGo;
                    _rectData.CombinedMeshFilter = parentGo.GetComponent<MeshFilter>();
                    _rectData.CombinedMeshRenderer = parentGo.GetComponent<MeshRenderer>();

                    this._rectData[rect] = _rectData;

                    // Yields one frame after each merged rect. Rects with nothing to merge cost no
                    // frame and stay unoptimized, so every pass scans them again.
                    yield return null;
                }
            }
            _optimizeMeshes = null;
        }

        /// <summary>
        /// Does nothing unless the rect is known, the tile took part in its merge and the rect is
        /// currently optimized.
        /// </summary>
        public void TurnOffMeshOptimizationFor(Rect rect, LandscapeTile landscapeTile)
        {
            if (!_rectData.ContainsKey(rect))
                return;

            if (!_rectData[rect].TrackedLandscapeTiles.Contains(landscapeTile))
                return;

            if (!_rectData[rect].IsOptimized)
                return;

            RectData data = _rectData[rect];

            foreach (MeshRenderer disabledRenderer in data.DisabledRenderers)
            {
                // the tile might have been deleted in the meantime
                if (disabledRenderer)
                    disabledRenderer.enabled = true;
            }

            data.CombinedMesh.Clear();
            Object.Destroy(data.CombinedMesh);
            Object.Destroy(data.CombinedMeshFilter);
            Object.Destroy(data.CombinedMeshRenderer);
            Object.Destroy(data.CombinedMeshGo);
            
            // Destroy is deferred to the end of the frame, so the fields are nulled now to make
            // IsOptimized false at once and let the next pass rebuild this rect.
            data.CombinedMesh = null;
            data.CombinedMeshFilter = null;
            data.CombinedMeshGo = null;
            data.DisabledRenderers = new List<MeshRenderer>();

            _rectData[rect] = data;
        }
    }

    /// <summary>
    /// Value type, so copies read from the dictionary must be stored back after a change. The
    /// collections it holds are shared references.
    /// </summary>
    public struct RectData
    {
        public HashSet<LandscapeTile> TrackedLandscapeTiles;
        public List<MeshRenderer> DisabledRenderers;
        public MeshFilter CombinedMeshFilter;
        public MeshRenderer CombinedMeshRenderer;
        public GameObject CombinedMeshGo;
        public Mesh CombinedMesh;
        /// <summary>
        /// Uses Unity's overloaded comparison, so a destroyed filter also counts as not optimized.
        /// </summary>
        public bool IsOptimized => CombinedMeshFilter != null;
    }
}
