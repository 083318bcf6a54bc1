/*
 * Moves a monorail vehicle between pylons with DOTween, and finds the pylon route with an A*
 * search. GetPath snaps the start and end tiles to their nearest pylons, and Pathfind links them
 * through connectedPylons. MoveAlongPath then reverses that list and builds two sequences, one for
 * position and one for facing, with a callback before each segment. Those callbacks move the
 * vehicle's OnRemove subscriptions to the two pylons it is between and play the travel sounds.
 * Both sequences follow the game's time scale through the ONTimeScaleChanged event, and
 * RemoveVehicle ends a run early and tears the vehicle down.
 */
using System.Collections.Generic;
using Controller.Map;
using DG.Tweening;
using Framework;
using Model.Buildings.Tier2;
using SoundManager;
using UnityEngine;
using View.Audio;
using View.Buildings;
using View.Handlers;
using View.Tiles.Gameplay;
using View.UiHelpers;
using Utils;
using Debug = UnityEngine.Debug;

namespace Lib.Powers
{
    public class MonorailVehicle : MonoBehaviour
    {
        /// <summary>
        /// Travel speed in world units per second, used whenever MoveAlongPath gets an
        /// overrideSpeed of 0.
        /// </summary>
        [SerializeField] public float speed = 5;
        /// <summary>
        /// Seconds each turn toward the next pylon takes; the rotation sequence waits out the rest
        /// of each segment after the turn.
        /// </summary>
        [SerializeField] private float rotTime = 0.2f;

        /// <summary>
        /// Started shortly after the vehicle reaches the second-to-last pylon and stopped when the
        /// run completes.
        /// </summary>
        [SerializeField] private ParticleSystem sparks;
        
        [SerializeField]
        private SoundManager.EffectSoundBank spawnSound;
        [SerializeField]
        private SoundManager.EffectSoundBank accelerateSound;
        
        [SerializeField]
        private SoundManager.EffectSoundBank moveLoopSound;
        
        /// <summary>
        /// Looping move sound, started at the first middle pylon and faded out after the last move;
        /// it is null when no loop is running.
        /// </summary>
        private SoundManager.EffectSoundInstance _moveLoop;
        
        [SerializeField]
        private SoundManager.EffectSoundBank brakeLoopSound;
        [SerializeField]
        private SoundManager.EffectSoundBank recycleSound;
        [SerializeField]
        private SoundManager.EffectSoundBank passOverPylonSound;
        
        /// <summary>
        /// Route stored by AssignPath; MoveAlongPath walks its own argument, not this field.
        /// </summary>
        private List<MonorailPylon> _path;
        public List<MonorailPylon> Path { get { return _path; } }
        
        [SerializeField]
        private Transform vehicleCable;
        
        /// <summary>
        /// Movement sequence holding positions, pylon callbacks and the sound fade; rotS runs
        /// beside it with matching segment durations, and RemoveVehicle kills both.
        /// </summary>
        private Sequence s;
        private Sequence rotS;

        /// <summary>
        /// Detaches the cable from the vehicle so it is neither moved nor destroyed with it, which
        /// is why CleanUp destroys it separately. The MapController registration and the time scale
        /// subscription made here are undone in RemoveVehicle.
        /// </summary>
        private void Start()
        {
            vehicleCable.parent = null;
            spawnSound.Play(transform.position);
            MapController.Instance.AddMonorailVehicle(this);
            if (MonoSingleton<TimeControl>.Instance)
            {
                MonoSingleton<TimeControl>.Instance.ONTimeScaleChanged += UpdateModifiedTimeScale;
            }
            
            MonoSingleton<ProgressionInterfaceHandler>.Instance.ShowRecyclingSpeedPanel();

            // Time.time makes the names of vehicles spawned at different times differ.
            gameObject.name = $"Monorail Vehicle {Time.time}";
        }

        /// <summary>
        /// The this != null checks use Unity's overloaded equality, which is false once the object
        /// is destroyed, so these steps are skipped on a vehicle that is already gone.
        /// </summary>
        void CleanUp()
        {
            if (this != null && _moveLoop != null)
            {
                if (_moveLoop.IsPlaying)
                {
                    _moveLoop.StopAndDestroy();
                }

                _moveLoop = null;
            }

            if (this != null && transform != null)
            {
                recycleSound.Play(transform.position);
            }
            
            if (this != null && vehicleCable != null)
            {
                vehicleCable.gameObject.SmartDestroy();
            }
        }
        
