/*
 * Manages the region's animals: which types the mission holds, the herds on the map, a grid of
 * path nodes, and a time-sliced table of position reservations that stops animals from claiming
 * the same node at the same time. Start builds these in a coroutine once the map is ready, then
 * restores saved herds. Update shifts the reservation table by one slot each second and advances
 * the herd check timer. New herds come from a three-call pass: StartNewHerdEvaluation,
 * AddTileToHerdEvaluation for each candidate point, then FinishNewHerdEvaluation, which spawns at
 * most one herd. The handler also spawns overhead bird flocks and answers distance and flyer
 * queries.
 */
namespace View.Handlers
{
    using BitCode.Attributes;
    using Config;
    using Controller;
    using Controller.Map;
    using Data;
    using Dreamteck.Splines;
    using Framework;
    using Global;
    using Model;
    using Model.Abilities;
    using Model.Helpers;
    using Model.State;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Utils;
    using Utils.AStar;
    using View.Animals;
    using View.Tiles.Gameplay;
    using View.UiHelpers.AnimalInterface;

    public class AnimalsHandler : MonoSingleton<AnimalsHandler>
    {
        /// <summary>
        /// Resources path used when the mission's flock entry is null.
        /// </summary>
        private const string OverHeadFlockFallback = "Animals/OverheadFlock/GooseV";

        /// <summary>
        /// Keyed by mission; a missing key skips the flock, while a null value falls back to
        /// OverHeadFlockFallback.
        /// </summary>
        public Dictionary<Mission, GameObject> overheadFlockPrefab;
        /// <summary>
        /// Path nodes per tile along each axis; with 4, nodes are 0.25 world units apart.
        /// </summary>
        public int nodesPerTile = 4;
        /// <summary>
        /// Length of one reservation slot in seconds; the slot count and every slot index are
        /// derived from it.
        /// </summary>
        private float _positionReservationTimerTarget = 1f;
        [SerializeField]
        private float overheadHeight;
        private List<Herd> _herds;
        [HideInInspector]
        public PathNode[,] pathNodes;
        /// <summary>
        /// Index i holds the reservations for the slot i slots from now, and index 0 is the current
        /// slot. Each dictionary keeps at most one reservation per animal.
        /// </summary>
        private List<Dictionary<Animal, AnimalPositionReservation>> positionReservations;
        private float _positionReservationTimer;
        public GameObject airPositionReservationPrefab;
        [SerializeField]
        public GameObject sonarScanEffect;
        [ReadOnly(false)]
        public float behaviourOffset = 0.1f;
        [ReadOnly(false)]
        public float airBehaviourOffset = 0.2f;
        private List<AnimalType> _activeAnimals;
        /// <summary>
        /// Herds added per region type. Keys exist only for types found in Start, so lookups for
        /// other types throw.
        /// </summary>
        private Dictionary<AnimalType, int> _activeHerdCount;
        /// <summary>
        /// True from a StartNewHerdEvaluation that found candidate types until the next
        /// FinishNewHerdEvaluation.
        /// </summary>
        private bool _evaluatingNewHerds;
        /// <summary>
        /// Seconds after the last AddHerd before a new herd evaluation may start.
        /// </summary>
        private float _herdCheckTimerTarget = 20.3f;
        private List<GameplayTile> _validNewHerdTiles;
        /// <summary>
        /// Types chosen by StartNewHerdEvaluation: active and below their herd limit.
        /// </summary>
        private List<AnimalType> _animalsToCheck;
        private float _herdCheckTimer;
        [HideInInspector]
        public Dictionary<AnimalType, AnimalConfig> animalsInCurrentRegion;

        /// <summary>
        /// Tile radius of a herd's area; it is also the minimum distance from the map edges for a
        /// herd home.
        /// </summary>
        public int herdRange => AnimalLure.ScanRange;
        public List<AnimalType> ActiveAnimals => _activeAnimals;
        public List<Herd> Herds => _herds;

