/*
 * Builds and maintains the monorail track drawn between a pylon and the pylons its model lists as
 * connected, and tells a vehicle which spline pieces to ride between them. Each link is one
 * straight B-spline stored in both pylons' _intermediarySplines. Each pylon also keeps end stubs
 * from its cable point to those straight splines and, for every pair of neighbours, a Bezier curve
 * joining their stubs; these are all rebuilt under _connectionParent whenever a link is added or
 * removed. Placement and height changes rebuild every link from the model, removal tears them
 * down, and tile sync refreshes the recycling beacon. Awake must run before any connection call
 * because it creates the maps and caches _viewBuilding.
 */
using BitCode;
using Controller;
using Controller.Map;
using Dreamteck.Splines;
using Framework;
using Lib;
using Lib.Powers;
using Model.Buildings.Tier2;
using Model.Buildings.Tier3;
using Model.State;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;
using View.Buildings.Interfaces;
using View.Tiles.Gameplay;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;
using ViewBuilding = View.Buildings.ViewBuilding;

namespace View.Buildings
{
    /// <summary>
    /// Works as the view side of a MonorailPylon model reached through
    /// _viewBuilding.UnderlyingBuilding, and draws every connection from each ViewBuilding's
    /// powerCablePoint.
    /// </summary>
    public class ViewMonorailPylon : MonoBehaviour, IExtraSelectionVisuals, ICallOnPlace, ICallOnRemove, ICallOnHeightChange, IUpdateOnTileSync, ICanUseAbility
    {
        [SerializeField]
        private float _splineSize = 0.15f;
        [SerializeField]
        private Color _splineColour = Color.white;

        /// <summary>
        /// Upper bound on how far a straight spline is pulled in from each cable point;
        /// _percentFromPylon caps it as a share of the link length.
        /// </summary>
        [SerializeField]
        private float _distanceFromPylon = 0.1f;
        [SerializeField]
        private float _percentFromPylon = 0.25f;
        [SerializeField]
        private float _tangentLength = 0.5f;

        /// <summary>
        /// Keyed by neighbour pylon; the same SplineComputer instance sits in both pylons' maps for
        /// one link, so removal has to clear both sides.
        /// </summary>
        private Dictionary<ViewMonorailPylon, SplineComputer> _intermediarySplines;
        /// <summary>
        /// End stubs from this pylon's cable point to the start of each straight spline, rebuilt by
        /// RefreshBezierConnections.
        /// </summary>
        private Dictionary<ViewMonorailPylon, SplineComputer> _pylonEndConnections;
        /// <summary>
        /// Curves between two neighbours, keyed by the pair in the order RefreshBezierConnections
        /// visits them, so lookups must try both orders.
        /// </summary>
        private Dictionary<(ViewMonorailPylon, ViewMonorailPylon), SplineComputer> _pylonCurveConnections;
        [SerializeField]
        private Material _railMaterial;

        [SerializeField]
        private Transform _connectionParent;
        public event Action OnRemove;

        [SerializeField]
        private GameObject recyclingBeacon;

        [SerializeField]
        private MonorailVehicle monorailVehiclePrefab;

        private void Awake()
        {
            _intermediarySplines = new Dictionary<ViewMonorailPylon, SplineComputer>();
            _pylonEndConnections = new Dictionary<ViewMonorailPylon, SplineComputer>();
            _pylonCurveConnections = new Dictionary<(ViewMonorailPylon, ViewMonorailPylon), SplineComputer>();
            _viewBuilding = GetComponent<ViewBuilding>();
            _lineRenderers = new List<LineRenderer>();
        }

