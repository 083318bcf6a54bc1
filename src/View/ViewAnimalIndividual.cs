/*
 * Drives one animal of a group across the tile map each frame. Ground and aquatic animals walk a
 * tile path from the pathfinder, flying animals follow DOTween spline flights to random territory
 * tiles, and interaction-slot animals stay parked on a slot. Start derives the speeds and the set
 * of allowed tile types, which IsTileValid, the pathfinder and the line checks then read; Start
 * also reads the group, so Initialize has to run before it. Update watches the tile underneath and
 * teleports the animal back into valid territory with a poof when it strays, then steps it along
 * the queued path with acceleration and braking. PathToTile builds that path, deferring while a
 * fidget animation plays and teleporting when the target is far away or cannot be reached.
 */
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Framework;
using Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using View.Animals;
using View.Tiles.Gameplay;
using Utils;
using Type = Model.Type;

namespace View
{
    public class ViewAnimalIndividual : MonoBehaviour
    {
        /// <summary>
        /// Selects which update branch runs: Flying uses Fly, InteractionSlot only keeps its slot,
        /// and Ground and Aquatic walk paths; Aquatic also changes the resting height in
        /// GetTilePosition.
        /// </summary>
        public enum MovementMode
        {
            Ground,
            Aquatic,
            Flying,
            InteractionSlot
        }
        
        [SerializeField] private MovementMode moveMode;
        /// <summary>
        /// When true, the group's movement types are the starting set before categories, additions
        /// and exclusions are applied.
        /// </summary>
        [SerializeField] private bool movementTypesInheritFromGroup = true;
        [SerializeField] private InteractionSlotTag interactionSlotTag;
        /// <summary>
        /// One value is drawn from this range in Start; Validate requires its minimum to be above
        /// zero unless the mode is InteractionSlot.
        /// </summary>
        [SerializeField] private FloatRange maxMoveSpeed;
        [SerializeField] private float rotationAnglePerSecond;
        [SerializeField] public Transform animalModel;
        [SerializeField] public AnimalType animalType;
        [SerializeField] private ParticleSystem poofEffect;
        [SerializeField] private AnimalTerritoryTypeCategory movementTypesCategories;
        [SerializeField] private Type[] movementTypesAdditions;
        [SerializeField] private Type[] movementTypesExclusions;
        
        public MovementMode MoveMode => moveMode;
        public InteractionSlotTag InteractionSlotTag => interactionSlotTag;
        public float RotationAnglePerSecond => rotationAnglePerSecond;
        public float MoveSpeed => _moveSpeed;
        public AnimalGroupData Data => _animalGroup.AnimalGroup.Data;

        private GameplayTile _currentTile;
        /// <summary>
        /// World-space waypoints, consumed from index 0 as each is reached; an empty list means the
        /// animal stands still.
        /// </summary>
        private List<Vector3> _pathToTarget;
        private AnimalAnimation animation;
        private ViewAnimalGroup _animalGroup;
        private float _moveSpeed;
        private float _maxSpeed;
        private float _minSpeed;
        private float _acceleration;
        private float _deceleration;
        private Vector3 _prevMoveDir;
        /// <summary>
        /// Lead point that slides along the path toward the next waypoint ahead of the body; the
        /// body steers toward it instead of toward the waypoints, which rounds off corners.
        /// </summary>
        private Vector3 _targetPos;
        private Vector3 _targetDir;
        private GameplayTile _destination;
        /// <summary>
        /// Destination requested while a fidget animation was running; MoveAlongPath replays it
        /// once the fidget ends.
        /// </summary>
        private GameplayTile _pendingDestination;
        private float _flightHeightOffset;
        /// <summary>
        /// Seconds accumulated since the animal last changed tile; above 10, RotateToFace snaps the
        /// model to its heading instead of slerping.
        /// </summary>
        [SerializeField] private float _rotationAngles;
        [SerializeField] private HashSet<Type> _movementTypesSet;
        [SerializeField] private Type[] _movementTypesArray;
        /// <summary>
        /// Non-null while a teleport coroutine is in flight; UpdateCurrentTile skips its checks
        /// meanwhile so a second teleport is not started on top of it.
        /// </summary>
        private IEnumerator _teleportRoutine;
        /// <summary>
        /// Current flight tween; null tells Fly to plan a new flight.
        /// </summary>
        private Sequence _flyingSequence;
        private AnimalInteractionSlot _animalInteractionSlot;

