/*
 * Runs fire on one tile. A burn lasts 9 seconds on a building tile and 3 on others. While an
 * unburnt, burnable neighbour at the same height exists, each expiry extends the burn by one
 * second, up to 10 times. When the fire ends, it swaps a standing building for a burnt one, except
 * beehives, which only play an effect. It then turns the tile to dead forest or ash through a
 * command and resyncs it. The component is enabled only while burning, and ImmediatelySyncBurning
 * aligns the view with the underlying tile's fire flag.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using Model;
using Model.Buildings;
using Model.Commands;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Tiles
{
    public class Burnable : MonoBehaviour
    {
        [SerializeField] private ParticleSystem fireEffect;
        private float _burnTimer;
        /// <summary>
        /// Number of one-second extensions granted in the current burn, capped at 10.
        /// </summary>
        private int _burnDelayed;
        /// <summary>
        /// Particle instances spawned in this burn. Entries are destroyed only by DestroyParticles,
        /// and StopFire only forgets them.
        /// </summary>
        private List<ParticleSystem> _fireEffects = new List<ParticleSystem>();

        public bool         IsBurning { get { return _burnTimer > 0f; } }

        private GameplayTile _tile;

        /// <summary>
        /// Counts burnt buildings placed by every instance combined. It is static and not reset
        /// here.
        /// </summary>
        public static int BurnCount = 0;

        private void Awake()
        {
            _burnTimer = 0f;
            _burnDelayed = 0;
            _tile = GetComponent<GameplayTile>();
        }

        private void Start()
        {
            // Disables Update for tiles that are not on fire, so only burning tiles tick.
            enabled = _tile.isOnFire;

            if (_tile.isOnFire)
            {
                StartBurning();
            }
        }

        // Attempts to burn
        private void Update()
        {
            // Zero means idle, positive means burning; a timer that runs out (reaching zero or
            // below) expires in that frame.
            if (_burnTimer < 0)
                return;

            // Example: a 3 s tree tile reaches zero, finds a neighbour that can burn and gets 1
            // more second. With neighbours still present it can reach 3 + 10 = 13 s at most.
            if (_burnTimer > 0)
                _burnTimer -= Time.deltaTime;

            if (_burnTimer <= 0)
            {
                if (_burnDelayed < 10 && HasNeighourThatShouldBurn())
                {
                    // Each extension spawns a fresh one-second fire effect alongside the existing
                    // ones.
                    _burnTimer = 1;
                    _burnDelayed += 1;
                    StartParticles();
                }
                else
                {
                    // Tile has expired
                    CreateBurntBuilding();
                    FinishBurning();
                    StopFire();
                }
            }
        }

        /// <summary>
        /// Checks whether a neighbouring tile at the same height can still catch fire
        /// </summary>
        private bool HasNeighourThatShouldBurn()
        {
            foreach (var neighbourData in _tile.GetFourAdjNeighbourTiles())
            {
                // Skips neighbours whose view or underlying tile is already on fire, and
                // neighbours whose type cannot burn.
                if (neighbourData.neighbour.isOnFire)
                    continue;

                // No height victims -> We don't burn trees and buildings that are lower than us
                if (neighbourData.neighbour.height != _tile.height)
                    continue;

                Model.Tile neighbour = neighbourData.neighbour.UnderlyingTile;

                if (neighbour.isOnFire)
                    continue;
                
                if (!neighbour.type.CanBurn())
                    continue;
                
                return true;
            }
            return false;
        }

        public void StartBurning()
        {
            enabled = true;
            _burnTimer = _tile.type.IsBuilding() ? 9 : 3;
            StartParticles();
            
            // Removes any green props at the tile's coordinates as it catches fire.
            if (PersistentPropsController.Instance.HasPropAt(_tile.X, _tile.Z))
            {
                PersistentPropsController.Instance.RemoveAllGreenAt(_tile.X, _tile.Z);
            }
        }

        private void StartParticles()
        {
            var particles = Instantiate(fireEffect, transform.position.PlusY(0.1f), Quaternion.identity, transform);
            var main = particles.main;
            // The effect's duration matches the burn time remaining when it spawns.
            main.duration = _burnTimer;
            particles.Play();
            _fireEffects.Add(particles);
        }

        public void StopFire()
        {
            _burnTimer = 0f;
            _burnDelayed = 0;
            _fireEffects.Clear();
            enabled = false;
        }

        public void FinishBurning()
        {
            // Tree tiles become dead forest after their tree view is removed, and other tiles
            // become ash. A tile already of type BurntBuilding returns early and is not resynced.
            if (_tile.hasTree)
            {
                MapController.Instance.RemoveViewBuildingAtLocation(_tile.X, _tile.Z);
                
                var burntTree = new Delta(_tile.UnderlyingTile, Type.DeadForest, null, null, -99, null, null, true, -98, -1, -1, 0, false, false);
                Command burntDeadTreeCommand = new Command(new List<Delta>() {burntTree});
                GameController.Instance.ExecuteCommand(burntDeadTreeCommand);
            }
            else if (_tile.type != Type.BurntBuilding)
            {
                var burnt = new Delta(_tile.UnderlyingTile, Type.Ash, null, null, -99, null, null, true, -98, -1, -1, 0, false, false);
                Command burntCommand = new Command(new List<Delta>() {burnt});
                GameController.Instance.ExecuteCommand(burntCommand);
            }
            else
            {
                return;
            }
            
            // Pushes the changed tile back to the view without waiting for a normal sync.
            MapSyncController.Instance.ManuallySyncTile(new Vector2Int(_tile.X, _tile.Z), false);
        }

        public void DestroyParticles()
        {
            foreach (var particle in _fireEffects)
            {
                try
                {
                    if (particle.gameObject)
                    {
                        Destroy(particle.gameObject);
                    }
                }
                catch (System.NullReferenceException)
                {
                    // The parent tree may already be destroyed while a burning level is loading
                }
            }
            _fireEffects.Clear();
        }

        private void CreateBurntBuilding()
        {
            // Nothing to replace when there is no building, or it is already burnt or a fissure.
            if( _tile.Building == null 
                || _tile.Building.type == Type.BurntBuilding 
                || _tile.Building.type == Type.Fissure) return;

            var origBuildingType = _tile.Building.type; // store the building type 

            // burn building
            int size = _tile.Building.UnderlyingBuilding.Footprint.x;

            if (origBuildingType == Type.Beehive)
            {
                // Beehives leave no burnt building: they play an effect and do not add to
                // BurnCount.
                ParticleEffectsHandler.Instance.PlayTypePoof(Type.Beehive, _tile.Building.GetCentre(), _tile.Building.UnderlyingBuilding.Footprint.x);
            }
            else
            {
                Building burntBuilding = BuildingFactory.CreateBuilding(Type.BurntBuilding, _tile.Building.UnderlyingBuilding.x, _tile.Building.UnderlyingBuilding.z, size);
                GameController.Instance.PlaceBuilding(burntBuilding, false, true, false);

                BurnCount++;
            }
        }


        public void ImmediatelySyncBurning()
        {
            // Starts burning only if not already burning, so an active timer is not restarted.
            // When the tile is not on fire, its effects are destroyed and the state reset.
            if (_tile.UnderlyingTile.isOnFire)
            {
                if (!IsBurning)
                    StartBurning();
            }
            else
            {
                DestroyParticles();
                StopFire();
            }
        }

    }
}
