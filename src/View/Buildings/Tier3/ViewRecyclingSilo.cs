/*
 * Animates a recycling silo absorbing buildings when it is placed. PlaceBuilding triggers the open
 * animation, and 1.5 seconds later CreateLeaves walks the silo model's processedBuildings list.
 * For each building it sends a resource stream from that building's root tile to two units above
 * the silo. Then, for each tile of the building's footprint, it re-syncs the tile and plays a poof
 * and the recycle sound.
 */
using Controller;
using Controller.Map;
using Data;
using Global;
using Model;
using SoundManager;
using UnityEngine;
using Utils;
using ViewBuilding = View.Buildings.ViewBuilding;
using Framework;
using View.Handlers;
using View.Tiles.Gameplay;
using RecyclingSilo = Model.Buildings.Tier3.RecyclingSilo;

namespace View.Buildings.Tier3
{
    public class ViewRecyclingSilo : MonoBehaviour, ICallOnPlace
    {
        private static readonly int PlayOpenAnim = Animator.StringToHash("PlayOpenAnim");
        
        private Animator _animator;
        private ViewBuilding _viewBuilding;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            _animator = GetComponentInChildren<Animator>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            var recyclingSilo = (RecyclingSilo) _viewBuilding.UnderlyingBuilding;
            // With no model or no processed list, neither the animation nor the delayed effects
            // run.
            if (recyclingSilo?.processedBuildings == null)
            {
                return;
            }

            PlayOpenAnimation();
            // Invoke finds the method by name; nameof keeps the string in step with a rename.
            Invoke(nameof(CreateLeaves), 1.5f);
        }
        
        void CreateLeaves()
        {
            var recyclingSilo = (RecyclingSilo) _viewBuilding.UnderlyingBuilding;
            foreach (var building in recyclingSilo.processedBuildings)
            {
                var viewTile = MapController.Instance.GetGameplayTile(building.x, building.z);
                ResourceTornadoHandler.Instance.SendResourcesFromAtoB(viewTile.transform.position, transform.position.PlusY(2f));

                for (var x = 0; x < building.Footprint.x; x++)
                {
                    for (var z = 0; z < building.Footprint.y; z++)
                    {
                        var gameplayTilePosition = new Vector2Int(building.x + x, building.z + z);
                        MapSyncController.Instance.ManuallySyncTile(gameplayTilePosition);
                        
                        // The poof is sized by the larger footprint side and played at the root
                        // tile for every footprint tile, so a 2x3 building plays it, and the
                        // sound, six times at the same spot.
                        var biggerDimension = Mathf.Max(building.Footprint.x, building.Footprint.y);
                        ParticleEffectsHandler.Instance.PlayBuildingRecyclePoof(viewTile.transform.position, biggerDimension);
                        
                        AudioHolder.Instance.generalRecycle.Play();
                    }
                }
            }
        }

        private void PlayOpenAnimation()
        {
            _animator.SetTrigger(PlayOpenAnim);
        }
    }
}