        /// <summary>
        /// Runs as a coroutine. Update does nothing until positionReservations exists, which
        /// happens only after the map is initialized and the node grid is built.
        /// </summary>
        private IEnumerator Start()
        {
            _herds = new List<Herd>();
            animalsInCurrentRegion = new Dictionary<AnimalType, AnimalConfig>();
            _activeHerdCount = new Dictionary<AnimalType, int>();
            _activeAnimals = new List<AnimalType>();
            // The region's animals: the configs of the types the mission holds, none of them in a herd yet.
            foreach (var animalType in MonoSingleton<CampaignStateManager>.Instance.GameState.MissionData.animalsPresent.Keys)
            {
                if (ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.animalConfigs.TryGetValue(animalType, out var config))
                {
                    animalsInCurrentRegion[animalType] = config;
                    _activeHerdCount[animalType] = 0;
                }
            }

            if (animalsInCurrentRegion.Count < 1)
            {
                Debug.LogWarning("No animals found for current region!");
            }

            yield return new WaitUntil(() => MonoSingleton<MapController>.Instance.Initialized);

            // Nodes cover size minus one tiles per axis. A map of size 33 with 4 nodes per tile
            // gives 128 by 128 nodes, with node (x, z) at (x/4, 0, z/4).
            int nodesPerAxis = (MonoSingleton<MapController>.Instance.MapState.size - 1) * nodesPerTile;
            pathNodes = new PathNode[nodesPerAxis, nodesPerAxis];
            for (int x = 0; x < nodesPerAxis; x++)
            {
                for (int z = 0; z < nodesPerAxis; z++)
                {
                    Vector3 nodePosition = new Vector3((float)x / nodesPerTile, 0f, (float)z / nodesPerTile);
                    pathNodes[x, z] = new PathNode(nodePosition, new Vector2Int(x, z));
                }

                // Yields after each column, so the grid is built over several frames.
                yield return null;
            }

            // 180 seconds of one-second slots gives 180 slots; reservations cannot reach further
            // ahead than that.
            int slotCount = (int)(180f / _positionReservationTimerTarget);
            positionReservations = new List<Dictionary<Animal, AnimalPositionReservation>>();
            for (int i = 0; i < slotCount; i++)
            {
                positionReservations.Add(new Dictionary<Animal, AnimalPositionReservation>());
            }

            ScriptableObjectSingleton<AudioHolder>.Instance.ValidateAnimalAnimationSounds();
            yield return new WaitForSeconds(0.5f);
            LoadSavedHerds();
        }

        /// <summary>
        /// Spawns saved herds once per game state. HasBeenLoaded stops a second call from spawning
        /// them again, and it is set even when there is no herd data.
        /// </summary>
        private void LoadSavedHerds()
        {
            AnimalSerializationState serializationState = MonoSingleton<GameController>.Instance.GameState.animalSerializationState;
            if (serializationState.HasBeenLoaded)
            {
                return;
            }

            if (serializationState.herdData != null)
            {
                foreach (AnimalSerializationState.HerdData herdData in serializationState.herdData)
                {
                    ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.SpawnAnimalHerd(herdData);
                }
            }

            serializationState.HasBeenLoaded = true;
        }

        /// <summary>
        /// Called for each new herd. The type must be a region type or the count increment throws.
        /// Resetting _herdCheckTimer delays the next new-herd evaluation by a full
        /// _herdCheckTimerTarget.
        /// </summary>
        public void AddHerd(Herd herd)
        {
            MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.DiscoverAnimal(herd.AnimalTypeType);
            _herds.Add(herd);
            _activeHerdCount[herd.AnimalTypeType]++;
            _herdCheckTimer = 0f;
        }

        public void RemoveHerdFromList(Herd herd)
        {
            if (_herds.Contains(herd))
            {
                Debug.Log(string.Format("Removing {0} from herd list", herd));
                _herds.Remove(herd);
            }
        }

        /// <summary>
        /// Adds each type once; the goal popup is told only on the first activation.
        /// </summary>
        public void ActivateAnimalType(AnimalType animalType)
        {
            if (!_activeAnimals.Contains(animalType))
            {
                _activeAnimals.Add(animalType);
                MonoSingleton<AnimalGoalPopup>.Instance.SetAnimalTypeAsPresent(animalType);
            }
        }