        /// <summary>
        /// Returns early only when both sides already hold the link. Otherwise it builds one
        /// straight spline, meshes it with no parent so it survives the stub rebuilds, and then
        /// refreshes both pylons so their stubs and curves include the new neighbour.
        /// </summary>
        public void AddConnection(ViewMonorailPylon pylon)
        {
            if (IsConnected(this, pylon)) return;

            Vector3 pos1 = Vector3.zero, pos2 = Vector3.zero;
            GetStraightSplinePositions(_viewBuilding.powerCablePoint.position, pylon._viewBuilding.powerCablePoint.position, ref pos1, ref pos2);
            SplineComputer spline = CreateSplineFromPositions(new[] { pos1, pos2 });

            if (!_intermediarySplines.ContainsKey(pylon))
                _intermediarySplines.Add(pylon, spline);
            if (!pylon._intermediarySplines.ContainsKey(this))
                pylon._intermediarySplines.Add(this, spline);

            CreateMonorailMeshForSpline(spline, null);

            pylon.RefreshBezierConnections();
            RefreshBezierConnections();
        }

        /// <summary>
        /// Returns the splines in riding order: the stub or curve that leads into the link toward
        /// to, then the straight spline itself. A null from means the vehicle starts at this pylon,
        /// so the end stub is used. The dictionary indexers throw if to is not a current neighbour.
        /// </summary>
        public SplineComputer[] GetSplinePathing(ViewMonorailPylon from, ViewMonorailPylon to)
        {
            if (from == null && to == null) {
                Debug.LogWarning("Tried to get a spline path with no from nor to. This would be empty.");
                return null;
            }

            List<SplineComputer> path = new List<SplineComputer>();

            if (from == null) {
                // The Unity bool test skips a stub whose object has already been destroyed.
                if(_pylonEndConnections[to]) path.Add(_pylonEndConnections[to]);
            } else if (_pylonCurveConnections.ContainsKey((from, to))) {
                path.Add(_pylonCurveConnections[(from, to)]);
            } else if (_pylonCurveConnections.ContainsKey((to, from))) {
                path.Add(_pylonCurveConnections[(to, from)]);
            }

            path.Add(_intermediarySplines[to]);

            return path.ToArray();
        }

        private void GetStraightSplinePositions(Vector3 pylon1Node, Vector3 pylon2Node, ref Vector3 pos1, ref Vector3 pos2)
        {
            Vector3 node1 = pylon1Node;
            Vector3 node2 = pylon2Node;
            Vector3 direction = node2 - node1;

            // The inset is the smaller of a share of the length and a fixed cap, so short links
            // are not pulled in past their middle. Example: nodes 10 apart, 0.25 and 0.1 give
            // min(2.5, 0.1) = 0.1, so each end moves 0.1 toward the other pylon.
            float distance = Mathf.Min(direction.magnitude * _percentFromPylon, _distanceFromPylon);

            pos1 = node1 + direction.normalized * distance;
            pos2 = node2 - direction.normalized * distance;
        }

        private bool IsConnected(ViewMonorailPylon pylon1, ViewMonorailPylon pylon2)
        {
            return pylon1._intermediarySplines.ContainsKey(pylon2) && pylon2._intermediarySplines.ContainsKey(pylon1);
        }

