/*
 * Drives the effects and timing of a dredger's ability. Dredge plays the animation, particles and
 * sound, stores the target tile and deltas, may shake the camera, and schedules
 * CreateMonorailVehicle for 55% of the way through the clip. That method executes the change as
 * one paid player command, locks the changed tiles, recalculates distances and sends a vehicle
 * along the pylon path. When the vehicle arrives, CreateDredgedEarth plays the resource and
 * tile-wave effects, syncs the dredger's tiles and removes the vehicle. PlaceBuilding must run
 * before Update or CanUseAbility read _underlyingDredger.
 */
using System.Collections.Generic;
using Data;
using Lib.Powers;
using Model;
using Model.Abilities;
using Model.Buildings.Tier1;
using Model.Buildings.Tier2;
using Model.Commands;
using SoundManager;
using Utils;
using Controller;
using Controller.Map;
using Framework;
using UnityEngine;
using View.Buildings.Interfaces;
using View.Effects;
using View.Effects.TileAnims;
using View.Handlers;
using Vector2Int = UnityEngine.Vector2Int;

namespace View.Buildings.Tier1
{
    public class ViewUnderseaDredger : MonoBehaviour, ICanUseAbility, ICallOnPlace
    {
        [SerializeField] private Animation dredgeAnim;
        [SerializeField] private ParticleSystem dredgeParticles;
        [SerializeField] private MonorailVehicle vehiclePrefab;
        [SerializeField] private GameObject isEmptyIcon;
        
        private ViewBuilding _viewBuilding;

        private bool _isPlaced;
        private Tiles.Gameplay.GameplayTile _targetTile;
        /// <summary>
        /// Dredge sets these fields and the delayed CreateMonorailVehicle reads them.
        /// </summary>
        private List<Delta> _dredgeDeltas;
        private List<MonorailVehicle> _vehicles;
        private Vector3 _iconLocalPos;
        private UnderseaDredger _underlyingDredger;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            _vehicles = new();
            
            isEmptyIcon.SetActive(false);
        }

        private void Update()
        {
            // The model's height is pinned to 0 every frame, including before placement.
            _viewBuilding.buildingModel.transform.SetY(0);
            
            if (!_isPlaced)
            {
                return;
            }
            
            if (_underlyingDredger.GetRemainingDredgeCount() == 0)
            {
                isEmptyIcon.SetActive(true);
                // The icon bobs ±0.05 units around its placed position, with a period of about
                // 1.57 s (2π / 4).
                isEmptyIcon.transform.localPosition = _iconLocalPos.PlusY(Mathf.Sin(Time.time * 4) * 0.05f);
                return;
            }
            isEmptyIcon.SetActive(false);
        }

        public void Dredge(Tiles.Gameplay.GameplayTile target, List<Delta> dredgeDeltas)
        {
            dredgeAnim.Play();
            dredgeParticles.Play();
            ScriptableObjectSingleton<AudioHolder>.Instance.dredgerDredge.Play(transform.position);
            
            _targetTile = target;
            _dredgeDeltas = dredgeDeltas;
            
            // shake the camera
            if (GameController.Instance.GameState.climateState.HasClimateParameter(ClimateParameter.GeologicalStability) && !GameController.Instance.GameState.climateState.hasPlayedEarthquake)
            {
                var geological = GameController.Instance.GameState.climateState.ClimateParameters[ClimateParameter.GeologicalStability];
                
                var maxShakeMagnitude = (1 - geological * 0.001f) * 20;
                var maxShakeDuration = 1 - geological * 0.001f;
                CameraShake.Instance.PlayOneShot(maxShakeDuration, maxShakeMagnitude, 0.97f);
            }
            
            // Invoke by method name after 55% of the clip; for a 2 s clip that is 1.1 s.
            Invoke(nameof(CreateMonorailVehicle), dredgeAnim.clip.length * .55f);
        }

