/*
 * Swaps a fissure's smoke effect for bubbles once its tile has turned into lake floor. In live
 * play, SwitchSmokeToBubbles stops new smoke and shows the bubbles nine seconds later. When
 * loading a save, PlaceBuilding goes straight to the bubbles if the saved map lists this fissure's
 * tile for lake replacement and the climate state says the lake floor was replaced.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using UnityEngine;
using Utils;
using Framework;
using Model;

namespace View.Buildings.Nature
{
    public class ViewFissure: MonoBehaviour, ICallOnPlace
    {
        public ParticleSystem smokeParticles;
        public ParticleSystem bubbleParticles;

        private ViewBuilding _viewBuilding;
        
        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }
        
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            if (isLoadingFromSave)
            {
                List<Vector2Int> tilesToReplace = MonoSingleton<MapController>.Instance.MapState.tilesToReplaceWithLake;
                Vector2Int fissureCoords = new Vector2Int(_viewBuilding.X, _viewBuilding.Z);
                if (tilesToReplace != null && tilesToReplace.Contains(fissureCoords))
                {
                    if (MonoSingleton<GameController>.Instance.GameState.climateState.hasReplacedLakeFloor)
                    {
                        StartBubbles();
                    }
                }
            }
        }

        public void SwitchSmokeToBubbles()
        {
            smokeParticles.DisableEmission();
            // Emission stops at once, but the smoke object stays active for nine more seconds, so
            // smoke already emitted keeps playing until StartBubbles hides it.
            Invoke(nameof(StartBubbles), 9f);
        }

        void StartBubbles()
        {
            smokeParticles.gameObject.SetActive(false);
            bubbleParticles.gameObject.SetActive(true);
        }
    }
}
