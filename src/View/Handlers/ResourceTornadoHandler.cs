/*
 * Animates streams of small objects flying along curved DOTween paths between a point projected
 * from a UI anchor and positions in the world, with sounds and score pings on arrival. Each public
 * Send method starts a coroutine that spawns perFrame objects per batch for count batches, waiting
 * between batches. Every object follows a one-second Catmull-Rom path with OutSine easing, built
 * by one of the Generate methods. Leaves come from three prefab pools that are built in Awake,
 * grown by 32 when empty and refilled in each tween's completion callback; climate pips are
 * instantiated and destroyed instead. Several Send methods return at once in tutorial video
 * recording mode.
 */
using BitCode.Pooling;
using Controller;
using Data;
using DG.Tweening;
using Lib;
using Lib.Debug;
using DebugUtils = Lib.Debug.DebugUtils;
using Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using SoundManager;
using UnityEngine;
using Utils;
using View.Audio;
using View.Effects;
using View.Handlers.Selection;

namespace View.Handlers {
    public class ResourceTornadoHandler : MonoSingleton<ResourceTornadoHandler> {
        /// <summary>
        /// UI transform whose position is treated as a screen coordinate and projected into the
        /// world as the leaves' start or end point.
        /// </summary>
        [SerializeField] public Transform resourceOriginOnUi;
        [SerializeField] private Transform climateOnUi;

        [SerializeField] private GameObject tempUpPrefab;
        [SerializeField] private GameObject tempDownPrefab;
        [SerializeField] private GameObject humUpPrefab;
        [SerializeField] private GameObject humDownPrefab;

        [SerializeField] private RotatingFlyingObject leafUp;
        [SerializeField] private RotatingFlyingObject leafDown;
        [SerializeField] private RotatingFlyingObject leafRecycle;

        /// <summary>
        /// The currency-up and recycle pools start at 512 leaves, and the currency-down pool starts
        /// at 256.
        /// </summary>
        private int bigPoolSize = 512;
        private int smallPoolSize = 256;
        private int poolGrowthSize = 32;

        AutoComponentPrefabPool<RotatingFlyingObject> leafCurrencyUpPool;
        AutoComponentPrefabPool<RotatingFlyingObject> leafCurrencyDownPool;
        AutoComponentPrefabPool<RotatingFlyingObject> leafRecyclePool;
        GameObject leafPoolHolder;

        /// <summary>
        /// Camera used for arch heights in path generation, chosen once in Start.
        /// </summary>
        Camera cam;

        /// <summary>
        /// Pools are built in Awake so they already exist when another object's Start sends
        /// resources.
        /// </summary>
        public override void Awake() {
            base.Awake();
            BuildLeafPools();
        }

        void Start() {
            // In the main scene the camera controller's camera is preferred; elsewhere the
            // main-tagged camera is used.
            if (SceneReferences.Instance.IsCurrentSceneMain && CameraController.Instance) {
                cam = CameraController.Instance.MainCamera;
            } else {
                cam = Camera.main;
            }
        }

        public void SendConstructionResourcesToPoint(Vector3 target) {
            ScriptableObjectSingleton<AudioHolder>.Instance.leafTornadoSound.Play();
            // 16 batches of 12 give 192 leaves, one batch about every 1/24 second, so spawning
            // spans roughly two thirds of a second.
            StartCoroutine(CreateFlyingObjsToBuilding(16, 12, 1 / 24f, target));
        }

        public void SendResourceBackToCurrencyPoint(Vector3 origin, Vector3 buildingPoint) {
            // Don't do the footages
            if(GameController.LoadMode == LoadMode.TutorialVideoRecording) {
                return;
            }
            // Only 5 leaves are sent, one per batch.
            StartCoroutine(CreateFlyingObjsBackToCurrencyPoint(5, 1, 1 / 24f, origin, buildingPoint));
        }