        private void CreateMonorailVehicle()
        {
            var start = MapController.Instance.GetGameplayTile(_viewBuilding.X, _viewBuilding.Z);
            var end = _targetTile;
            var pylons = MonorailVehicle.GetPath(start, end, 
                ((MonorailPylon)_viewBuilding.UnderlyingBuilding).GetPathablePylons());
            var pylonView = MapController.Instance.GetViewBuildingAt(start);
            var newVehicle = Instantiate(vehiclePrefab, pylonView.powerCablePoint.position, Quaternion.identity).GetComponent<MonorailVehicle>();
            _vehicles.Add(newVehicle);

            // A single player command applies every dredge delta, charges the Dredge ability's
            // cost as a negative currency delta, and lowers geological stability by 35.
            var command = new Command(_dredgeDeltas)
            {
                isPlayerCommand = true,
                currencyDelta = -AbilityFactory.CreateAbility(Model.Power.Dredge, _viewBuilding).Data.Cost,
                ClimateImpact = new ClimateImpact
                {
                    climateImpacts = new List<ClimateImpact.ClimatePair>()
                    {
                        new ClimateImpact.ClimatePair
                        {
                            climateParameter = ClimateParameter.GeologicalStability,
                            f = -35
                        }
                    }
                }
            };
            
            GameController.Instance.ExecuteCommand(command);
            
            UIHandler.Instance.undoButton.Show();
            
            var lockCoords = new HashSet<Vector2Int>();
            foreach (var target in _dredgeDeltas)
            {
                // Each changed tile is locked and has its distance reset before one combined
                // distance recalculation.
                MapSyncController.Instance.LockTile(target.x, target.z);
                lockCoords.Add(new Vector2Int(target.x, target.z));
                MapController.Instance.MapState.GetTile(target.x, target.z).distanceHelper.ResetDistance();
            }
            GameController.Instance.RecalculateDistances();
            
            var dredgedEarthInfo = new DredgeCommand()
            {
                LockCoords = lockCoords,
                TargetPosition = new Vector2Int(_targetTile.X, _targetTile.Z),
                SourceDredger = (UnderseaDredger)_viewBuilding.UnderlyingBuilding,
            };

            newVehicle.speed *= 1.5f;
            // The info struct is boxed as object, and CreateDredgedEarth casts it back when the
            // vehicle reaches the end of the path.
            newVehicle.MoveAlongPath(pylons, dredgedEarthInfo, CreateDredgedEarth);
        }

        private void CreateDredgedEarth(MonorailVehicle vehicle, MonorailPylon endingPylon, object infoObject)
        {
            var dredgeCommand = (DredgeCommand) infoObject;
            var fromPosition = vehicle.transform.position;
            // TargetPosition.y holds the tile's Z coordinate.
            var goTile = MapController.Instance.GetGameplayTile(dredgeCommand.TargetPosition.x, dredgeCommand.TargetPosition.y);

            ResourceTornadoHandler.Instance.SendResourcesFromAtoB(fromPosition, goTile.GetSurfacePosition());
            
            TileAnimCircleTween.CreateTileWaveOutwards(dredgeCommand.TargetPosition, dredgeCommand.LockCoords);
            
            MapSyncController.Instance.ManuallySyncBuildingTiles(dredgeCommand.SourceDredger, false);
            
            _vehicles?.Remove(vehicle);
            
            vehicle.RemoveVehicle();
        }

        public bool CanSelectAbility()
        {
            // The ability can be selected again only after the animation has ended and every
            // vehicle has arrived and been removed.
            return !dredgeAnim.isPlaying && _vehicles.Count == 0;
        }

        public bool CanUseAbility()
        {
            return _underlyingDredger.GetRemainingDredgeCount() > 0;
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            // The icon's starting local position is captured here as the base for the bobbing in
            // Update.
            _iconLocalPos = isEmptyIcon.transform.localPosition;
            _underlyingDredger = (UnderseaDredger)_viewBuilding.UnderlyingBuilding;
            _isPlaced = true;
        }

        private struct DredgeCommand
        {
            public HashSet<Vector2Int> LockCoords;
            public Vector2Int TargetPosition;
            public UnderseaDredger SourceDredger;
        }
    }
}