        /// <summary>
        /// Applies the game's time scale to both sequences, so movement and turning stay in step
        /// when the game speeds up or slows down.
        /// </summary>
        private void UpdateModifiedTimeScale(float timeScale)
        {
            if (s != null)
            {
                s.timeScale = timeScale;
            }

            if (rotS != null)
            {
                rotS.timeScale = timeScale;
            }
        }

        /// <summary>
        /// Reverses the given list in place before walking it, so the caller's list is changed, and
        /// its last element after reversal is the arrival pylon passed to onArriveCallback. A null
        /// path, or any pylon whose view building cannot be found, removes the vehicle instead. A
        /// one-element path builds no segments and goes straight to the callback.
        /// </summary>
        public void MoveAlongPath(List<MonorailPylon> path, object infoObject, System.Action<MonorailVehicle, MonorailPylon, object> onArriveCallback, float overrideSpeed = 0)
        {
            if (overrideSpeed == 0)
            {
                overrideSpeed = speed;
            }

            if (path == null)
            {
                RemoveVehicle();
                return;
            }

            s = DOTween.Sequence();
            rotS = DOTween.Sequence();

            path.Reverse();

            // Each iteration i builds the segment from path[i - 1] to path[i], using each pylon's
            // powerCablePoint position.
            for (int i = 1; i < path.Count; i++)
            {
                GameplayTile currPos = MonoSingleton<MapController>.Instance.GetGameplayTile(path[i].x, path[i].z);
                ViewBuilding currPylon = MonoSingleton<MapController>.Instance.GetViewBuildingAt(currPos);

                if (currPylon == null)
                {
                    RemoveVehicle();
                    return;
                }

                GameplayTile prevPos = MonoSingleton<MapController>.Instance.GetGameplayTile(path[i - 1].x, path[i - 1].z);
                ViewBuilding prevPylon = MonoSingleton<MapController>.Instance.GetViewBuildingAt(prevPos);

                if (prevPylon == null)
                {
                    RemoveVehicle();
                    return;
                }

                // Only the first segment eases in and only the last eases out; a two-pylon path
                // has a single segment that does both. For four pylons: i = 1 is InSine, i = 2 is
                // Linear, and i = 3 is OutSine.
                Ease ease = path.Count == 2 ? Ease.InOutSine :
                    i == 1 ? Ease.InSine :
                    i == path.Count - 1 ? Ease.OutSine : Ease.Linear;
                

                float dist = Vector3.Distance(currPylon.powerCablePoint.position, prevPylon.powerCablePoint.position);

                // End segments run at three quarters of the speed. With speed 5 and a 10-unit
                // segment, an end segment takes 10 / 3.75 ≈ 2.67 s and a middle one takes 2 s.
                float sp = i == 1 || i == path.Count - 1 ? overrideSpeed * 0.75f : overrideSpeed;
                
                // Copies i so each callback keeps its own index instead of the shared loop
                // variable's final value.
                int idx = i;
                s.AppendCallback(()=>UpdateCurrentPylons(idx, path));
                s.Append(transform.DOMove(currPylon.powerCablePoint.position, dist / sp).SetEase(ease));

                // Fires on arrival at the second-to-last pylon and starts the sparks a third of
                // the finished segment's duration later. With only two pylons, i never equals 0
                // here, so no sparks play.
                if (i == path.Count - 2)
                {
                    s.AppendCallback(()=> Invoke("PlaySparks", dist / (sp * 3)));
                }

                // Turns toward the next pylon, then waits out the rest of the segment so the next
                // turn starts when the next move does.
                rotS.Append(transform.DOLookAt(currPylon.powerCablePoint.position, rotTime));
                rotS.AppendInterval(dist / sp - rotTime);
            }

            // After the last move, fades the loop sound over 0.25 s; the following 0.25 s interval
            // lets the fade finish before OnComplete runs.
            s.AppendCallback(()=>
            {
                if(_moveLoop != null)
                {
                    _moveLoop.FadeOutAndDestroy(0.25f, false);
                    _moveLoop = null;
                }
            });
            s.AppendInterval(0.25f);
            
            rotS.Play();
            // The final UpdateCurrentPylons call leaves the vehicle subscribed to the last two
            // pylons' OnRemove before the arrival callback receives the end pylon and infoObject.
            s.Play().OnComplete(() =>
            {
                sparks.Stop();
                UpdateCurrentPylons(path.Count - 1, path);
                onArriveCallback?.Invoke(this, path[path.Count - 1], infoObject);
            });

            // Starts both sequences at the current recycling speed, because the event only reports
            // later changes.
            UpdateModifiedTimeScale(TimeControl.RecyclingSpeedMultiplier);
        }