        public void SendPipsToClimatePoint(Vector3 origin, Vector3 buildingPoint, ClimateImpact climateChange) {
            // Don't do the footages
            if(GameController.LoadMode == LoadMode.TutorialVideoRecording) {
                return;
            }
            DebugUtils.FootageCaptureEnabled();
        }

        public void SendResourceBackToCurrencyPointLots(Vector3 origin, Vector3 archPoint) {
            // Don't do the footages
            if(GameController.LoadMode == LoadMode.TutorialVideoRecording) {
                return;
            }
            // Same flight back to the UI point as above, but with 16 batches of 12, or 192 leaves;
            // archPoint fills the building-point parameter.
            StartCoroutine(CreateFlyingObjsBackToCurrencyPoint(16, 12, 1 / 24f, origin,
                archPoint));
        }

        public void SendResourceFromCurrencyPointLots(Vector3 target, Vector3 archPoint) {
            // Don't do the footages
            if(GameController.LoadMode == LoadMode.TutorialVideoRecording) {
                return;
            }
            // 192 leaves start at the UI origin and end at the target, with the middle of the path
            // shaped by the arch point.
            StartCoroutine(CreateFlyingObjsFromCurrencyPoint(16, 12, 1 / 24f, target,
                archPoint));
        }

        public void SendResourcesFromAtoB(Vector3 start, Vector3 end, float beforeStartDelay = 0, bool playSound = false) {
            // 8 batches of 4 give 32 leaves; the Lots variant below sends 12 batches of 8, or 96
            // leaves.
            StartCoroutine(CreateFlyingObjsFromAtoB(8, 4, 1 / 24f, start, end, beforeStartDelay, playSound));
        }

        public void SendResourcesFromAtoBLots(Vector3 start, Vector3 end, float beforeStartDelay = 0, bool playSound = false) {
            StartCoroutine(CreateFlyingObjsFromAtoB(12, 8, 1 / 24f, start, end, beforeStartDelay, playSound));
        }

        private void BuildLeafPools() {
            // Each pool receives the prefab, SetEditorParent and ResetRotatable as callbacks, and
            // its starting size; ResetRotatable calls Reset on the leaf.
            leafCurrencyUpPool = new AutoComponentPrefabPool<RotatingFlyingObject>(leafUp, SetEditorParent,
                ResetRotatable, bigPoolSize);
            leafCurrencyDownPool = new AutoComponentPrefabPool<RotatingFlyingObject>(leafDown, SetEditorParent,
                ResetRotatable, smallPoolSize);
            leafRecyclePool = new AutoComponentPrefabPool<RotatingFlyingObject>(leafRecycle, SetEditorParent,
                ResetRotatable, bigPoolSize);
        }

        private void SetEditorParent(RotatingFlyingObject leaf) {
        }

        private void ResetRotatable(RotatingFlyingObject leaf) {
            leaf.Reset();
        }

        private IEnumerator CreateFlyingObjsToBuilding(int count, int perFrame, float delay, Vector3 target) {
            var originPoint = GetResourceOriginPoint();

            // The path is computed once for the whole burst, so every leaf follows the same curve
            // from the same UI point.
            var pathToBuilding = GeneratePathToTargetBuilding(target);
            // Play the sound once
            ScriptableObjectSingleton<AudioHolder>.Instance.leafTornadoSound.Play();

            for (var i = 0; i < count; i++) {
                for (var j = 0; j < perFrame; j++) {
                    // An exception while spawning or tweening one leaf is caught, so only that
                    // leaf is skipped and the burst goes on.
                    try {
                        // Topping up before each Get keeps the pool from running dry when bursts
                        // overlap; two construction sends in flight can need up to 384 leaves from
                        // a pool that starts at 256.
                        GrowLeafPoolIfEmpty(leafCurrencyDownPool);
                        var gO = leafCurrencyDownPool.Get();

                        gO.transform.position = originPoint;

                        // DOPath arguments are a one-second duration, Catmull-Rom smoothing
                        // through the waypoints, full 3D movement, a path resolution of 10, and a
                        // color that only tints the editor path gizmo.
                        gO.transform
                            .DOPath(pathToBuilding, 1f, PathType.CatmullRom, PathMode.Full3D,
                                10, Color.green)
                            .SetEase(Ease.OutSine).OnComplete(() => {
                                // Each closure captures its own gO because the variable is
                                // declared inside the loop, so every leaf returns itself to the
                                // pool.
                                leafCurrencyDownPool.Return(gO);
                            });
                    }
                    catch (Exception) {
                    }
                }

                yield return new WaitForSeconds(delay);
            }
        }