        private bool HaveHerdOfType(AnimalType animalType)
        {
            foreach (Herd herd in _herds)
            {
                if (herd.AnimalTypeType == animalType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns quietly when called before Start has created the herd list.
        /// </summary>
        public void UpdateAllHerdTerritory()
        {
            if (_herds == null)
            {
                return;
            }

            for (int i = 0; i < _herds.Count; i++)
            {
                _herds[i].CheckForTerritoryUpdate(false);
            }
        }

        private void CreatePathNodes() { }

        private void Update()
        {
            if (!MonoSingleton<MapController>.Instance.Initialized || positionReservations == null)
            {
                return;
            }

            _positionReservationTimer += Time.deltaTime;
            // Each elapsed slot drops slot 0 and appends an empty slot, so every reservation moves
            // one index closer and the count stays 180. A reservation made for slot 5 is at index
            // 4 one second later and is gone after six shifts.
            if (_positionReservationTimer >= _positionReservationTimerTarget)
            {
                positionReservations = new List<Dictionary<Animal, AnimalPositionReservation>>(positionReservations.GetRange(1, positionReservations.Count - 1));
                positionReservations.Add(new Dictionary<Animal, AnimalPositionReservation>());
                _positionReservationTimer = 0f;
            }

            _herdCheckTimer += Time.deltaTime;
        }

        /// <summary>
        /// Reserves points along a spline for each slot the move covers and returns false if any
        /// slot is taken. Slots run from floor(startTime) to ceil(startTime + duration) in slot
        /// lengths. Start 0 and duration 2.5 give slots 0 to 3, evaluated at 0, 1/3, 2/3 and 1 of
        /// the spline. The last slot must stay below the slot count.
        /// </summary>
        public bool ReservePositions(Animal animal, Spline spline, float duration, float startTime = 0)
        {
            int firstSlot = 0;
            if (startTime != 0f)
            {
                firstSlot = Mathf.FloorToInt(startTime / _positionReservationTimerTarget);
            }

            int lastSlot = Mathf.CeilToInt((startTime + duration) / _positionReservationTimerTarget);
            // A zero-length move at time 0 still spans slots 0 and 1.
            if (lastSlot == 0)
            {
                lastSlot = 1;
            }

            List<int> reservedSlots = new List<int>();
            bool blocked = false;
            double slotSpan = lastSlot - firstSlot;
            for (int slot = firstSlot; slot <= lastSlot; slot++)
            {
                double percent = (slot - firstSlot) / slotSpan;
                if (percent > 1d)
                {
                    percent = 1d;
                }

                Vector3 position = spline.EvaluatePosition(percent);
                if (CheckPositionsForOtherReservation(animal, slot, position))
                {
                    reservedSlots.Add(slot);
                }
                else
                {
                    blocked = true;
                    break;
                }

                // Extends the animal's existing entry in this slot when there is one.
                AddNodeReservations(slot, animal, position);
                reservedSlots.Add(slot);
            }

            // On a conflict, the animal's whole entry is removed from each slot already written,
            // including any reservations it held there before this call.
            if (blocked)
            {
                for (int i = 0; i < reservedSlots.Count; i++)
                {
                    if (positionReservations[reservedSlots[i]].ContainsKey(animal))
                    {
                        positionReservations[reservedSlots[i]].Remove(animal);
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like ReservePositions but for a single fixed point; a duration of 0 at time 0
        /// covers only slot 0.
        /// </summary>
        public bool ReservePosition(Animal animal, Vector3 posToReserve, float duration, float startTime = 0)
        {
            int firstSlot = 0;
            if (startTime != 0f)
            {
                firstSlot = Mathf.FloorToInt(startTime / _positionReservationTimerTarget);
            }

            int lastSlot = Mathf.CeilToInt((startTime + duration) / _positionReservationTimerTarget);
            List<int> reservedSlots = new List<int>();
            bool blocked = false;
            for (int slot = firstSlot; slot <= lastSlot; slot++)
            {
                if (CheckPositionsForOtherReservation(animal, slot, posToReserve))
                {
                    reservedSlots.Add(slot);
                }
                else
                {
                    blocked = true;
                    break;
                }

                AddNodeReservations(slot, animal, posToReserve);
                reservedSlots.Add(slot);
            }

            if (blocked)
            {
                for (int i = 0; i < reservedSlots.Count; i++)
                {
                    if (positionReservations[reservedSlots[i]].ContainsKey(animal))
                    {
                        positionReservations[reservedSlots[i]].Remove(animal);
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Claims the point without checking other reservations and always returns true. Duration
        /// is rounded first, so 2.6 becomes 3 and covers slots 0 to 3.
        /// </summary>
        public bool ReserveIdlePositionInPlace(Animal animal, Vector3 posToReserve, float duration)
        {
            int lastSlot = Mathf.CeilToInt(Mathf.RoundToInt(duration) / _positionReservationTimerTarget);
            for (int slot = 0; slot <= lastSlot; slot++)
            {
                AddNodeReservations(slot, animal, posToReserve);
            }

            return true;
        }

        /// <summary>
        /// Removes the animal from every slot of the table.
        /// </summary>
        public void ClearAllPositionReservations(Animal animal)
        {
            for (int i = 0; i < positionReservations.Count; i++)
            {
                if (positionReservations[i].ContainsKey(animal))
                {
                    positionReservations[i].Remove(animal);
                }
            }
        }

        /// <summary>
        /// True when no reservation in the slot rejects the animal at the path node nearest the
        /// point. The node comes from the animal's current herd, so the animal needs one.
        /// </summary>
        public bool CheckPositionsForOtherReservation(Animal animal, int reservationSlot, Vector3 posToReserve)
        {
            PathNode node = animal.CurrentHerd.GetClosestNodeToPosition(posToReserve);
            foreach (AnimalPositionReservation reservation in positionReservations[reservationSlot].Values)
            {
                if (!reservation.ValidateReservation(animal, node))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the animal's entry in a slot, or adds another point to the existing one.
        /// </summary>
        public void AddNodeReservations(int slot, Animal animal, Vector3 posToReserve)
        {
            if (!positionReservations[slot].ContainsKey(animal))
            {
                positionReservations[slot].Add(animal, new AnimalPositionReservation(animal, posToReserve));
                return;
            }

            positionReservations[slot][animal].ReservePosition(animal, posToReserve);
        }

        /// <summary>
        /// Holds the animal's present position for duration seconds with no conflict check. A
        /// duration of 0 means 5 s, which covers slots 0 to 5.
        /// </summary>
        public void ReserveCurrentSpot(Animal animal, float duration = 0)
        {
            if (duration == 0f)
            {
                duration = 5f;
            }

            int lastSlot = Mathf.CeilToInt(duration / _positionReservationTimerTarget);
            for (int slot = 0; slot <= lastSlot; slot++)
            {
                AddNodeReservations(slot, animal, animal.transform.position);
            }
        }

        /// <summary>
        /// A two-point B-spline, the form ReservePositions evaluates.
        /// </summary>
        public Spline CreateSplineBetweenPositions(Vector3 pos1, Vector3 pos2)
        {
            Spline spline = new Spline(Spline.Type.BSpline) { points = new SplinePoint[2] };
            spline.points[0] = new SplinePoint(pos1);
            spline.points[1] = new SplinePoint(pos2);
            return spline;
        }

        /// <summary>
        /// Places trigger objects along an air path instead of using the slot table. They sit one
        /// sphere-collider radius apart, for i from 0 to ceil(length / radius / 2). Each is
        /// activated at startTime plus i times the time to fly one radius. With length 10, radius 1
        /// and duration 5, that gives six objects activated 0.5 s apart.
        /// </summary>
        public void ReserveAirPath(Animal animal, Spline path, float duration, float startTime = 0)
        {
            float pathLength = path.CalculateLength(0d, 1d, 1d);
            float reservationRadius = airPositionReservationPrefab.GetComponent<SphereCollider>().radius;
            float segmentCount = pathLength / reservationRadius;
            float segmentDuration = duration / segmentCount;
            int lastIndex = Mathf.CeilToInt(pathLength / reservationRadius / 2f);
            for (int i = 0; i <= lastIndex; i++)
            {
                double percent = reservationRadius * i / pathLength;
                Vector3 position = path.EvaluatePosition(percent);
                AnimalAirReservation reservation = Instantiate(airPositionReservationPrefab, position, Quaternion.identity).GetComponent<AnimalAirReservation>();
                reservation.animal = animal;
                reservation.Activate(startTime + i * segmentDuration, 0.5f);
            }
        }

        /// <summary>
        /// Spawns one flock that flies from a point on a 50-unit circle around the map centre, past
        /// a target near the centre.
        /// </summary>
        public void SpawnOverheadBirds()
        {
            Mission missionKey = MonoSingleton<GameController>.Instance.GameState.missionKey;
            if (!overheadFlockPrefab.ContainsKey(missionKey))
            {
                Debug.LogWarning("No overhead bird flock defined for the current mission! Define one in the AnimalsHandler!");
                return;
            }

            GameObject flockPrefab = overheadFlockPrefab[missionKey];
            if (flockPrefab == null)
            {
                // A null entry for the mission loads the fallback prefab from Resources; a missing
                // entry has already returned above.
                flockPrefab = Resources.Load<GameObject>(OverHeadFlockFallback);
                if (flockPrefab == null)
                {
                    Debug.LogError("Flock prefab not found. Will not spawn bird");
                    return;
                }
            }

            Vector3 startPos = GetOverheadBirdsStartPos();
            Instantiate(flockPrefab, startPos, Quaternion.identity).GetComponent<BirdFlock>().FlyFromTo(startPos, GetOverheadBirdsEndPos(startPos));
        }

        private Vector3 GetOverheadBirdsEndPos(Vector3 startPos)
        {
            float lowerSpread = 10f;
            float upperSpread = 5f;
            int mapCenter = GameConstants.MapSize / 2;
            // Targets fall up to 10 below and 5 above the centre on each axis. With a map size of
            // 64 the centre is 32, so x and z fall between 22 and 37.
            float targetX = Random.Range(mapCenter - lowerSpread, mapCenter + upperSpread);
            float targetZ = Random.Range(mapCenter - lowerSpread, mapCenter + upperSpread);
            // Returns the point twice as far from start as the target, used as the flight end, so
            // the flock passes over the target near the map centre.
            return startPos + (new Vector3(targetX, overheadHeight, targetZ) - startPos) * 2f;
        }

        private Vector3 GetOverheadBirdsStartPos()
        {
            Vector3 mapCenter = new Vector3(GameConstants.MapSize / 2, 0f, GameConstants.MapSize / 2);
            // A random direction on the horizontal plane, 50 units out from the centre, raised to
            // overheadHeight.
            Vector3 startPos = RandomUtils.OnUnitCircleOnPlane(Vector3.up) * 50f + mapCenter;
            return new Vector3(startPos.x, overheadHeight, startPos.z);
        }

        private bool PosIsOutsideCameraView(Vector3 pos)
        {
            Vector3 viewportPos = Camera.main.WorldToViewportPoint(pos);
            // Viewport x or y outside 0..1 means off screen.
            return !(viewportPos.x >= 0f && viewportPos.x <= 1f && viewportPos.y >= 0f && viewportPos.y <= 1f);
        }

        public float GetNumberAnimalsActiveOfTotal() => GetNumOfActiveAnimalTypes();

        public bool SufficientAnimalsActive() => true;

        /// <summary>
        /// Counts types activated through ActivateAnimalType, not herds.
        /// </summary>
        public int GetNumOfActiveAnimalTypes() => _activeAnimals.Count;

        /// <summary>
        /// Checks whether a herd of this type may make its home at the tile. Flyers reach every
        /// tile in the herdRange circle; ground animals reach only the tiles the fill from this
        /// tile at its height gets to. The tile must also lie at least herdRange from every map
        /// edge and pass the type's spawn requirements. If the type is height-restricted, its
        /// height must be in the target range.
        /// </summary>
        public bool CheckTileForAnimalValidity(AnimalType animalTypeType, AnimalConfig animalConfig, GameplayTile tile)
        {
            List<Tile> tilesInRange = GetUnderlyingTilesInCircle(herdRange, tile.UnderlyingTile);
            List<GameplayTile> reachableTiles = new List<GameplayTile>();
            if (MonoSingleton<AnimalsHandler>.Instance.IsFlyer(animalTypeType))
            {
                foreach (Tile rangeTile in tilesInRange)
                {
                    reachableTiles.Add(MonoSingleton<MapController>.Instance.GetGameplayTile(rangeTile.x, rangeTile.z));
                }
            }
            else
            {
                List<Tile> unreachedTiles;
                foreach (Tile filledTile in AnimalTileFillHelper.TileFillTiles(tile.UnderlyingTile, herdRange, tile.height, tilesInRange, out unreachedTiles))
                {
                    reachableTiles.Add(MonoSingleton<MapController>.Instance.GetGameplayTile(filledTile.x, filledTile.z));
                }
            }

            AnimalRequirementsContext context = new AnimalRequirementsContext(animalTypeType, tile, reachableTiles, animalConfig);
            int mapSize = MonoSingleton<MapController>.Instance.MapState.size;
            // With herdRange 5 and map size 40, X and Z must both lie within 5..35.
            if (tile.X >= herdRange && tile.Z >= herdRange && mapSize - tile.X >= herdRange && mapSize - tile.Z >= herdRange && animalConfig.spawnRequirements.EvaluateRequirements(context))
            {
                if (!animalConfig.behaviourSettings.restrictToHeight)
                {
                    return true;
                }

                if (animalConfig.behaviourSettings.heightTarget.InRange(tile.height))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// First step of the new-herd pass. Once the check timer reaches its target, it picks each
        /// active type with fewer herds than its region maximum and opens a fresh tile list. The
        /// timer is not reset here, so every later call opens a new pass until a herd is added.
        /// Returns whether a pass is open.
        /// </summary>
        public bool StartNewHerdEvaluation()
        {
            if (_herdCheckTimer >= _herdCheckTimerTarget)
            {
                _animalsToCheck = new List<AnimalType>();
                foreach (KeyValuePair<AnimalType, int> herdCount in _activeHerdCount)
                {
                    // Types not yet activated are skipped, even when they have no herds.
                    if (_activeAnimals.Contains(herdCount.Key) && herdCount.Value < animalsInCurrentRegion[herdCount.Key].maxHerdsOnMap)
                    {
                        _evaluatingNewHerds = true;
                        _animalsToCheck.Add(herdCount.Key);
                    }
                }

                if (_evaluatingNewHerds)
                {
                    _validNewHerdTiles = new List<GameplayTile>();
                }
            }

            return _evaluatingNewHerds;
        }

        /// <summary>
        /// Second step: collects each point whose tile supports life, and does nothing when no pass
        /// is open.
        /// </summary>
        public void AddTileToHerdEvaluation(Vector2Int point)
        {
            if (_evaluatingNewHerds)
            {
                GameplayTile tile = MonoSingleton<MapController>.Instance.GetGameplayTile(point.x, point.y);
                if (tile.type.SupportsLife())
                {
                    _validNewHerdTiles.Add(tile);
                }
            }
        }

        /// <summary>
        /// Last step: tries types in descending rarityWeight and spawns at most one herd in total,
        /// then closes the pass whether or not anything spawned.
        /// </summary>
        public void FinishNewHerdEvaluation()
        {
            if (_evaluatingNewHerds && _validNewHerdTiles.Count > 0)
            {
                List<AnimalType> animalsByRarity = _animalsToCheck.OrderByDescending(x => animalsInCurrentRegion[x].rarityWeight).ToList();
                int mapSize = MonoSingleton<MapController>.Instance.MapState.size;
                bool spawned = false;
                foreach (AnimalType animalType in animalsByRarity)
                {
                    foreach (GameplayTile tile in _validNewHerdTiles)
                    {
                        // Each tile that passes the border check gets a 1 in 5000 roll before the
                        // costlier checks; Random.Range on ints excludes 5000, so only 0 passes.
                        if (tile.X >= herdRange && tile.Z >= herdRange && mapSize - tile.X >= herdRange && mapSize - tile.Z >= herdRange && Random.Range(0, 5000) < 1)
                        {
                            AnimalConfig animalConfig = animalsInCurrentRegion[animalType];
                            if (CheckTileForAnimalValidity(animalType, animalConfig, tile) && SufficientDistanceFromAllHerdsPassive(animalType, new Vector2Int(tile.X, tile.Z)))
                            {
                                ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.SpawnAnimalHerd(animalType, tile, null);
                                spawned = true;
                                break;
                            }
                        }
                    }

                    if (spawned)
                    {
                        break;
                    }
                }
            }

            _evaluatingNewHerds = false;
        }

        /// <summary>
        /// De-duplicated gameplay tiles in a filled circle. Points off the map are dropped, and a
        /// null centre gives an empty list.
        /// </summary>
        private List<GameplayTile> GetTilesInCircle(int radius, GameplayTile center)
        {
            HashSet<GameplayTile> tiles = new HashSet<GameplayTile>();
            if (center == null)
            {
                return tiles.ToList();
            }

            foreach (Vector2Int point in CartesianUtils.GetFilledCircle(radius, new Vector2Int(center.X, center.Z)))
            {
                GameplayTile tile = MonoSingleton<MapController>.Instance.GetGameplayTile(point.x, point.y);
                if (tile != null)
                {
                    tiles.Add(tile);
                }
            }

            return tiles.ToList();
        }

        /// <summary>
        /// Works like GetTilesInCircle but returns the underlying tiles.
        /// </summary>
        protected static List<Tile> GetUnderlyingTilesInCircle(int radius, Tile center)
        {
            HashSet<Tile> tiles = new HashSet<Tile>();
            if (center == null)
            {
                return tiles.ToList();
            }

            foreach (Vector2Int point in CartesianUtils.GetFilledCircle(radius, new Vector2Int(center.x, center.z)))
            {
                GameplayTile tile = MonoSingleton<MapController>.Instance.GetGameplayTile(point.x, point.y);
                if (tile != null)
                {
                    tiles.Add(tile.UnderlyingTile);
                }
            }

            return tiles.ToList();
        }

        /// <summary>
        /// A new home must be at least 12 tiles from every herd of the same type and at least 6
        /// from every other herd. Home tiles (10, 10) and (16, 18) are 10 apart, so that spot fails
        /// against the same type but passes against a different one.
        /// </summary>
        public bool SufficientDistanceFromAllHerdsPassive(AnimalType animalType, Vector2Int potentialHomeTile)
        {
            foreach (Herd herd in _herds)
            {
                if (herd.AnimalTypeType == animalType)
                {
                    if (!CheckHerdDistance(herd, potentialHomeTile, 12))
                    {
                        return false;
                    }

                    continue;
                }

                if (!CheckHerdDistance(herd, potentialHomeTile, 6))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only herds of the same kind (flyer or ground) that are not in otherSpeciesInRange are
        /// checked, against a 6-tile minimum.
        /// </summary>
        public bool SufficientDistanceFromAllHerds(Vector2Int potentialHomeTile, bool isFlyer, List<AnimalType> otherSpeciesInRange)
        {
            foreach (Herd herd in _herds)
            {
                if (isFlyer == IsFlyer(herd.AnimalTypeType) && !otherSpeciesInRange.Contains(herd.AnimalTypeType) && !CheckHerdDistance(herd, potentialHomeTile, 6))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Straight-line distance between tile coordinates; a distance equal to minDistance passes.
        /// </summary>
        public bool CheckHerdDistance(Herd herd, Vector2Int potentialHomeTile, int minDistance)
        {
            return Vector2Int.Distance(new Vector2Int(herd.homeTile.X, herd.homeTile.Z), potentialHomeTile) >= minDistance;
        }

        /// <summary>
        /// True once a herd of this type has been added; types outside the region throw.
        /// </summary>
        public bool IsAnimalActive(AnimalType animalType) => _activeHerdCount[animalType] > 0;

        /// <summary>
        /// Herds of other types whose home is under 6 tiles away.
        /// </summary>
        public List<Herd> GetOtherAnimalHerdsWithinRange(AnimalType animalType, Vector2Int tilePos)
        {
            List<Herd> herdsInRange = new List<Herd>();
            foreach (Herd herd in _herds)
            {
                if (herd.AnimalTypeType != animalType && !CheckHerdDistance(herd, tilePos, 6))
                {
                    herdsInRange.Add(herd);
                }
            }

            return herdsInRange;
        }

        public void CreatePingScan(GameplayTile hitTile)
        {
            // The effect object is destroyed after 2 seconds.
            Destroy(Instantiate(sonarScanEffect, hitTile.GetSurfacePosition(), Quaternion.Euler(270f, 0f, 0f)), 2f);
        }

        /// <summary>
        /// A type counts as a flyer when its region config has an Air behaviour list. Unknown
        /// types, and calls made before Start, return false.
        /// </summary>
        public bool IsFlyer(AnimalType animalType)
        {
            return animalsInCurrentRegion != null
                && animalsInCurrentRegion.ContainsKey(animalType)
                && animalsInCurrentRegion[animalType].behaviourLists.behaviourLists.ContainsKey(BehaviourMode.Air);
        }
    }
}