        void Start()
        {
            // Worked example: drawing 2 gives a min speed of 1.2 when flying or 0.4 otherwise,
            // acceleration 10 and deceleration 5.
            _maxSpeed = maxMoveSpeed.ChooseRandom();
            if (moveMode is MovementMode.Flying)
            {
                _minSpeed = _maxSpeed * 0.6f;
                // Each flyer cruises at 6 plus its own random 0 to 3 offset, and Fly reuses the
                // offset for destinations so the bird keeps its altitude.
                _flightHeightOffset = UnityEngine.Random.Range(0f, 3f);
                transform.SetY(6f + _flightHeightOffset);
            }
            else
            {
                _minSpeed = _maxSpeed * 0.2f;
            }
            
            _targetPos = transform.position;
            // A random starting heading so that a freshly spawned group does not all face the same
            // way.
            _targetDir = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up) * animalModel.forward;
            animalModel.rotation = Quaternion.LookRotation(_targetDir);
            animation = GetComponent<AnimalAnimation>();
            _acceleration = _maxSpeed * 5f;
            _deceleration = _maxSpeed * 2.5f;
            
            // Computed once; the array copy is what the pathfinder and tile checks use.
            _movementTypesSet = GetMovementTypes();
            _movementTypesArray = _movementTypesSet.ToArray();

            _pathToTarget = new List<Vector3>();
        }

        // Only called after start
        public bool IsMovementType(Type type) => _movementTypesSet?.Contains(type) ?? false;
        
        /// <summary>
        /// Starts from the group's types or an empty set, adds the category types, then the
        /// explicit additions, and removes exclusions last, so an exclusion wins over a type that
        /// came from any other source.
        /// </summary>
        HashSet<Type> GetMovementTypes()
        {
            HashSet<Type> _types;
            if (movementTypesInheritFromGroup)
                _types = _animalGroup.GetMovementTypes();
            else
                _types = new HashSet<Type>();
            AnimalTerritoryData.UnionTypesWithCategories(_types, movementTypesCategories);
            if (movementTypesAdditions != null)
                _types.UnionWith(movementTypesAdditions); 
            if(movementTypesExclusions != null)
                _types.ExceptWith(movementTypesExclusions);

            return _types;
        }

        /// <summary>
        /// The animator's enabled flag follows CanUpdateVisuals, so animation freezes together with
        /// movement while the map is hidden.
        /// </summary>
        void Update()
        {
            // disable animation while map not visible
            if (animation != null)
                animation.animator.enabled = MonoSingleton<AnimalController>.Instance.CanUpdateVisuals;
            
            // skip update if map not visible
            if (!MonoSingleton<AnimalController>.Instance.CanUpdateVisuals)
                return;
            
            // Flyers skip tile tracking and path following entirely, because the tween owns their
            // motion.
            if (moveMode == MovementMode.Flying)
            {
                Fly();
                return;    
            }
            
            UpdateCurrentTile();
            MoveAlongPath();
        }

        /// <summary>
        /// Must be called right after spawning, before Start, because Start reads the group. The
        /// spawn tile's resting height is used unless a slot is given; in that case the slot is
        /// occupied at once, its position is used, and OnDestroy frees it. Returns this for
        /// chaining.
        /// </summary>
        public ViewAnimalIndividual Initialize(ViewAnimalGroup viewAnimalGroup, GameplayTile spawnTile, AnimalInteractionSlot interactionSlot = null)
        {
            this._animalGroup = viewAnimalGroup;
            transform.position = GetTilePosition(spawnTile);
            _animalInteractionSlot = interactionSlot;
            if (_animalInteractionSlot != null)
            {
                _animalInteractionSlot.OccupySlot(this);
                transform.position = _animalInteractionSlot.GetSlotPosition();
            }
                
            return this;
        }

        private void OnDestroy()
        {
            _animalInteractionSlot?.FreeSlot();
        }