        private IEnumerator CreateFlyingObjsBackToCurrencyPoint(int count, int perFrame, float delay, Vector3 origin,
            Vector3 buildingPoint) {
            // Leaves start at the world origin passed in and fly to the UI point, all sharing one
            // path.
            var pathToCurrencyHolder = GeneratePathToCurrencyHolder(origin, buildingPoint);

            for (var i = 0; i < count; i++) {
                for (var j = 0; j < perFrame; j++) {
                    try {
                        GrowLeafPoolIfEmpty(leafCurrencyUpPool);
                        var gO = leafCurrencyUpPool.Get();

                        gO.transform.position = origin;

                        gO.transform
                            .DOPath(pathToCurrencyHolder, 1f, PathType.CatmullRom, PathMode.Full3D,
                                10, Color.yellow)
                            .SetEase(Ease.OutSine).OnComplete(() => {
                                // Every arriving leaf pings the score display once, so five leaves
                                // give five pings.
                                MonoSingleton<ScorePinger>.Instance.Ping();
                                leafCurrencyUpPool.Return(gO);
                            });
                    }
                    catch (Exception) {
                    }
                }

                yield return new WaitForSeconds(delay);
            }
        }

        private IEnumerator CreateFlyingObjsFromCurrencyPoint(int count, int perFrame, float delay, Vector3 target,
            Vector3 archPoint) {
            var originPoint = GetResourceOriginPoint();

            // archPoint bends only the middle of the path; the interior waypoints lie between it
            // and the target.
            var pathWithArch = GenerateToPointWithArch(target, archPoint);
            // Play the sound once
            ScriptableObjectSingleton<AudioHolder>.Instance.leafTornadoSound.Play();

            for (var i = 0; i < count; i++) {
                for (var j = 0; j < perFrame; j++) {
                    try {
                        GrowLeafPoolIfEmpty(leafCurrencyUpPool);
                        var gO = leafCurrencyUpPool.Get();
                        gO.transform.position = originPoint;
                        gO.transform
                            .DOPath(pathWithArch, 1f, PathType.CatmullRom, PathMode.Full3D,
                                10, Color.yellow)
                            .SetEase(Ease.OutSine).OnComplete(() => {
                                MonoSingleton<ScorePinger>.Instance.Ping();
                                leafCurrencyUpPool.Return(gO);
                            });
                    }
                    catch (Exception) {
                    }
                }

                yield return new WaitForSeconds(delay);
            }
        }

