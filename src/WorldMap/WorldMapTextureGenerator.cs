/*
 * Builds the planet's surface textures on the GPU and binds them to the world material.
 * GenerateTexture places each WorldMapMission on the sphere and raycasts it onto the "Highlight"
 * layer to get texture pixel coordinates. It packs every mission's render markers into splat and
 * region buffers and runs compute kernels that fill height, index and climate textures, which are
 * read back into Texture2D objects. In the index map each hit mission owns a byte index from 1
 * upward, which drives outline drawing and the mission/index lookups. The ocean is kept in two
 * textures, a previous one filled by CreateOceanMapSnapshot and a new one animated by
 * OceanMapRoutine, merged into a blended one after every change. GenerateTexture must run first,
 * since the other public methods read the textures and lists it creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Framework;
using Global;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace WorldMap
{
    [ExecuteAlways]
    public class WorldMapTextureGenerator : MonoBehaviour
    {
        /// <summary>
        /// Read only through GetDimensions, which always gives a 2:1 size (for example Res2048
        /// gives 2048×1024).
        /// </summary>
        [SerializeField] private WideResolution resolution = WideResolution.Res2048;

        [Header("Continents")]
        [SerializeField] private float waterLevel = 0.3f;
        [SerializeField] private float highElevation = 0.75f;
        /// <summary>
        /// Each iteration is one horizontal plus one vertical dispatch of CreateOceanMap, with
        /// waterExpandAddFactor as the "oversaturateFactor".
        /// </summary>
        [SerializeField] private int waterExpandIterations = 5;
        [SerializeField] private float waterExpandAddFactor = 2f;
        /// <summary>
        /// Runs after the expand iterations with waterBlurAddFactor as the "oversaturateFactor".
        /// </summary>
        [SerializeField] private int waterBlurIterations = 5;
        [SerializeField] private float waterBlurAddFactor = 1f;
        /// <summary>
        /// Number of 0.033 s steps OceanMapRoutine takes to ramp the ocean level from 0 up to the
        /// eased restoration progress.
        /// </summary>
        [SerializeField] private float globalWaterBlendIterations = 30;

        [Header("General")]
        [SerializeField] private Texture2D baseNoise;
        [SerializeField] private int seed;
        [SerializeField] private ComputeShader computeShader;
        [SerializeField] private Material worldMaterial;

        /// <summary>
        /// The CPU-side Texture2D results are kept between calls and handed to the material and the
        /// PlanetController; the ocean and outline RenderTextures are released in OnDestroy.
        /// </summary>
        private Texture2D heightTexture;
        private Texture2D climateParams;
        private Texture2D indexMap;
        private RenderTexture oceanMapPrevious;
        private RenderTexture oceanMapNew;
        private RenderTexture oceanMapBlended;
        private RenderTexture selectableOutlineTexture;
        private RenderTexture outlineTexture;

        /// <summary>
        /// Rebuilt on every GenerateTexture. Indices are handed out only to missions whose ray
        /// hits, in list order, so each entry's MapIndex equals its list position plus one.
        /// </summary>
        [SerializeField] private List<MissionRenderData> missionRenderDataList;
        private WorldMapMission[] _missions;
        /// <summary>
        /// Set for the whole run of OceanMapRoutine so AnimateOceanMap never starts a second,
        /// overlapping animation.
        /// </summary>
        private bool _isAnimatingOcean = false;

        public RenderTexture OceanMapNew => oceanMapNew;

        private struct MissionRenderData
        {
            public WorldMapMission MapMission;
            public Model.Region Region;
            public Vector2Int Coords;
            public float MaxRadius;
            public byte MapIndex;
        }

        private enum WideResolution
        {
            Res1024,
            Res2048,
            Res4096,
        }

        private void Start()
        {
            GenerateTexture();
        }

        private void Init()
        {
            // Seeding here makes the Random draws in CreateSplatsFromRegion repeat for the same
            // seed.
            Random.InitState(seed);

            if (worldMaterial == null)
            {
                // Falls back to the MeshRenderer on this object, so a renderer must be present
                // when no material is assigned.
                worldMaterial = GetComponent<MeshRenderer>().sharedMaterial;
            }

            _missions = FindObjectsOfType<WorldMapMission>();

            //Find the positions of each mission on the sphere.
            foreach (var mission in _missions)
            {
                mission.Init();
                mission.MoveOntoSphereSurface();
            }
        }

        public void GenerateTexture()
        {
            var s = Stopwatch.StartNew();
            Init();
            GetDimensions(out int width, out int height);

            // The texture is reused unless it is missing or the resolution changed. It is created
            // with mipmaps and linear color.
            if (!heightTexture || heightTexture.width != width || heightTexture.height != height)
            {
                heightTexture = new Texture2D(width, height, TextureFormat.ARGB32, true, true);
                heightTexture.name = "GeneratedTexture";
            }

            worldMaterial.mainTexture = heightTexture;

            // Temporary GPU targets with random write enabled so the AssignRegions kernel can
            // write them. Each is read back and released further down.
            var heightRenderTexture = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            heightRenderTexture.enableRandomWrite = true;

            var indexRenderTexture = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            indexRenderTexture.enableRandomWrite = true;

            var climateRenderTexture = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            climateRenderTexture.enableRandomWrite = true;

            missionRenderDataList = new List<MissionRenderData>(10);
            // Index counter starting at 1. Being a byte, it would wrap to 0 after 255 hit
            // missions.
            byte missionIndex = 1;

            for (var m = 0; m < _missions.Length; m++)
            {
                var data = new MissionRenderData();
                var worldPos = _missions[m].transform.position.normalized;

                // Casts from 10 units out along the mission's direction back toward the origin.
                // The hit's textureCoord (filled only for MeshCollider hits) is scaled to pixels,
                // e.g. u = 0.25 at width 2048 gives x = 512.
                if (Physics.Raycast(new Ray(worldPos * 10, -worldPos), out var hit, 10, LayerMask.GetMask("Highlight")))
                {
                    data.Coords = new Vector2Int(Mathf.RoundToInt(hit.textureCoord.x * width), Mathf.RoundToInt(hit.textureCoord.y * height));
                    data.MaxRadius = _missions[m].transform.localScale.x;
                }
                else
                {
                    Debug.LogError("A marker missed a ray!", _missions[m]);
                    // A mission that misses gets no entry and uses up no index, so from here on
                    // list positions no longer line up with the _missions positions.
                    continue;
                }

                data.MapIndex = missionIndex;
                missionIndex++;

                data.Region = _missions[m].MissionData.Region;
                data.MapMission = _missions[m];
                missionRenderDataList.Add(data);
            }

            var transformPositions = new List<Vector4>();
            var regionPositions = new List<uint>();

            for (var i = 0; i < missionRenderDataList.Count; i++)
            {
                var worldMapMission = missionRenderDataList[i].MapMission;

                // Missions with no valid markers get five generated ones before their
                // RenderMarkers are read below.
                if (!worldMapMission.HasValidMapMarkers())
                {
                    CreateSplatsFromRegion(missionRenderDataList[i].Region, worldMapMission);
                }

                foreach (var marker in worldMapMission.RenderMarkers)
                {
                    var markerWorldPosition = marker.position;
                    var scale = marker.localScale.x;
                    if (Physics.Raycast(new Ray(markerWorldPosition.normalized * 10, -markerWorldPosition), out var markerHit, 10, LayerMask.GetMask("Highlight")))
                    {
                        // Each splat packs pixel x, pixel y, marker scale × 128 (scale 0.5 gives
                        // 64) and the mission's MapIndex. Markers whose ray misses are skipped,
                        // and the region list is appended only in the same branch, so both lists
                        // stay the same length and order.
                        transformPositions.Add(new Vector4(Mathf.RoundToInt(markerHit.textureCoord.x * width), Mathf.RoundToInt(markerHit.textureCoord.y * height), scale * 128, missionRenderDataList[i].MapIndex));
                        regionPositions.Add((uint)worldMapMission.MissionData.Region);
                    }
                }
            }

            // The stride of 16 bytes is four floats per Vector4 splat; the region buffer's stride
            // of 4 is one uint per entry.
            var splatBuffer = new ComputeBuffer(transformPositions.Count, 16);
            splatBuffer.SetData(transformPositions);

            var regionBuffer = new ComputeBuffer(regionPositions.Count, 4);
            regionBuffer.SetData(regionPositions);

            int kernelHandle = computeShader.FindKernel("AssignRegions");

            computeShader.SetInt("width", width);
            computeShader.SetInt("height", height);
            computeShader.SetInt("splatCount", transformPositions.Count);
            computeShader.SetBuffer(kernelHandle, "splatBuffer", splatBuffer);
            computeShader.SetBuffer(kernelHandle, "regionBuffer", regionBuffer);
            computeShader.SetFloat("waterLevel", waterLevel);
            computeShader.SetFloat("highElevation", highElevation);

            computeShader.SetTexture(kernelHandle, "BaseNoise", baseNoise);
            computeShader.SetTexture(kernelHandle, "HeightTexture", heightRenderTexture);
            computeShader.SetTexture(kernelHandle, "IndexTexture", indexRenderTexture);
            computeShader.SetTexture(kernelHandle, "ClimateTexture", climateRenderTexture);

            // Dispatches width/8 by height/8 thread groups, 256×128 at Res2048; every kernel in
            // the class uses this same grid.
            computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);

            // Point filtering and no mipmaps keep neighboring mission indices from being blended
            // when the map is sampled.
            indexMap = new Texture2D(width, height, TextureFormat.RGB24, false, true);
            indexMap.filterMode = FilterMode.Point;
            indexMap.name = "IndexTexture";
            // ReadPixels copies from RenderTexture.active, so the active target must be switched
            // before each read-back.
            RenderTexture.active = indexRenderTexture;
            indexMap.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            indexMap.Apply();

            Shader.SetGlobalTexture("_PlanetIndex", indexMap);
            RenderTexture.ReleaseTemporary(indexRenderTexture);

            RenderTexture.active = heightRenderTexture;
            heightTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            heightTexture.Apply();
            RenderTexture.ReleaseTemporary(heightRenderTexture);

            RenderTexture.active = climateRenderTexture;

            if (!climateParams || climateParams.width != width || climateParams.height != height)
            {
                climateParams = new Texture2D(width, height, TextureFormat.RGB24, true, true);
                climateParams.name = "ClimateParameters";
            }

            climateParams.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            climateParams.Apply();
            RenderTexture.ReleaseTemporary(climateRenderTexture);

            // Climate values go to the material here. CreateOceanMapSnapshot and OceanMapRoutine
            // also use them as the first input of the ocean expansion.
            worldMaterial.SetTexture("_ClimateParameters", climateParams);

            // A new single-channel outline texture is allocated on every call. DrawOutlines fills
            // it from the full index map, so it covers every mission.
            outlineTexture = new RenderTexture(width, height, 0, GraphicsFormat.R8_UNorm)
            {
                name = "Outline Texture",
                enableRandomWrite = true,
            };

            kernelHandle = computeShader.FindKernel("DrawOutlines");
            computeShader.SetTexture(kernelHandle, "IndexTextureRead", indexMap);
            computeShader.SetTexture(kernelHandle, "OutlineTexture", outlineTexture);
            computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);

            // Needs indexMap, outlineTexture and missionRenderDataList from the steps above.
            UpdateOutlines();

            Debug.Log($"Start creating ocean textures at {s.ElapsedMilliseconds} ms.");

            // The previous and new ocean maps start black. The blended map is not cleared because
            // BlendOceanTextures writes it from the other two straight away.
            oceanMapPrevious = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear)
            {
                enableRandomWrite = true,
                name = "OceanMapPreviousRT",
                useMipMap = false
            };
            ClearColour(oceanMapPrevious, Color.black);

            oceanMapNew = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear)
            {
                enableRandomWrite = true,
                name = "OceanMapNewRT",
                useMipMap = false
            };
            ClearColour(oceanMapNew, Color.black);

            oceanMapBlended = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear)
            {
                enableRandomWrite = true,
                name = "OceanMapBlendedRT",
                useMipMap = false
            };

            BlendOceanTextures();
            worldMaterial.SetTexture("_OceanMap", oceanMapBlended);

            // A PlanetController must be on the same GameObject; it receives the three read-back
            // textures.
            var planetController = GetComponent<PlanetController>();
            planetController.climateParamsMap = climateParams;
            planetController.heightMap = heightTexture;
            planetController.indexMap = indexMap;

            // The buffers are released only after every dispatch that uses them has been issued.
            splatBuffer.Release();
            regionBuffer.Release();

            s.Stop();
            Debug.Log($"Generated map in {s.ElapsedMilliseconds} ms.");
        }

        /// <summary>
        /// Redraws the outlines of the missions the player can select. It does nothing until
        /// GenerateTexture has produced indexMap.
        /// </summary>
        public void UpdateOutlines()
        {
            if (indexMap == null)
            {
                return;
            }

            GetDimensions(out int width, out int height);
            var validIndexList = new List<int>();

            // Only unlocked, interactable missions are kept. A mission whose ray missed has no
            // entry, so GetIndexFromMission gives -1 for it.
            foreach (var mission in _missions)
            {
                if (mission.isLocked || !mission.isInteractable)
                {
                    continue;
                }

                validIndexList.Add(GetIndexFromMission(mission.MissionData.mission));
            }

            // The previous selectable outline texture is released before a new one replaces it,
            // since a new one is made on every call.
            if (selectableOutlineTexture != null)
            {
                selectableOutlineTexture.Release();
            }

            selectableOutlineTexture = new RenderTexture(width, height, 0, GraphicsFormat.R8_UNorm)
            {
                enableRandomWrite = true
            };

            // With no selectable mission the texture is cleared, bound and returned early.
            if (validIndexList.Count == 0)
            {
                ClearColour(selectableOutlineTexture, new Color(0, 0, 0, 0));
                worldMaterial.SetTexture("_Outlines", outlineTexture);
                worldMaterial.SetTexture("_SelectableOutlines", selectableOutlineTexture);
                return;
            }

            var indexBuffer = new ComputeBuffer(validIndexList.Count, 4, ComputeBufferType.Structured);
            indexBuffer.SetData(validIndexList);

            var bufferRT = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            bufferRT.enableRandomWrite = true;

            // DrawActiveIndices copies the index map into bufferRT using the list of valid
            // indices. DrawOutlines then traces that reduced map, so only the selectable missions
            // get outlines.
            int kernelHandle = computeShader.FindKernel("DrawActiveIndices");
            computeShader.SetTexture(kernelHandle, "IndexTextureRead", indexMap);
            computeShader.SetBuffer(kernelHandle, "validIndices", indexBuffer);
            computeShader.SetTexture(kernelHandle, "OutputTexture", bufferRT);
            computeShader.SetInt("validIndexCount", validIndexList.Count);
            computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);

            kernelHandle = computeShader.FindKernel("DrawOutlines");
            computeShader.SetTexture(kernelHandle, "IndexTextureRead", bufferRT);
            computeShader.SetTexture(kernelHandle, "OutlineTexture", selectableOutlineTexture);
            computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);

            worldMaterial.SetTexture("_Outlines", outlineTexture);
            worldMaterial.SetTexture("_SelectableOutlines", selectableOutlineTexture);

            indexBuffer.Release();
            bufferRT.Release();
        }

        /// <summary>
        /// Bakes the ocean state last seen by the player into oceanMapPrevious, then refreshes the
        /// blend. It needs GenerateTexture to have run first.
        /// </summary>
        public void CreateOceanMapSnapshot()
        {
            if (indexMap == null || oceanMapPrevious == null)
            {
                Debug.LogError("Map has not been initialized yet.");
                return;
            }

            GetDimensions(out int width, out int height);

            var tempPing = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            tempPing.enableRandomWrite = true;
            var tempPong = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            tempPong.enableRandomWrite = true;

            int kernelHandle = computeShader.FindKernel("CreateOceanMap");
            int copyHandle = computeShader.FindKernel("CopyTexture");

            computeShader.SetTexture(copyHandle, "OutputTexture", oceanMapPrevious);

            computeShader.SetTexture(kernelHandle, "IndexTextureRead", indexMap);
            computeShader.SetFloat("oversaturateFactor", waterExpandAddFactor);

            // Ping-pong: each iteration runs a horizontal pass into tempPing and a vertical pass
            // back into tempPong. The first iteration reads climateParams and later ones read the
            // previous result, so the finished expansion is in tempPong.
            for (int i = 0; i < waterExpandIterations; i++)
            {
                if (i == 0)
                {
                    computeShader.SetTexture(kernelHandle, "InputTextureRead", climateParams);
                }
                else
                {
                    computeShader.SetTexture(kernelHandle, "InputTextureRead", tempPong);
                }

                computeShader.SetTexture(kernelHandle, "OutputTexture", tempPing);
                computeShader.SetBool("isHorizontal", true);
                computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);

                computeShader.SetTexture(kernelHandle, "InputTextureRead", tempPing);
                computeShader.SetTexture(kernelHandle, "OutputTexture", tempPong);
                computeShader.SetBool("isHorizontal", false);

                computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);
            }

            computeShader.SetFloat("oversaturateFactor", waterBlurAddFactor);

            // Blurring continues from tempPong with the same horizontal-then-vertical pair, again
            // ending in tempPong.
            for (var i = 0; i < waterBlurIterations; i++)
            {
                computeShader.SetTexture(kernelHandle, "InputTextureRead", tempPong);
                computeShader.SetTexture(kernelHandle, "OutputTexture", tempPing);
                computeShader.SetBool("isHorizontal", true);
                computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);

                computeShader.SetTexture(kernelHandle, "InputTextureRead", tempPing);
                computeShader.SetTexture(kernelHandle, "OutputTexture", tempPong);
                computeShader.SetBool("isHorizontal", false);
                computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);
            }

            // The stored last-seen progress is eased and sent as a uniform colour on all four
            // channels to MaxColour. That kernel writes the result into oceanMapPrevious.
            var lastSeen = Easing.Ease(0, 1, CampaignStateManager.Instance.PlayerProfileState.metaProgressState.lastSeenGlobalProgress, EasingType.EaseInOut);
            kernelHandle = computeShader.FindKernel("MaxColour");
            computeShader.SetTexture(kernelHandle, "InputTextureRead", tempPong);
            computeShader.SetTexture(kernelHandle, "OutputTexture", oceanMapPrevious);
            computeShader.SetVector("targetColour", new Vector4(lastSeen, lastSeen, lastSeen, lastSeen));
            computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);

            BlendOceanTextures();

            RenderTexture.ReleaseTemporary(tempPing);
            RenderTexture.ReleaseTemporary(tempPong);
        }

        /// <summary>
        /// Animating is skipped while a previous run is still going.
        /// </summary>
        public void AnimateOceanMap()
        {
            Debug.Log("Trigger animation of oceans");
            if (!_isAnimatingOcean)
            {
                StartCoroutine(OceanMapRoutine(0.0f));
            }
        }

        /// <summary>
        /// Runs the same expand-and-blur pipeline as CreateOceanMapSnapshot, but targets
        /// oceanMapNew. It copies and blends after every step and waits 0.033 s between steps so
        /// the ocean grows on screen. With 5 expand, 5 blur and 30 ramp steps this takes about 40 ×
        /// 0.033 ≈ 1.3 s of scaled time.
        /// </summary>
        private IEnumerator<WaitForSeconds> OceanMapRoutine(float delay)
        {
            _isAnimatingOcean = true;
            GetDimensions(out int width, out int height);

            var oceanRT = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            oceanRT.enableRandomWrite = true;

            var oceanRT2 = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            oceanRT2.enableRandomWrite = true;

            int oceanKernel = computeShader.FindKernel("CreateOceanMap");
            int copyKernel = computeShader.FindKernel("CopyTexture");
            // CopyTexture's output is bound once to oceanMapNew. Each step only rebinds its input
            // to oceanRT2, the result of that step's vertical pass.
            computeShader.SetTexture(copyKernel, "OutputTexture", oceanMapNew);
            computeShader.SetTexture(oceanKernel, "IndexTextureRead", indexMap);

            // Kernel lookups and bindings happen before the delay; the dispatches start after it.
            yield return new WaitForSeconds(delay);

            Debug.Log("ocean map routine was triggered");
            computeShader.SetFloat("oversaturateFactor", waterExpandAddFactor);

            for (int i = 0; i < waterExpandIterations; i++)
            {
                if (i == 0)
                {
                    computeShader.SetTexture(oceanKernel, "InputTextureRead", climateParams);
                }
                else
                {
                    computeShader.SetTexture(oceanKernel, "InputTextureRead", oceanRT2);
                }

                computeShader.SetTexture(oceanKernel, "OutputTexture", oceanRT);
                computeShader.SetBool("isHorizontal", true);
                computeShader.Dispatch(oceanKernel, width / 8, height / 8, 1);

                computeShader.SetTexture(oceanKernel, "InputTextureRead", oceanRT);
                computeShader.SetTexture(oceanKernel, "OutputTexture", oceanRT2);
                computeShader.SetBool("isHorizontal", false);
                computeShader.Dispatch(oceanKernel, width / 8, height / 8, 1);

                computeShader.SetTexture(copyKernel, "InputTextureRead", oceanRT2);
                computeShader.Dispatch(copyKernel, width / 8, height / 8, 1);

                BlendOceanTextures();
                yield return new WaitForSeconds(0.033f);
            }

            computeShader.SetFloat("oversaturateFactor", waterBlurAddFactor);

            for (int i = 0; i < waterBlurIterations; i++)
            {
                computeShader.SetTexture(oceanKernel, "InputTextureRead", oceanRT2);
                computeShader.SetTexture(oceanKernel, "OutputTexture", oceanRT);
                computeShader.SetBool("isHorizontal", true);
                computeShader.Dispatch(oceanKernel, width / 8, height / 8, 1);

                computeShader.SetTexture(oceanKernel, "InputTextureRead", oceanRT);
                computeShader.SetTexture(oceanKernel, "OutputTexture", oceanRT2);
                computeShader.SetBool("isHorizontal", false);
                computeShader.Dispatch(oceanKernel, width / 8, height / 8, 1);

                computeShader.SetTexture(copyKernel, "InputTextureRead", oceanRT2);
                computeShader.Dispatch(copyKernel, width / 8, height / 8, 1);

                BlendOceanTextures();
                yield return new WaitForSeconds(0.033f);
            }

            //Ramp up effect
            var targetLevel = Easing.Ease(0, 1, CampaignStateManager.Instance.PlayerProfileState.metaProgressState.GetGlobalRestorationProgress(), EasingType.EaseInOut);
            int maxHandle = computeShader.FindKernel("MaxColour");
            computeShader.SetTexture(maxHandle, "InputTextureRead", oceanRT);
            computeShader.SetTexture(maxHandle, "OutputTexture", oceanMapNew);

            for (int i = 1; i <= globalWaterBlendIterations; i++)
            {
                // Level rises linearly to the target, e.g. target 0.6 over 30 steps gives 0.02 at
                // step 1 and 0.6 at step 30.
                var l = Mathf.Max(i * targetLevel / globalWaterBlendIterations);
                computeShader.SetVector("targetColour", new Vector4(l, l, l, l));
                computeShader.Dispatch(maxHandle, width / 8, height / 8, 1);
                BlendOceanTextures();
                yield return new WaitForSeconds(0.033f);
            }

            // The temporaries are returned and the flag cleared only when the routine runs to its
            // end.
            RenderTexture.ReleaseTemporary(oceanRT);
            RenderTexture.ReleaseTemporary(oceanRT2);
            _isAnimatingOcean = false;
        }

        /// <summary>
        /// Rebinds every generated texture to the material's slots, for example after the material
        /// has been swapped or reset.
        /// </summary>
        public void UpdateWorldMaterial()
        {
            worldMaterial.mainTexture = heightTexture;
            worldMaterial.SetTexture("_ClimateParameters", climateParams);
            worldMaterial.SetTexture("_Outlines", outlineTexture);
            worldMaterial.SetTexture("_SelectableOutlines", selectableOutlineTexture);
            worldMaterial.SetTexture("_OceanMap", oceanMapBlended);
        }

        public Texture2D GetIndexTexture()
        {
            return indexMap;
        }

        /// <summary>
        /// Fills the whole grid at the current resolution with one colour, so the target must have
        /// those dimensions.
        /// </summary>
        private void ClearColour(RenderTexture rt, Color c)
        {
            GetDimensions(out int width, out int height);
            int kernelHandle = computeShader.FindKernel("ClearColour");
            computeShader.SetVector("ClearColour", c);
            computeShader.SetTexture(kernelHandle, "OutputTexture", rt);
            computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);
        }

        /// <summary>
        /// Combines the previous and new ocean maps into the blended map with the MaxTexture
        /// kernel. It runs after every change to either input so the material's _OceanMap stays
        /// current.
        /// </summary>
        private void BlendOceanTextures()
        {
            GetDimensions(out int width, out int height);
            int maxHandle = computeShader.FindKernel("MaxTexture");
            computeShader.SetTexture(maxHandle, "InputTextureRead", oceanMapPrevious);
            computeShader.SetTexture(maxHandle, "InputTextureRead2", oceanMapNew);
            computeShader.SetTexture(maxHandle, "OutputTexture", oceanMapBlended);
            computeShader.Dispatch(maxHandle, width / 8, height / 8, 1);
        }

        /// <summary>
        /// Adds five markers to a mission around a random offset. Each lies within 0.2 × MaxRadius
        /// of that offset on the tangent plane and is pushed out to distance 5. Sizes shrink by
        /// 0.75 each step: MaxRadius 1 gives 2, 1.5, 1.125, about 0.84 and about 0.63.
        /// </summary>
        private void CreateSplatsFromRegion(Model.Region region, WorldMapMission worldMapMission)
        {
            // Looks up the render data entry that belongs to this mission.
            var renderData = missionRenderDataList.Find(d => d.MapMission == worldMapMission);
            var offset = Random.insideUnitCircle.normalized * renderData.MaxRadius / 64;
            var normal = worldMapMission.transform.position.normalized;

            for (var i = 0; i < 5; i++)
            {
                var r = Random.insideUnitCircle * renderData.MaxRadius * 0.2f;
                var rr = offset + r;
                // Tangent axes come from the mission's surface normal. If that normal is parallel
                // to Vector3.up, both axes are zero and every marker lands on the mission's own
                // position.
                var forward = Vector3.Cross(normal, Vector3.up);
                var right = -Vector3.Cross(normal, forward);
                var pos = worldMapMission.transform.position;
                pos += forward * rr.x + right * rr.y;
                pos = pos.normalized * 5;
                worldMapMission.CreateRenderMarkers(pos, renderData.MaxRadius * Mathf.Pow(0.75f, i) * 2);
            }
        }

        private void SetupRegionIndices(RenderTexture indexRT, RenderTexture heightRT, GraphicsBuffer origins)
        {
        }

        /// <summary>
        /// Sets the radius, origin, index and water level, then runs DrawSubregion over the full
        /// grid into the given index and height targets.
        /// </summary>
        private void DrawCircularSubregion(RenderTexture indexRT, RenderTexture heightRT, Vector2Int origin, float radius, byte index)
        {
            GetDimensions(out int width, out int height);

            int kernelHandle = computeShader.FindKernel("DrawSubregion");
            computeShader.SetInt("width", width);
            computeShader.SetInt("height", height);
            computeShader.SetFloat("radius", radius);
            computeShader.SetFloat("waterLevel", waterLevel);
            Debug.Log($"Running compute shader with origin = {origin}");
            computeShader.SetVector("origin", new Vector2(origin.x, origin.y));

            computeShader.SetTexture(kernelHandle, "BaseNoise", baseNoise);
            computeShader.SetTexture(kernelHandle, "HeightTexture", heightRT);
            computeShader.SetTexture(kernelHandle, "IndexTexture", indexRT);
            computeShader.SetInt("index", index);

            computeShader.Dispatch(kernelHandle, width / 8, height / 8, 1);
        }

        /// <summary>
        /// Linear search by MapIndex; returns null when no entry has that index, including 0 for
        /// the first 255 missions.
        /// </summary>
        public WorldMapMission GetMissionFromIndex(int index)
        {
            foreach (var md in missionRenderDataList)
            {
                if (md.MapIndex == index)
                {
                    return md.MapMission;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on the mission's MissionData.mission and returns the first hit, or -1 when none
        /// matches.
        /// </summary>
        public int GetIndexFromMission(Model.Mission mission)
        {
            foreach (var md in missionRenderDataList)
            {
                if (md.MapMission.MissionData.mission == mission)
                {
                    return md.MapIndex;
                }
            }

            return -1;
        }

        private void GetDimensions(out int width, out int height)
        {
            switch (resolution)
            {
                case WideResolution.Res1024:
                    width = 1024;
                    height = 512;
                    break;
                case WideResolution.Res2048:
                    width = 2048;
                    height = 1024;
                    break;
                // Res4096, and any other value, falls through to the largest size.
                default:
                    width = 4096;
                    height = 2048;
                    break;
            }
        }

        /// <summary>
        /// Releases the RenderTextures this object created with new; temporaries are returned to
        /// the pool where they are used.
        /// </summary>
        private void OnDestroy()
        {
            if (oceanMapPrevious != null)
            {
                oceanMapPrevious.Release();
            }

            if (oceanMapNew != null)
            {
                oceanMapNew.Release();
            }

            if (oceanMapBlended != null)
            {
                oceanMapBlended.Release();
            }

            if (outlineTexture != null)
            {
                outlineTexture.Release();
            }

            if (selectableOutlineTexture != null)
            {
                selectableOutlineTexture.Release();
            }
        }
    }
}