        /// <summary>
        /// Refreshes the tile under the animal and repairs an invalid position by teleporting; tile
        /// changes also restart the rotation-snap timer.
        /// </summary>
        void UpdateCurrentTile()
        {
            if (_teleportRoutine != null) 
                return;
            
            var prevTile = _currentTile;
            _currentTile = GetGameplayTileBelow(transform.position);
            
            if (_currentTile != prevTile)
                ResetRotationOffset();

            // A slot animal re-homes when it has no slot, its tile leaves the territory, or the
            // handler no longer knows the slot: it releases the slot, picks a random slot with the
            // same tag inside the territory and teleports there. With no slot available, it
            // removes itself from the group and is destroyed.
            if (moveMode == MovementMode.InteractionSlot)
            {
                if (_animalInteractionSlot == null || !_animalGroup.AnimalGroup.TerritoryContains(_currentTile.UnderlyingTile) ||
                    !MonoSingleton<AnimalInteractionSlotHandler>.Instance.HasInteractionSlot(_animalInteractionSlot))
                {
                    _animalInteractionSlot?.FreeSlot();
                    _animalInteractionSlot = null;
                    List<AnimalInteractionSlot> slots =
                        MonoSingleton<AnimalInteractionSlotHandler>.Instance.GetSlotsFromTileRange(interactionSlotTag,
                            _animalGroup.AnimalGroup.GetTerritory());
                    if (slots.Count > 0)
                    {
                        _animalInteractionSlot = slots.Choose();
                        _animalInteractionSlot.OccupySlot(this);
                        _teleportRoutine = TeleportFixedPos(_animalInteractionSlot.GetSlotPosition());
                        StartCoroutine(_teleportRoutine);
                    }
                    else
                    {
                        _animalGroup.RemoveIndividualSelf(this);
                        Destroy(gameObject);
                    }
                }

                return;
            }

            // A walker is out of place on an invalid tile, or when its height changed and the
            // territory may not cross height changes. It then teleports to a random territory
            // point, but only if that tile is valid; otherwise the check simply repeats next frame
            // with a new random point.
            if (!IsTileValid(_currentTile) ||
                (prevTile != null && !Data.territory.ExpandAcrossHeightChanges &&
                 prevTile.height != _currentTile.height))
            {
                var targetTile = _animalGroup.AnimalGroup.GetRandomTerritoryPoint();
                var tile = MonoSingleton<MapController>.Instance.GetGameplayTile(targetTile.x, targetTile.z);
                if (IsTileValid(tile))
                {
                    _teleportRoutine = Teleport(tile);
                    StartCoroutine(_teleportRoutine);
                }
            }
        }