        public void AssignPath(List<MonorailPylon> path)
        {
            _path = path;
        }

        void PlaySparks()
        {
            sparks.Play();
        }
        
        /// <summary>
        /// Runs at the start of the segment from path[index - 1] to path[index] and again on
        /// arrival. It removes the vehicle if the current pylon is out of range or has no view
        /// building. It moves the RemoveVehicle handler from the other pylons' OnRemove to the
        /// current and previous pylon, so demolishing either one while the vehicle travels between
        /// them removes it, and it plays the sound for that point of the trip.
        /// </summary>
        void UpdateCurrentPylons(int index, List<MonorailPylon> path)
        {
            MonorailPylon currPylon = null;
            MonorailPylon prevPylon = null;

            if (index >= 0 && index < path.Count)
            {
                currPylon = path[index];
            }
            
            if (index - 1 >= 0 && index - 1 < path.Count)
            {
                prevPylon = path[index - 1];
            }

            if (currPylon == null)
            {
                RemoveVehicle();
                return;
            }

            if (MonoSingleton<MapController>.Instance.GetViewBuilding(currPylon) == null)
            {
                RemoveVehicle();
                return;
            }
                
            foreach (MonorailPylon pylon in path)
            {
                if (currPylon == null || pylon != currPylon)
                {
                    if (prevPylon == null || pylon != prevPylon)
                    {
                        // A pylon whose view building was already removed is skipped.
                        var pylonView = MonoSingleton<MapController>.Instance.GetViewBuilding(pylon);
                        if (pylonView != null)
                        {
                            pylonView.GetComponent<ViewMonorailPylon>().OnRemove -= RemoveVehicle;
                        }
                    }
                }
            }

            if (currPylon != null)
            {
                MonoSingleton<MapController>.Instance.GetViewBuilding(currPylon).GetComponent<ViewMonorailPylon>().OnRemove += RemoveVehicle;
            }

            if (prevPylon != null)
            {
                MonoSingleton<MapController>.Instance.GetViewBuilding(prevPylon).GetComponent<ViewMonorailPylon>().OnRemove += RemoveVehicle;
            }

            // Index 0 plays the start sound; middle indices start the loop once and mark each
            // pylon passed; the last index brakes only on paths longer than two pylons.
            if (index == 0)
            {
                print("play accelerateSound".Red());
                accelerateSound.Play(transform.position);
            }
            else if (index > 0 && index < path.Count - 1)
            {
                if (_moveLoop == null)
                {
                    _moveLoop = moveLoopSound.Play(transform);
                    _moveLoop.SetLooping(true);
                }
                
                passOverPylonSound.Play(transform.position);
            }
            else if (index == path.Count - 1)
            { 
                if (path.Count > 2)
                {
                    passOverPylonSound.Play(transform.position);
                    brakeLoopSound.Play(transform);
                }
            }
        }