        /// <summary>
        /// Unlike the leaf bursts, this coroutine waits delay before the first batch and
        /// timeBetween between batches.
        /// </summary>
        private IEnumerator CreateFlyingObjsToClimatePoint(int count, int perFrame, float delay, float timeBetween,
            Vector3 origin, Vector3 buildingPoint, Vector2 climateChange) {
            yield return new WaitForSeconds(delay);
            for (var i = 0; i < count; i++) {
                for (var j = 0; j < perFrame; j++) {
                    try {
                        GameObject prefabToInstantiate;
                        // Humidity (x) takes precedence over temperature (y): (-1, 2) picks the
                        // humidity-down prefab, and (0, 0) falls through to temperature-up.
                        if (climateChange.x < 0) {
                            prefabToInstantiate = humDownPrefab;
                        }
                        else if (climateChange.x > 0) {
                            prefabToInstantiate = humUpPrefab;
                        }
                        else if (climateChange.y < 0) {
                            prefabToInstantiate = tempDownPrefab;
                        }
                        else {
                            prefabToInstantiate = tempUpPrefab;
                        }

                        // Pips are instantiated per object rather than pooled, and are destroyed
                        // on arrival.
                        GameObject gO = Instantiate(prefabToInstantiate);

                        gO.transform.position = origin;

                        // The climate path is rebuilt for each pip, because GeneratePathToClimate
                        // is called inside the loop.
                        gO.transform
                            .DOPath(GeneratePathToClimate(origin, buildingPoint), 1f, PathType.CatmullRom, PathMode.Full3D,
                                10, Color.red)
                            .SetEase(Ease.OutSine).OnComplete(() => {
                                Destroy(gO);
                                // The arrival sound follows the same precedence as the prefab
                                // choice.
                                if (climateChange.x < 0) {
                                    ScriptableObjectSingleton<AudioHolder>.Instance.climatePipDry.Play();

                                }
                                else if (climateChange.x > 0) {
                                    ScriptableObjectSingleton<AudioHolder>.Instance.climatePipWet.Play();
                                }
                                else if (climateChange.y < 0) {
                                    ScriptableObjectSingleton<AudioHolder>.Instance.climatePipCold.Play();
                                }
                                else {
                                    ScriptableObjectSingleton<AudioHolder>.Instance.climatePipHot.Play();
                                }
                            });
                    }
                    catch (Exception) {
                    }
                }

                yield return new WaitForSeconds(timeBetween);
            }
        }

        private IEnumerator CreateFlyingObjsFromAtoB(int count, int perFrame, float delay, Vector3 start, Vector3 end, float beforeStartDelay, bool playSound) {
            // Waits beforeStartDelay first; the tornado sound plays whatever playSound is, since
            // playSound only controls the score ping.
            yield return new WaitForSeconds(beforeStartDelay);
            ScriptableObjectSingleton<AudioHolder>.Instance.leafTornadoSound.Play();

            for (var i = 0; i < count; i++) {
                for (var j = 0; j < perFrame; j++) {
                    try {
                        GrowLeafPoolIfEmpty(leafRecyclePool);
                        var gO = leafRecyclePool.Get();
                        // Each leaf is activated explicitly before it is placed.
                        gO.gameObject.SetActive(true);
                        gO.transform.position = start;

                        var path = new List<Vector3>();
                        path.Add(start);
                        // The middle waypoint is the midpoint raised 3 units: start (0,0,0) and
                        // end (10,0,0) give (5,3,0).
                        path.Add((start + end) / 2.0f + new Vector3(0, 3f, 0));
                        path.Add(end);

                        gO.transform
                            .DOPath(path.ToArray(), 1, PathType.CatmullRom, PathMode.Full3D, 10, Color.blue)
                            .SetEase(Ease.OutSine).OnComplete(() => {
                                if (playSound) MonoSingleton<ScorePinger>.Instance.Ping();
                                leafRecyclePool.Return(gO);
                            });
                    }
                    catch (Exception) {
                        print("here");
                    }
                }

                yield return new WaitForSeconds(delay);
            }
        }

        private void GrowLeafPoolIfEmpty(AutoComponentPrefabPool<RotatingFlyingObject> pool) {
            // Growing by poolGrowthSize at a time lets each Get succeed without resizing on every
            // call.
            if (pool.AvailableCount <= 0) {
                pool.Grow(poolGrowthSize);
            }
        }

        public Vector3 GetResourceOriginPoint() {
            // Uses Camera.main rather than cam, and returns Vector3.zero when there is no
            // main-tagged camera.
            var camera = Camera.main;
            if (camera == null) {
                return Vector3.zero;
            }

            // ScreenToWorldPoint reads the anchor's x and y as pixels and its z as distance from
            // the camera; the near clip distance is then added along the camera's forward axis.
            var point = camera.ScreenToWorldPoint(resourceOriginOnUi.position) +
                        (camera.nearClipPlane * camera.transform.forward);
            return point;
        }