        /// <summary>
        /// Poofs at the old spot, waits 0.2 s, moves, poofs again, then clears the path and resets
        /// the lead point so the animal idles on arrival with a random heading. _currentTile is set
        /// here because UpdateCurrentTile is paused until _teleportRoutine is cleared at the end.
        /// </summary>
        IEnumerator Teleport(GameplayTile newTile)
        {
            PlayPoofAt(transform.position);
            yield return new WaitForSeconds(0.2f);

            Vector3 pos = GetTilePosition(newTile);
            
            transform.position = pos;
            _currentTile = newTile;
            
            PlayPoofAt(pos);
                        
            _pathToTarget?.Clear();
            _targetPos = transform.position;
            _targetDir = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up) * animalModel.forward;
            // Flyers keep the orientation the tween gives them.
            if (moveMode != MovementMode.Flying)
                animalModel.rotation = Quaternion.LookRotation(_targetDir);
            _teleportRoutine = null;
        }

        /// <summary>
        /// Same poof, wait and move as Teleport, but to an exact slot position, leaving path and
        /// heading untouched because slot animals do not walk.
        /// </summary>
        IEnumerator TeleportFixedPos(Vector3 position)
        {
            PlayPoofAt(transform.position);
            yield return new WaitForSeconds(0.2f);

            transform.position = position;
            PlayPoofAt(position);
            _teleportRoutine = null;
        }

        private void PlayPoofAt(Vector3 point)
        {
            // Euler(-90,0,0) turns the effect's forward axis to world up; the instance is
            // destroyed after 0.5 s.
            Destroy(Instantiate(poofEffect, point, Quaternion.Euler(-90,0,0)), 0.5f);
        }

        public bool HasPendingDestination()
        {
            return _pendingDestination != null;
        }
        
        /// <summary>
        /// Slot animals and flyers ignore path requests. The request is deferred while a fidget
        /// plays, and an animal outside its territory that is more than 20 units away teleports to
        /// the target instead of walking.
        /// </summary>
        public void PathToTile(GameplayTile destination)
        {
            if (moveMode is MovementMode.InteractionSlot or MovementMode.Flying)
                return;
            
            if (animation != null && animation.IsFidgetRunning())
            {
                _pendingDestination = destination;
                return;
            }
            if (!_animalGroup.AnimalGroup.TerritoryContains(_currentTile.UnderlyingTile))
            {
                if ((transform.position - destination.transform.position).magnitude > 20)
                {
                    _teleportRoutine = Teleport(destination);
                    StartCoroutine(_teleportRoutine);
                    return;
                }
            }

            _destination = destination;
            // After Reverse, the code treats the last element as the path's end, nearest the
            // destination.
            List<GameplayTile> path = Lib.Pathfinding.Pathfinder.Pathfind(
                MonoSingleton<MapController>.Instance.GetGameplayTile(transform.position.x, transform.position.z),
                _destination, 
                    true, true, Data.territory.ExpandAcrossHeightChanges, true, _movementTypesArray);

            path.Reverse();
            // If the path stops more than 5 units short of the destination and its end lies
            // outside the territory, walking is abandoned and the animal teleports instead.
            if ((path[path.Count - 1].transform.position - destination.transform.position).magnitude > 5
                && !_animalGroup.AnimalGroup.TerritoryContains(path[path.Count - 1].UnderlyingTile))
            {
                _teleportRoutine = Teleport(destination);
                StartCoroutine(_teleportRoutine);
                return;
            }
            
            // Simplification drops waypoints that can be skipped along straight lines before tiles
            // become world positions.
            _pathToTarget = ToVectorPath(SimplifyPath(path)); 

            // Each new path starts at minimum speed, so the animal accelerates from a crawl.
            _moveSpeed = _minSpeed;

            for (int i = 1; i < _pathToTarget.Count; i++)
            {
                // Editor-only debug lines, kept for 30 s.
                Debug.DrawLine(_pathToTarget[i-1], _pathToTarget[i], Color.red, 30f);
            }
        }

        /// <summary>
        /// Plans one flight at a time; while a sequence exists, each call does nothing, and the
        /// completion callback clears it so the next frame plans again.
        /// </summary>
        private void Fly()
        {
            if (moveMode != MovementMode.Flying)
                return;
            
            if (_flyingSequence == null)
            {
                _flyingSequence = DOTween.Sequence();
                // Set a random destination based on the territory, with a y offset
                var territoryTiles = new List<Tile>(_animalGroup.AnimalGroup.GetTerritory());
                Tile targetTile = territoryTiles[UnityEngine.Random.Range(0, territoryTiles.Count)];
                GameplayTile territoryGameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(targetTile);
                Vector3 destination = territoryGameplayTile.GetSurfacePosition().PlusY(6f + _flightHeightOffset);
                
                // Path starts as a forward path from animals transform.position with optional right offset at end
                Vector3 right = transform.InverseTransformPoint(destination).x > 0 ? transform.right : -transform.right;
                right.y = 0;
                Vector3[] path = {
                    transform.position,
                    transform.position + transform.forward * 1.5f,
                    transform.position + transform.forward * 3,
                    transform.position + transform.forward * 3 + right * 3,
                    destination
                };
                float pathLength = 0;

                for (int p = 1; p < path.Length; p++)
                {
                    pathLength += Vector3.Distance(path[p], path[p - 1]);
                }
                // Duration is path length × 1.5, so flights move at about 0.67 units per second
                // whatever maxMoveSpeed is: a 20-unit path takes 30 s. SetLookAt turns the root
                // along the spline, and each update copies that heading to the model.
                _flyingSequence
                    .Append(transform.DOPath(path, pathLength*1.5f, PathType.CatmullRom, PathMode.Full3D, 10, Color.blue).SetLookAt(0.01f, true).SetEase(Ease.Linear)).SetEase(Ease.Linear)
                    .OnUpdate(() =>
                    {
                        animalModel.transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.up);;
                    })
                    .OnComplete(() =>
                    {
                        _flyingSequence = null;
                    });
            }
        }


        /// <summary>
        /// Replays any deferred destination, then advances the lead point, steers the model toward
        /// it, updates speed, and moves the body, popping waypoints as they are reached.
        /// </summary>
        void MoveAlongPath()
        {
            if (moveMode is MovementMode.InteractionSlot or MovementMode.Flying)
                return;
            
            bool animating = animation != null && animation.IsFidgetRunning();
            if (_pendingDestination != null && !animating)
            {
                var destination = _pendingDestination;
                _pendingDestination = null;
                PathToTile(destination);
            }
            
            // Without a path, the speed drops to zero and the animation is told to idle.
            if (_pathToTarget == null || _pathToTarget.Count == 0)
            {
                if (_pathToTarget == null || _pathToTarget.Count == 0)
                    _moveSpeed = 0;
                if (animation)
                    animation.SetTargetSpeed(0);

                return;
            }

            Vector3 planarNextPosition = _pathToTarget[0];
            GameplayTile nextTile = GetGameplayTileBelow(planarNextPosition);
            // If the next waypoint's tile has become invalid, for example newly unsafe, the path
            // to the same destination is rebuilt.
            if (!IsTileValid(nextTile))
            {
                PathToTile(_destination);
                return;
            }
            
            // The lead point travels at 6 × max speed: with max 2 at 60 fps it advances 0.2 units
            // per frame, staying ahead of the body.
            _targetPos = Vector3.MoveTowards(_targetPos, planarNextPosition, _maxSpeed * 6f * Time.deltaTime);
            // When the lead point has reached the waypoint and three or more remain, the waypoint
            // is dropped early if the body is already nearer the following one than the lead point
            // is, meaning it has effectively passed it.
            if (_targetPos.Equals(planarNextPosition) && _pathToTarget.Count > 2)
            {
                Vector3 nextNextPosition = _pathToTarget[1];
                // If we've already passed next position, go to the next node
                if (Vector3.Distance(transform.position, nextNextPosition) <
                    Vector3.Distance(_targetPos, nextNextPosition))
                {
                    _pathToTarget.RemoveAt(0);
                    return;
                }
            }

            var dist = Vector3.Distance(transform.position, _targetPos);
            // The heading turns toward the lead point by at most rotationAnglePerSecond degrees
            // per call; when the body sits on the lead point, it keeps its current facing.
            if (dist < 0.0001f)
                _targetDir = animalModel.forward;
            else
                _targetDir = Vector3.RotateTowards(animalModel.forward, (_targetPos - transform.position).normalized, rotationAnglePerSecond * Mathf.Deg2Rad, 100);

            RotateToFace(_targetDir);
            
            UpdateMoveSpeed(dist, _targetDir);
            
            Vector3 deltaMove = _targetDir * (_moveSpeed * Time.deltaTime);
            // A step that would overshoot the lead point is shortened to land on it, and the front
            // waypoint is popped.
            if (deltaMove.magnitude > dist || dist < 0.0001f)
            {
                deltaMove = deltaMove.normalized * dist;
                _pathToTarget.RemoveAt(0);
            }
            
            transform.Translate(deltaMove);
            if (animation)
                animation.SetTargetPositionAndSpeed(_targetPos, _moveSpeed / _maxSpeed);
        }

        /// <summary>
        /// Braking distance is (max − min) / deceleration, and braking applies only on the last
        /// waypoint inside it. Example: max 2, min 0.4 and deceleration 5 give 0.32; at a distance
        /// of 0.16 the ratio 0.5 caps speed at lerp(0.4, 2, 0.5) = 1.2.
        /// </summary>
        void UpdateMoveSpeed(float dist, Vector3 dir)
        {
            float minPathAccurateDist = (_maxSpeed - _minSpeed) / _deceleration;
            if (_pathToTarget.Count == 1 && dist < minPathAccurateDist)
                Decelerate(dist / minPathAccurateDist);
            else
                Accelerate();
        }
        
        void Accelerate()
        {
            _moveSpeed += Time.deltaTime * _acceleration;
            _moveSpeed = Math.Min(_moveSpeed, _maxSpeed);
        }

        /// <summary>
        /// The parameter is a 0 to 1 ratio, not a distance; speed is only lowered toward the cap at
        /// the deceleration rate and never raised here.
        /// </summary>
        void Decelerate(float dist)
        {
            float newMoveSpeed = Mathf.Lerp(_minSpeed, _maxSpeed, Mathf.Clamp01(dist));
            if (_moveSpeed > newMoveSpeed)
            {
                _moveSpeed -= Time.deltaTime * _deceleration;
                _moveSpeed = Math.Max(_moveSpeed, newMoveSpeed);
            }
        }

        /// <summary>
        /// A zero direction is skipped because LookRotation needs a non-zero vector. The slerp
        /// factor is rotationAnglePerSecond × 1.8 in radians × deltaTime, about 2.83 × deltaTime
        /// for 90°/s; after more than 10 s on one tile, the model snaps instead.
        /// </summary>
        void RotateToFace(Vector3 dir)
        {
            if (dir == Vector3.zero)
                return;
            
            var lookRot = Quaternion.LookRotation(dir);
            if (lookRot.IsValid())
            {
                _rotationAngles += Time.deltaTime;
                Mathf.Max(_rotationAngles, rotationAnglePerSecond);
                if (_rotationAngles > 10)
                    animalModel.rotation = lookRot;
                else
                    animalModel.rotation = Quaternion.Slerp(animalModel.rotation, lookRot, rotationAnglePerSecond*1.8f* Mathf.Deg2Rad * Time.deltaTime);
            }
        }

        void ResetRotationOffset()
        {
            _rotationAngles = 0;
        }

        /// <summary>
        /// Gives the slot's tile while a slot is held, otherwise the map tile at the point's x and
        /// z.
        /// </summary>
        GameplayTile GetGameplayTileBelow(Vector3 point)
        {
            // Interaction slot overrides any tile overlaps, to ensure when interacting with building they're on the right tile
            if (_animalInteractionSlot != null)
                return _animalInteractionSlot.Tile;
            return MonoSingleton<MapController>.Instance.GetGameplayTile(point.x, point.z);
        }

        /// <summary>
        /// A tile is valid when it exists, its type is allowed, and neither it nor any of its eight
        /// neighbours is unsafe, which keeps a one-tile buffer around unsafe ground.
        /// </summary>
        bool IsTileValid(GameplayTile gameplayTile)
        {
            if (!gameplayTile)
                return false;

            if (!_movementTypesArray.Contains(gameplayTile.type))
                return false;
            
            if (gameplayTile.IsUnsafeForAnimals)
                return false;
            
            foreach (var eightAdjNeighbourTile in gameplayTile.GetEightAdjNeighbourTiles())
            {
                if (eightAdjNeighbourTile.neighbour.IsUnsafeForAnimals)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Editor gizmos: magenta for the lead point, yellow for the target heading, green for the
        /// model's forward; a zero vector is taken as unset and is not drawn.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.magenta;
            if (_targetPos != default)
            {
                Gizmos.DrawWireSphere(_targetPos, 0.05f);
                Gizmos.DrawLine(transform.position, _targetPos);
            }

            Gizmos.color = Color.yellow;
            if (_targetDir != default)
            {
                Gizmos.DrawRay(transform.position, _targetDir * 0.5f);
            }

            Gizmos.color = Color.green;
            if (animalModel != null)
            {
                Gizmos.DrawRay(transform.position, animalModel.forward * 0.5f);
            }
        }
        
        /// <summary>
        /// From each kept tile, it drops following tiles while a thick straight line to the tile
        /// after them stays walkable, then continues from the last kept tile. Example: for A, B, C,
        /// D in a clear straight line, B and C are removed, leaving A and D.
        /// </summary>
        List<GameplayTile> SimplifyPath(List<GameplayTile> path)
        {
            List<GameplayTile> newPath = new List<GameplayTile>(path);

            for (int i = 1; i < path.Count; i++)
            {
                GameplayTile tileA = path[i-1];
                GameplayTile tileB = path[i];
                int nextTilesId = 0;
                while (i+nextTilesId+1 < path.Count && !AreAnyTilesUnwalkableAlongLine(tileA, path[i+nextTilesId+1]))
                {
                    newPath.Remove(tileB);
                    nextTilesId++;
                    tileB = path[i+nextTilesId];
                }

                i += nextTilesId;
            }

            return newPath;
        }

        /// <summary>
        /// Walks a one-tile-thick line in tile coordinates. Off-map points are ignored, and only
        /// type and height relative to a are checked, not the unsafe flags.
        /// </summary>
        bool AreAnyTilesUnwalkableAlongLine(GameplayTile a, GameplayTile b)
        {
            foreach (var point in CartesianUtils.DrawThickLine(new Vector2Int(a.X, a.Z), new Vector2Int(b.X, b.Z), 1f))
            {
                GameplayTile t = MonoSingleton<MapController>.Instance.GetGameplayTile(point.x, point.y);
                if (t==null)
                    continue;

                if (!_movementTypesArray.Contains(t.type))
                    return true;

                if(!Data.territory.ExpandAcrossHeightChanges)
                    if (t.height != a.height)
                        return true;
                
            }
            return false;
        }

        /// <summary>
        /// Converts each tile to the resting position this animal uses on it.
        /// </summary>
        List<Vector3> ToVectorPath(List<GameplayTile> tilePath)
        {
            List<Vector3> vectorPath = new List<Vector3>();
            foreach (var t in tilePath)
            {
                vectorPath.Add(GetTilePosition(t));
            }
            return vectorPath;
        }

        /// <summary>
        /// Aquatic animals sit at a fixed -0.5001 on ocean, 0.5 below the surface on river, and at
        /// the tile height elsewhere. Others sink 0.5 on river, wetland and mangroves and sit at a
        /// fixed -1.0001 on ocean.
        /// </summary>
        Vector3 GetTilePosition(GameplayTile gameplayTile)
        {
            Type type = gameplayTile.type;
            Vector3 pos = gameplayTile.GetSurfacePosition();
            
            if (moveMode == MovementMode.Aquatic)
            {
                if (type.IsOcean())
                {
                    pos.y = -0.5001f;
                }
                else if (type == Type.River)
                {
                    pos.y -= 0.5f;
                }
                else
                {
                    pos.y = gameplayTile.height;
                }
            }
            else
            {
                switch (type)
                {
                    case Type.River:
                    case Type.Wetland:
                    case Type.Mangroves:
                        pos.y -= 0.5f;
                        break;
                    default:
                    {
                        if (type.IsOcean())
                        {
                            pos.y = -1.0001f;
                        }
                        break;
                    }
                }
            }
            return pos;
        }
        
        /// <summary>
        /// Logs errors for setup problems without stopping. Slot animals are exempt from the speed
        /// checks because they do not walk.
        /// </summary>
        public void Validate()
        {
            Debug.Log($"Validating ViewAnimalIndividual {gameObject.name}...", this);
            
            if (gameObject.layer != (int) LayerName.Animal)
                Debug.LogError("ViewAnimalIndividual should be on Animal layer", this);
            
            if (moveMode != MovementMode.InteractionSlot)
            {
                if (maxMoveSpeed.Min <= 0)
                    Debug.LogError("ViewAnimalIndividual should have a move speed that is above zero", this);
            
                if (rotationAnglePerSecond <= 0)
                    Debug.LogError("ViewAnimalIndividual should have a rotation speed that is above zero", this);
            }
            
            if (poofEffect == null)
                Debug.LogError("ViewAnimalIndividual should have a poof effect for when they appear/disappear", this);

            var animation = GetComponent<AnimalAnimation>();
            if (animation == null)
                Debug.LogError("ViewAnimalIndividual should have an AnimalAnimation component", this);
            else
                animation.Validate();

            bool hasCollider = false;
            foreach (var col in GetComponentsInChildren<Collider>())
            {
                if (col.gameObject.layer == (int) LayerName.Animal)
                {
                    hasCollider = true;
                    break;
                }
            }
            if (!hasCollider)
                Debug.LogError("ViewAnimalIndividual needs a collider on the Animal layer", this);
            
            
            Debug.Log($"Validation done. Review the error log for any issues", this);
        }
    }
}