        /// <summary>
        /// Can be raised by a pylon's OnRemove mid-trip. A playing sequence is killed without
        /// completing, so onArriveCallback does not run, and the object is destroyed after 0.1 s.
        /// An exception is logged instead of reaching the caller, but any steps after it are
        /// skipped.
        /// </summary>
        public void RemoveVehicle()
        {
            try
            {
                MapController.Instance.RemoveMonorailVehicle(this);

                if (s != null)
                {
                    if (s.IsPlaying())
                    {
                        s.Kill(false);
                        s = null;
                    }
                }

                if (rotS != null)
                {
                    if (rotS.IsPlaying())
                    {
                        rotS.Kill(false);
                        rotS = null;
                    }
                }

                if (this != null && gameObject != null)
                {
                    Destroy(gameObject, 0.1f);
                }
                
                if (MonoSingleton<TimeControl>.Instance)
                {
                    MonoSingleton<TimeControl>.Instance.ONTimeScaleChanged -= UpdateModifiedTimeScale;
                }

                CleanUp();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Snaps the start and end tiles to the pylons in nodes that are nearest in 3D, comparing
        /// tile positions with (x, Height, z), then searches between them. Returns null with an
        /// error log when nodes is empty, and null from Pathfind when the two pylons are not
        /// connected.
        /// </summary>
        public static List<MonorailPylon> GetPath(GameplayTile start, GameplayTile end, HashSet<MonorailPylon> nodes)
        {
            float minDistToA = float.MaxValue;
            float minDistToB = float.MaxValue;
            MonorailPylon nodeA = null;
            MonorailPylon nodeB = null;

            foreach (MonorailPylon pylon in nodes)
            {
                Vector3 pylonLocation = new Vector3(pylon.x, pylon.Height, pylon.z);
                float distToA = Vector3.Distance(start.transform.position, pylonLocation);

                if (distToA < minDistToA)
                {
                    nodeA = pylon;
                    minDistToA = distToA;
                }

                float distToB = Vector3.Distance(end.transform.position, pylonLocation);

                if (distToB < minDistToB)
                {
                    nodeB = pylon;
                    minDistToB = distToB;
                }
            }

            if (nodeA == null || nodeB == null)
            {
                UnityEngine.Debug.LogError("Pathing error " + nodeA + " " + nodeB);
                return null;
            }
            
            return Pathfind(nodeA, nodeB);
        }

        // A*
        static List<MonorailPylon> Pathfind(MonorailPylon start, MonorailPylon destination)
        {
            // The search state g, h, f and parent is stored on the pylons themselves, so each
            // search overwrites what the last one left. Every link costs 1, so g counts hops and h
            // is the rounded flat distance to the destination.
            HashSet<MonorailPylon> _openList = new HashSet<MonorailPylon>();
            HashSet<MonorailPylon> _closedList = new HashSet<MonorailPylon>();
            HashSet<MonorailPylon> _pylonsInRange = new HashSet<MonorailPylon>();

            start.g = 0;
            start.h = EuclideanDistance(start, destination);
            start.f = start.g + start.h;
            start.parent = null;
            _openList.Add(start);

            // Picks the open pylon with the lowest f by a linear scan; ties go to whichever pylon
            // the set enumerates first.
            while (_openList.Count != 0)
            {
                MonorailPylon pylonWithMinF = null;
                int minF = int.MaxValue;
                foreach (MonorailPylon pylon in _openList)
                {
                    if (pylon.f < minF)
                    {
                        minF = pylon.f;
                        pylonWithMinF = pylon;
                    }
                }

                _openList.Remove(pylonWithMinF);
                _closedList.Add(pylonWithMinF);

                if (pylonWithMinF == destination)
                {
                    _pylonsInRange.Add(destination);
                    //found destination
                    break;
                }

                foreach (MonorailPylon succesor in pylonWithMinF.connectedPylons)
                {
                    if (succesor == null)
                    {
                        continue;
                    }
                    // A successor reached with fewer hops than its recorded g is taken out of
                    // either list, so the block below adds it again with the shorter route.
                    int g = pylonWithMinF.g + 1;
                    if (succesor.g != 0 && _openList.Contains(succesor) && g < succesor.g)
                    {
                        _openList.Remove(succesor);
                    }
                    if (succesor.g != 0 && _closedList.Contains(succesor) && g < succesor.g)
                    {
                        _closedList.Remove(succesor);
                    }

                    if (!_openList.Contains(succesor) && !_closedList.Contains(succesor))
                    {
                        succesor.g = g;
                        succesor.h = EuclideanDistance(succesor, destination);
                        succesor.f = succesor.g + succesor.h;
                        succesor.parent = pylonWithMinF;

                        _openList.Add(succesor);
                    }
                }
            }

            // If the destination is never reached, no route is returned.
            if (destination == null || !_closedList.Contains(destination))
            {
                return null;
            }

            // Walks the parent links back from the destination and returns null if the chain
            // breaks. The start pylon is appended after the collected pylons, and MoveAlongPath
            // reverses the result before use.
            var parent = destination;
            while (parent != start)
            {
                if (parent == null)
                {
                    return null;
                }
                _pylonsInRange.Add(parent);
                parent = parent.parent;
            }

            return new List<MonorailPylon>(_pylonsInRange){start};
        }

        /// <summary>
        /// Distance on the x-z grid, rounded to the nearest int: (0,0) to (3,4) gives 5, and (0,0)
        /// to (1,1) gives 1.
        /// </summary>
        static int EuclideanDistance(MonorailPylon a, MonorailPylon b)
        {
            return Mathf.RoundToInt(Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z)));
        }
    }
}
