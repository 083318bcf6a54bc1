/*
 * Sends recycler vehicles from a placed station along the monorail to pylons that carry a
 * recycling beacon, one dispatch at a time. Update polls on a timer. SendRecyclerToBeacon picks
 * the farthest reachable beacon pylon without a live recycler and starts PlayAnim, whose non-null
 * _animRoutine blocks further polling until the doors close. On arrival, RecycleAtTargetPoint
 * waits for other recyclers to clear the pylon and recycles the buildings around it.
 * ResourceTornadoDelayed then pays out money, clears the pylon area and removes the vehicle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Framework;
using Lib.Powers;
using Model.Buildings;
using Model.Buildings.Tier2;
using Model.Buildings.Tier3;
using Model.Commands;
using Model.Helpers;
using SoundManager;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Buildings.Tier3
{
    public class ViewMonorailRecyclingStation : MonoBehaviour, ICallOnPlace
    {
        [SerializeField]
        private MonorailVehicle recyclingMonorailVehiclePrefab;

        [SerializeField]
        private Transform liftJoint;
        
        /// <summary>
        /// Seconds between beacon checks; PlayAnim rewrites it while a dispatch runs.
        /// </summary>
        [SerializeField]
        private float beaconCheckTime = 1;

        private ViewBuilding _viewBuilding;

        private float _timer;

        /// <summary>
        /// One recycler per destination pylon. An entry stays after its vehicle is destroyed; the
        /// Unity null check on the value then frees the pylon for a new dispatch.
        /// </summary>
        private Dictionary<MonorailPylon, MonorailVehicle> _recyclers;

        private bool _placed;

        private Animation _animation;

        /// <summary>
        /// The running dispatch coroutine, or null when idle; Update checks it so dispatches never
        /// overlap.
        /// </summary>
        private IEnumerator _animRoutine;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            _animation = GetComponentInChildren<Animation>();

            _recyclers = new Dictionary<MonorailPylon, MonorailVehicle>();
        }
        
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            _placed = true;
        }

        private void Update()
        {
            if (!_placed)
            {
                return;
            }

            _timer -= Time.deltaTime;

            // The timer starts at zero, so the first check runs on the first frame after
            // placement.
            if (_timer <= 0 && _animRoutine == null)
            {
                _timer = beaconCheckTime;

                SendRecyclerToBeacon();
            }
        }

        private void SendRecyclerToBeacon()
        {
            var station = (MonorailRecyclerStation) _viewBuilding.UnderlyingBuilding;

            var pathablePylons = new HashSet<MonorailPylon>();
            
            foreach (var pylon in station.GetPathablePylons())
            {
                if (pylon != null)
                {
                    pathablePylons.Add(pylon);
                }
                else
                {
                    Debug.LogError("Null pylon found in path");
                }
            }
            
            // Pylons farthest by node distance are served first, and the loop stops after starting
            // one dispatch.
            foreach (var pylon in pathablePylons.OrderByDescending(pylon => station.NodeDistanceTo(pylon)))
            {
                if (RecyclingBeacon.HasRecyclingBeaconAtCoords(pylon.x, pylon.z))
                {
                    if (_recyclers.ContainsKey(pylon) && _recyclers[pylon] != null)
                    {
                        continue;
                    }

                    if (_animRoutine != null)
                    {
                        Debug.LogError("Anim routine should be null");
                    }

                    _animRoutine = PlayAnim(pylon, pathablePylons);

                    StartCoroutine(_animRoutine);

                    break;
                }
            }
        }

        private IEnumerator PlayAnim(MonorailPylon destPylon, HashSet<MonorailPylon> pathable)
        {
            // Open doors
            _animation.Play("MonorailRecyclingStationOpen");

            var openAnimation = _animation.GetClip("MonorailRecyclingStationOpen");

            beaconCheckTime = 999;
            
            var mapController = MonoSingleton<MapController>.Instance;
            // The path starts from the tile offset by one in both x and z from the building's
            // origin.
            var startTile = mapController.GetGameplayTile(_viewBuilding.UnderlyingBuilding.x + 1, _viewBuilding.UnderlyingBuilding.z + 1);
            var destTile = mapController.GetGameplayTile(destPylon.x, destPylon.z);
            
            // The vehicle is created while the doors open and parked under the lift joint.
            var recycler = CreateRecycler(destPylon);

            var path = MonorailVehicle.GetPath(startTile, destTile, pathable);

            recycler.AssignPath(path);

            yield return new WaitForSeconds(openAnimation.length);

            var moveTime = 1f;
            
            // Slides the vehicle to the building's power cable point over moveTime before it
            // leaves on the track.
            _recyclers[destPylon].transform.DOMove(_viewBuilding.powerCablePoint.position, moveTime);

            yield return new WaitForSeconds(moveTime);
            
            MoveRecycler(destPylon, path);

            _animation.Play("MonorailRecyclingStationClose");

            var closeAnimation = _animation.GetClip("MonorailRecyclingStationClose");

            // From here on, checks run one close-animation length apart.
            beaconCheckTime = closeAnimation.length;
            
            yield return new WaitForSeconds(closeAnimation.length);

            // Clearing the routine reopens polling in Update.
            _animRoutine = null;
        }

        private MonorailVehicle CreateRecycler(MonorailPylon destPylon)
        {
            // Overwrites any earlier entry for this pylon; SendRecyclerToBeacon only gets here
            // when that entry's vehicle is gone.
            _recyclers[destPylon] = Instantiate(recyclingMonorailVehiclePrefab, liftJoint);

            _recyclers[destPylon].transform.localPosition = new Vector3(0, 0.7f, 0);
            _recyclers[destPylon].transform.localRotation = Quaternion.Euler(new Vector3(0, -135, 0));
            // Starts squashed to half height, then grows back to full over 0.1 seconds after a 0.5
            // second delay.
            _recyclers[destPylon].transform.localScale = new Vector3(1, 0.5f, 1);
            _recyclers[destPylon].transform.DOScaleY(1, 0.1f).SetEase(Ease.InOutSine).SetDelay(0.5f);

            return _recyclers[destPylon];
        }

        private void MoveRecycler(MonorailPylon destPylon, List<MonorailPylon> path)
        {
            // Unparenting from the lift joint makes the vehicle move in world space along the
            // path; RecycleAtPylon runs when it arrives.
            _recyclers[destPylon].transform.parent = null;

            _recyclers[destPylon].MoveAlongPath(path, null, RecycleAtPylon);
        }

        private void RecycleAtPylon(MonorailVehicle vehicle, MonorailPylon endingPylon, object infoObject)
        {
            vehicle.GetComponentInChildren<Animation>().Play("Open");

            CoroutineUtils.StartCoroutine(RecycleAtTargetPoint(vehicle, endingPylon));
        }

        private IEnumerator RecycleAtTargetPoint(MonorailVehicle vehicle, MonorailPylon endingPylon)
        {
            float timeOut = 60;
            
            // Iterates a copy because the loop yields. A dispatch during the wait can write to
            // _recyclers, which would break enumeration of the live dictionary.
            foreach (var kvp in new Dictionary<MonorailPylon, MonorailVehicle>(_recyclers))
            {
                if (vehicle == kvp.Value)
                {
                    continue;
                }

                if (kvp.Key == null || kvp.Value == null || kvp.Value.Path == null)
                {
                    continue;
                }

                // Waits while another recycler's path still includes this pylon. The 60-second
                // timeout is shared across all other recyclers, not reset per vehicle.
                while(kvp.Value.Path.Contains(endingPylon))
                {
                    if (kvp.Value == null)
                    {
                        break;
                    }
                    
                    timeOut -= Time.deltaTime;

                    if (timeOut <= 0)
                    {
                        Debug.LogError("Waited for more than 60 seconds");
                        break;
                    }

                    yield return null;
                }
            }
            
            var endingTile = MonoSingleton<MapController>.Instance.MapState.GetTile(endingPylon.x, endingPylon.z);

            // The radius is read from a freshly built RecyclingBeacon's Range. Deltas are gathered
            // around the end tile, with Heliocage and RadiationCleanser passed as type arguments.
            var deltas = RecyclingHelper.GetRecyclingDeltasInCircle(
                BuildingFactory.CreateBuilding(Model.Type.RecyclingBeacon).Range, endingTile, out var recycledBuildings,
                Model.Type.Heliocage, Model.Type.RadiationCleanser);

            var recycleCommand = new Command(deltas);
            
            // Item1 is the money paid later by ResourceTornadoDelayed; Item2 lists the buildings
            // that get effects below.
            var resourceInfo = RecyclingHelper.FinishRecycling(
                recycleCommand);

            MonoSingleton<GameController>.Instance.ExecuteCommand(recycleCommand);
            
            foreach (var building in resourceInfo.Item2)
            {
                var tile = MonoSingleton<MapController>.Instance.GetGameplayTile(building.x, building.z);
                MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(tile.transform.position, vehicle.transform.position.PlusY(1));
                
                MonoSingleton<MapSyncController>.Instance.ManuallySyncBuildingTiles(building, false);

                // Poof size follows the larger footprint side, so a 2 by 3 building gives 3.
                var size = Mathf.Max(building.Footprint.x, building.Footprint.y);
                
                MonoSingleton<ParticleEffectsHandler>.Instance.PlayBuildingRecyclePoof(tile.transform.position, size);
                
                Framework.ScriptableObjectSingleton<AudioHolder>.Instance.generalRecycle.Play();
            }
            
            // Started on this component, so Unity stops it if the station's object is destroyed or
            // deactivated.
            StartCoroutine(ResourceTornadoDelayed(endingTile, resourceInfo.Item1, vehicle));
        }

        private IEnumerator ResourceTornadoDelayed(Model.Tile t, int moneyAmount, MonorailVehicle vehicle)
        {
            // The position is captured before the wait because the vehicle is removed before the
            // final tornado.
            var pos = vehicle.transform.position;
            
            yield return new WaitForSeconds(2.5f);

            // Covers radius 1 around the end tile, with the pylon and beacon types as arguments,
            // and pairs it with the money payout in one command.
            var deltas = RecyclingHelper.GetRecyclingDeltasInCircle(
                1, t, out _,
                Model.Type.MonorailPylon, Model.Type.RecyclingBeacon, Model.Type.StandaloneRecyclingBeacon);

            var moneyCommand = new Command(deltas) { currencyDelta = moneyAmount };
            
            MonoSingleton<GameController>.Instance.ExecuteCommand(moneyCommand);
            MonoSingleton<InterfaceController>.Instance.UpdateInterfaceWithCommand(moneyCommand, true);

            MonoSingleton<ParticleEffectsHandler>.Instance.PlayBuildingRecyclePoof(pos, 1);
            
            MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(t.x, t.z));

            // Unity's null check skips removal if the vehicle was already destroyed during the
            // wait.
            if (vehicle)
            {
                vehicle.RemoveVehicle();
            }
            
            yield return new WaitForSeconds(0.3f);

            MonoSingleton<ResourceTornadoHandler>.Instance.SendResourceBackToCurrencyPointLots(
                pos, pos.PlusY(5));
        }
    }
}