        /// <summary>
        /// Applies the same projection as GetResourceOriginPoint, but to the climate anchor.
        /// </summary>
        private Vector3 GetClimatePoint() {
            var camera = Camera.main;
            var point = camera.ScreenToWorldPoint(climateOnUi.position) +
                        (camera.nearClipPlane * camera.transform.forward);
            return point;
        }

        private Vector3[] GeneratePathToTargetBuilding(Vector3 target) {
            // Without a camera there is no path, and an empty array is returned.
            if (cam == null) {
                return Array.Empty<Vector3>();
            }

            var path = new List<Vector3>();
            var originPoint = GetResourceOriginPoint();
            path.Add(originPoint);
            // Arch height scales with camera height: a camera at y 40 lifts the third waypoint by
            // 4 units.
            var archHeight = cam.transform.position.y / 10f;
            // The waypoints are the UI origin, a point a quarter of the way to the target, a point
            // three quarters of the way raised by the arch, and then the target.
            path.Add(Vector3.Lerp(originPoint, target, 0.25f));
            path.Add(Vector3.Lerp(originPoint, target, 0.75f).PlusY(archHeight));
            path.Add(target);

            return path.ToArray();
        }

        private Vector3[] GenerateToPointWithArch(Vector3 target, Vector3 archPoint) {
            var path = new List<Vector3>();
            var originPoint = GetResourceOriginPoint();

            path.Add(originPoint);
            // The interior points lie on the line from archPoint to target at 25% and 75%, with no
            // extra height.
            path.Add(Vector3.Lerp(archPoint, target, 0.25f));
            path.Add(Vector3.Lerp(archPoint, target, 0.75f));
            path.Add(target);

            return path.ToArray();
        }

        private Vector3[] GeneratePathToCurrencyHolder(Vector3 origin, Vector3 buildingPoint) {
            var path = new List<Vector3>();
            var originPoint = GetResourceOriginPoint();
            var archHeight = cam.transform.position.y / 10f;
            // The building point is lifted 3 units and the first interior point is raised by the
            // arch height, so the curve bulges upward on the building side before heading to the
            // UI point.
            buildingPoint = buildingPoint.PlusY(3);
            path.Add(origin);
            path.Add(Vector3.Lerp(buildingPoint, originPoint, 0.25f).PlusY(archHeight));
            path.Add(Vector3.Lerp(buildingPoint, originPoint, 0.75f));
            path.Add(originPoint);

            return path.ToArray();
        }

        /// <summary>
        /// Builds the same path shape as GeneratePathToCurrencyHolder, ending at the climate UI
        /// point instead.
        /// </summary>
        private Vector3[] GeneratePathToClimate(Vector3 origin, Vector3 buildingPoint) {
            var path = new List<Vector3>();
            var climatePoint = GetClimatePoint();
            var archHeight = cam.transform.position.y / 10f;
            buildingPoint = buildingPoint.PlusY(3);
            path.Add(origin);
            path.Add(Vector3.Lerp(buildingPoint, climatePoint, 0.25f).PlusY(archHeight));
            path.Add(Vector3.Lerp(buildingPoint, climatePoint, 0.75f));
            path.Add(climatePoint);

            return path.ToArray();
        }

        /// <summary>
        /// In play mode only, draws the construction path toward the highlighted tile as wire
        /// spheres at each waypoint joined by lines.
        /// </summary>
        void OnDrawGizmosSelected() {
            Gizmos.color = Color.green;
            if (Application.isPlaying && SelectionHandler.Instance) {
                var path = GeneratePathToTargetBuilding(SelectionHandler.Instance.TileHighlight.transform.position);
                for (int i = 1; i < path.Length; i++) {
                    Gizmos.DrawWireSphere(path[i - 1], 0.5f);
                    Gizmos.DrawLine(path[i - 1], path[i]);
                }
                Gizmos.DrawWireSphere(path[path.Length - 1], 0.5f);
            }
        }
    }
}