        private void RefreshBezierConnections()
        {
            // Everything built here is parented under _connectionParent, so clearing it first
            // drops the old stubs, curves, meshes and vines; the straight splines are unparented
            // and are kept.
            _connectionParent.DestroyChildren();

            ViewMonorailPylon[] intermediaries = _intermediarySplines.GetKeys();
            _pylonEndConnections = new();
            _pylonCurveConnections = new();

            foreach (var intermediary in intermediaries) {
                Vector3 pos1 = Vector3.zero, pos2 = Vector3.zero;
                GetStraightSplinePositions(_viewBuilding.powerCablePoint.position, intermediary._viewBuilding.powerCablePoint.position, ref pos1, ref pos2);
                // The stub ends at pos1, the same point where the straight spline to this
                // neighbour begins, so the two join.
                SplineComputer spline = CreateSplineFromPositions(new[] { _viewBuilding.powerCablePoint.position, pos1 });
                CreateVinesBetweenPositions(_viewBuilding.powerCablePoint.position, intermediary._viewBuilding.powerCablePoint.position);
                
                spline.transform.SetParent(_connectionParent);
                _pylonEndConnections.Add(intermediary, spline);

                // With a single neighbour the pylon is a dead end, so the stub itself gets a mesh.
                // With more neighbours the curves are meshed instead and the stubs are kept only
                // for pathing.
                if(intermediaries.Length == 1)
                    CreateMonorailMeshForSpline(spline, _connectionParent);
            }

            if (intermediaries.Length > 1) {
                // Visits each unordered pair of neighbours once; i < j fixes the key order stored
                // in _pylonCurveConnections.
                for (int i = 0; i < intermediaries.Length - 1; i++) {
                    for (int j = i + 1; j < intermediaries.Length; j++) {
                        SplineComputer spline = CreateBezierFromPositions(intermediaries[i]._viewBuilding.powerCablePoint.position, intermediaries[j]._viewBuilding.powerCablePoint.position);
                        // Vines between two neighbours are drawn only when their models are linked
                        // to each other, but the curve is built for every pair.
                        if (((MonorailPylon)intermediaries[i]._viewBuilding.UnderlyingBuilding).connectedPylons.Contains((MonorailPylon)intermediaries[j]._viewBuilding.UnderlyingBuilding))
                            CreateVinesBetweenPositions(intermediaries[i]._viewBuilding.powerCablePoint.position, intermediaries[j]._viewBuilding.powerCablePoint.position);

                        CreateMonorailMeshForSpline(spline, _connectionParent);
                        if (!_pylonCurveConnections.ContainsKey((intermediaries[i], intermediaries[j])))
                            _pylonCurveConnections.Add((intermediaries[i], intermediaries[j]), spline);
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the shared straight spline and every spline user subscribed to it, which
        /// includes the meshes CreateMonorailMeshForSpline attached, and then rebuilds only the
        /// other pylon's stubs and curves.
        /// </summary>
        private void RemoveConnection(ViewMonorailPylon pylon)
        {
            if (!IsConnected(this, pylon)) return;

            if (_intermediarySplines[pylon] != null) {
                foreach (var user in _intermediarySplines[pylon].GetSubscribers()) {
                    user.gameObject.SmartDestroy();
                }
                _intermediarySplines[pylon].gameObject.SmartDestroy();
                _intermediarySplines.Remove(pylon);
                if (pylon._intermediarySplines.ContainsKey(this))
                    pylon._intermediarySplines.Remove(this);

                pylon.RefreshBezierConnections();
            }
        }

        public void RemoveAllConnections()
        {
            // Takes the keys as an array first so RemoveConnection can change the dictionary
            // during the loop.
            var conns = _intermediarySplines.GetKeys();
            foreach (var conn in conns) {
                RemoveConnection(conn);
            }
        }

        private void CreateVinesBetweenPositions(Vector3 pos1, Vector3 pos2)
        {
            //disable vines if the climate state doesn't allow it
            ClimateState climateState = GameController.Instance.GameState.climateState;
            if (!climateState.ClimateBlackboard.GetValue("VinesOnMonorail"))
            {
                return;
            }
            
            //move 0.1 down from the building
            pos1 = pos1.PlusY(-0.1f);
            pos2 = pos2.PlusY(-0.1f);

            //fix the order of the positions
            bool swap = (pos1.magnitude < pos2.magnitude);
            Vector3 first = swap ? pos1 : pos2;
            Vector3 second = swap ? pos2 : pos1;
            pos1 = first;
            pos2 = second;

            //set the seed based on append 2 magnitudes, this means that each powerline has
            //a deterministic root state
            System.Random random = new System.Random(Mathf.RoundToInt(pos1.magnitude + pos2.magnitude));

            //choose a path forwards by decreasing the distance and placing new root nodes
            //this pseudo-dynamically picks a root amount to each path between nodes

            List<Tuple<Vector3, Vector3>> roots = new();

            // Splits the span into segments. Example: a span of 12 with a first step of 4 leaves
            // 8, a second step of 5 leaves 3, which ends the loop, and a final segment of 3 runs
            // to pos2.
            float distance = Vector3.Distance(pos1, pos2);
            Vector3 dir = (pos2 - pos1).normalized;
            Vector3 current = pos1;
            // Caps the loop at 20 segments.
            int infLoop = 20;

            while (distance > 5f)
            {
                float subset = random.Range(3, 7);

                distance -= subset;

                roots.Add(new Tuple<Vector3, Vector3>(current, current + dir * subset));
                current = current + dir * subset;
                
                infLoop--;
                if (infLoop <= 0)
                {
                    Debug.LogError("Stopped infinite loop in monorail vine spawning");
                    break;
                }
            }

            roots.Add(new Tuple<Vector3, Vector3>(current, pos2));

            foreach (var root in roots)
            {
                LineRenderer renderer = Instantiate(vineRendererPrefab, _connectionParent);
                renderer.useWorldSpace = true;

                float totalDist = Vector3.Distance(root.Item1, root.Item2);
                // Asks for a rope 0.5 longer than the straight distance so that the vine sags,
                // sampled into 50 points.
                Vector3[] points = MathUtils.CalculateCatenaryPoints(
                    root.Item1,
                    root.Item2,
                    totalDist + 0.5f,
                    50
                );

                renderer.positionCount = points.Length;
                for (int i = 0; i < points.Length; i++)
                {
                    if (i + 1 < points.Length)
                        Debug.DrawLine(points[i], points[i + 1], Color.red, 10);

                    renderer.SetPosition(i, points[i]);
                }
            }
        }

        private SplineComputer CreateBezierFromPositions(Vector3 pos1, Vector3 pos2)
        {
            GameObject manualBezier = new GameObject("MonorailCurve");
            manualBezier.transform.SetParent(_connectionParent);
            SplineComputer splineComputer = manualBezier.AddComponent<SplineComputer>();
            
            splineComputer.space = SplineComputer.Space.World;
            splineComputer.type = Spline.Type.Bezier;

            Vector3 p1 = Vector3.zero, p2 = Vector3.zero, p3 = Vector3.zero;
            // p1 and p2 are the inset points next to this pylon on the lines toward each
            // neighbour, which are the ends of the two stubs; p3 is overwritten and never used.
            GetStraightSplinePositions(_viewBuilding.powerCablePoint.position, pos1, ref p1, ref p3);
            GetStraightSplinePositions(_viewBuilding.powerCablePoint.position, pos2, ref p2, ref p3);

            SplinePoint cp1 = new SplinePoint {
                position = p1,
                size = _splineSize,
                color = _splineColour,
                normal = Vector3.up,
                tangent = _viewBuilding.powerCablePoint.position,
                tangent2 = _viewBuilding.powerCablePoint.position,
            };
            SplinePoint cp2 = new SplinePoint {
                position = p2,
                size = _splineSize,
                color = _splineColour,
                normal = Vector3.up,
                tangent = _viewBuilding.powerCablePoint.position,
                tangent2 = _viewBuilding.powerCablePoint.position,
            };

            splineComputer.SetPoints(new[] { cp1, cp2 }, SplineComputer.Space.World);

            return splineComputer;
        }

        private SplineComputer CreateSplineFromPositions(Vector3[] positions)
        {
            // The spline is created without a parent; callers parent it where needed.
            GameObject manualSpline = new GameObject("Monorail");
            SplineComputer splineComputer = manualSpline.AddComponent<SplineComputer>();
            
            splineComputer.space = SplineComputer.Space.World;
            splineComputer.type = Spline.Type.BSpline;
            splineComputer.sampleRate = 2;

            List<SplinePoint> points = new List<SplinePoint>();
            foreach (var position in positions) {
                SplinePoint cp1 = new SplinePoint {
                    position = position,
                    size = _splineSize,
                    color = _splineColour,
                    normal = Vector3.up,
                };
                points.Add(cp1);
            }

            splineComputer.SetPoints(points.ToArray(), SplineComputer.Space.World);

            return splineComputer;
        }

        private void CreateMonorailMeshForSpline(SplineComputer spline, Transform parent)
        {
            GameObject tube1 = new GameObject("tube1");
            TubeGenerator tubeGen1 = tube1.AddComponent<TubeGenerator>();
            GameObject tube2 = new GameObject("tube2");
            TubeGenerator tubeGen2 = tube2.AddComponent<TubeGenerator>();

            tubeGen1.sides = tubeGen2.sides = 4;
            tubeGen1.capMode = tubeGen2.capMode = TubeGenerator.CapMethod.Round;
            tubeGen1.spline = tubeGen2.spline = spline;
            // Two four-sided tubes are offset sideways by ±0.65 of the spline size, giving two
            // rails either side of the centre path.
            tubeGen1.offset = new Vector3(_splineSize * 0.65f, 0, 0); //move each tube in opposite directions
            tubeGen2.offset = new Vector3(-_splineSize * 0.65f, 0, 0);
            tubeGen1.size = tubeGen2.size = 0.5f;

            tubeGen1.GetComponent<MeshRenderer>().sharedMaterial = _railMaterial;
            tubeGen2.GetComponent<MeshRenderer>().sharedMaterial = _railMaterial;

            GameObject path = new GameObject("path");
            PathGenerator pathGenerator = path.AddComponent<PathGenerator>();

            // The path shape curve is 0 at both ends and −0.05 at its midpoint.
            AnimationCurve curve = new AnimationCurve();
            curve.AddKey(0, 0);
            curve.AddKey(0.5f, -0.05f);
            curve.AddKey(1, 0);

            pathGenerator.spline = spline;
            pathGenerator.useShapeCurve = true;
            pathGenerator.shape = curve;
            pathGenerator.slices = 4;
            
            pathGenerator.GetComponent<MeshRenderer>().sharedMaterial = _railMaterial;

            // A null parent leaves the meshes at the scene root; RemoveConnection later finds them
            // as subscribers of the spline.
            tube1.transform.SetParent(parent);
            tube2.transform.SetParent(parent);
            path.transform.SetParent(parent);
        }

        /// <summary>
        /// Holds the highlight lines from ShowExtraHighlights until HideExtraHighlights destroys
        /// them.
        /// </summary>
        private List<LineRenderer> _lineRenderers;

        [SerializeField]
        private LineRenderer vineRendererPrefab;
        [SerializeField]
        private LineRenderer highlightLineRendererPrefab;
        public ViewBuilding _viewBuilding;

        /// <summary>
        /// Draws one highlight line from this pylon to each other pylon its model reports in range,
        /// looking up each one's view through the map tile at its coordinates.
        /// </summary>
        public void ShowExtraHighlights()
        {
            MonorailPylon monorailPylon = (MonorailPylon)_viewBuilding.UnderlyingBuilding;

            _lineRenderers = new List<LineRenderer>();

            foreach (var pylon in monorailPylon.GetOtherMonorailPylonsInRange()) {
                if (pylon == monorailPylon) continue;
                ViewBuilding viewBuilding = MapController.Instance.GetViewBuildingAt(MapController.Instance.GetGameplayTile(pylon.x, pylon.z));
                var renderer = GameObject.Instantiate(highlightLineRendererPrefab);
                renderer.positionCount = 2;
                renderer.useWorldSpace = true;
                renderer.SetPosition(0, _viewBuilding.powerCablePoint.position);
                renderer.SetPosition(1, viewBuilding.powerCablePoint.position);
                _lineRenderers.Add(renderer);
                Debug.DrawLine(_viewBuilding.powerCablePoint.position, viewBuilding.powerCablePoint.position, Color.green, 10);
            }
        }

        
        public void HideExtraHighlights()
        {
            foreach (var line in _lineRenderers) {
                Destroy(line.gameObject);
            }
            _lineRenderers = new List<LineRenderer>();
        }

        /// <summary>
        /// When loading from a save the map may not be ready to look up neighbours yet, so
        /// connections are rebuilt later from a coroutine; the beacon is updated at once in both
        /// cases.
        /// </summary>
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            if (isLoadingFromSave) {
                StartCoroutine(WaitTillInitialized());
            } else {
                RefreshConnections();
            }
            
            UpdateBeacon();
        }

        private IEnumerator<WaitForSeconds> WaitTillInitialized()
        {
            // Polls every 0.5 seconds until MapController exists and reports Initialized.
            while (MapController.Instance == null || !MapController.Instance.Initialized) {
                yield return new WaitForSeconds(0.5f);
            }
            RefreshConnections();
        }

        public void RemoveBuilding()
        {
            // Subscribers are notified before the connections are torn down.
            OnRemove?.Invoke();

            RemoveAllConnections();
        }

        /// <summary>
        /// A height change moves the cable points, so every link is rebuilt; the height value is
        /// not used.
        /// </summary>
        public void RefreshHeight(float height)
        {
            RefreshConnections();
        }

        /// <summary>
        /// Tears down every link and re-adds one for each model neighbour that has a view building
        /// on its tile. Any exception is logged and swallowed, so a failure partway leaves only the
        /// links rebuilt so far.
        /// </summary>
        public void RefreshConnections()
        {
            try {
                RemoveAllConnections();

                foreach (var pylon in ((MonorailPylon)_viewBuilding.UnderlyingBuilding).connectedPylons) {
                    ViewBuilding viewBuilding = MapController.Instance.GetViewBuildingAt(MapController.Instance.GetGameplayTile(pylon.x, pylon.z));
                    if (viewBuilding) {
                        AddConnection(viewBuilding.GetComponent<ViewMonorailPylon>());
                    }
                }
            }
            catch (Exception e) {
                Debug.LogError(e);
            }
        }

        public void UpdateBeacon() {
            if (recyclingBeacon) recyclingBeacon.SetActive(ShouldRecycle);
        }

        /// <summary>
        /// False outside play mode or before _viewBuilding is set, so the beacon stays hidden then.
        /// </summary>
        public bool ShouldRecycle =>
            Application.isPlaying
            && _viewBuilding != null
            && RecyclingBeacon.HasRecyclingBeaconAtCoords(_viewBuilding.X, _viewBuilding.Z);


        public void PrintConnections()
        {
            foreach (var pylon in ((MonorailPylon)_viewBuilding.UnderlyingBuilding).connectedPylons) {
                print(pylon);
            }
        }

        public void UpdateOnTileSync(GameplayTile gameplayTile)
        {
            UpdateBeacon();
        }

        public bool CanSelectAbility()
        {
            return true;
        }

        public bool CanUseAbility()
        {
            return true;
        }

        public void CreateAndMoveVehicleAlongPath(List<MonorailPylon> path, Action<MonorailVehicle, MonorailPylon, object> onArrive, object infoObject)
        {
            // The vehicle is spawned at this pylon's cable point.
            MonorailVehicle vehicle = GameObject.Instantiate(monorailVehiclePrefab, _viewBuilding.powerCablePoint.position, Quaternion.identity);

            // Tutorial recording mode passes 10 as the last argument to MoveAlongPath; every other
            // mode passes 0.
            if (GameController.LoadMode == LoadMode.TutorialVideoRecording)
            {
                vehicle.MoveAlongPath(path, infoObject, onArrive, 10);
            } else {
                vehicle.MoveAlongPath(path, infoObject, onArrive, 0);
            }
        }
    }
}
