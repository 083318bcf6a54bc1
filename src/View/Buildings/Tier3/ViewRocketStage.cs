/*
 * Controls placement of one rocket stage: the silo appears, the stage model sinks into the ground
 * on a tween, and the tier-3 build buttons switch from this stage to the next. Stage 9 is handled
 * differently. It waits for the seedbank to fill, then absorbs the seed store and replaces the
 * sunk model with the rocket, and it despawns the drone instead of spawning one. Either the end of
 * the sink tween or TryAddSeedbankToRocket can swap the model for the rocket, whichever finds the
 * seedbank full.
 */
using System.Collections;
using Controller;
using Data;
using DG.Tweening;
using Framework;
using Global;
using Lib;
using Model;
using SoundManager;
using UnityEngine;
using Utils;
using View.Handlers;
using View.UiHelpers.SeedbankSatellitePanel;
using ViewBuilding = View.Buildings.ViewBuilding;

namespace View.Buildings.Tier3
{
    public class ViewRocketStage : MonoBehaviour, ICallOnPlace
    {
        [SerializeField]
        private GameObject silo;
        [SerializeField]
        private Mission missionSatelliteToEnable;
        [SerializeField]
        private Rocket rocket;
        /// <summary>
        /// Sink time is the absolute value of modelSinkSpeed times modelEndingOffset; with the
        /// defaults 1 and -2, the model moves to local y -2 over 2 seconds.
        /// </summary>
        [SerializeField]
        private float modelEndingOffset = -2f;
        [SerializeField]
        private float modelSinkSpeed = 1f;
        [SerializeField]
        private ViewSeedStore seedStore;
        /// <summary>
        /// Swapped for filledPiece 1.5 seconds after a stage 9 placement made while the seedbank is
        /// already full.
        /// </summary>
        [SerializeField]
        private GameObject replacedPiece;
        [SerializeField]
        private GameObject filledPiece;

        private ViewBuilding _viewBuilding;
        
        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        /// <summary>
        /// Shows the silo, starts the sink, swaps the build buttons and, when the player places a stage
        /// that carries a mission, unlocks that mission view (a load finds it in the profile).
        /// </summary>
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            silo.SetActive(true);
            MoveDown();

            StartCoroutine(DisableMyButtonAndEnableNext());
            
            if (missionSatelliteToEnable != Mission.None && !isLoadingFromSave)
            {
                foreach (var power in UIHandler.Instance.powers)
                {
                    // Skips destroyed or empty entries and any power other than the seedbank
                    // uplink; only the first match is highlighted.
                    if (!power || power.powerType != Model.Power.SeedbankUplink)
                    {
                        continue;
                    }

                    power.EnableHighlight();
                    var viewCamera = Camera.main;
                    // The stream's end is the button's screen position turned into a world point,
                    // pushed forward by the near clip distance so it lies in front of the camera.
                    ResourceTornadoHandler.Instance.SendResourcesFromAtoBLots(_viewBuilding.GetCentre(), viewCamera.ScreenToWorldPoint(power.transform.position) + (viewCamera.nearClipPlane * viewCamera.transform.forward), 1.5f);
                    break;
                }
                SeedbankSatelliteUplink.Instance.UnlockMissionView(missionSatelliteToEnable);
            }

            if (_viewBuilding.type == Type.RocketStage9)
            {
                DroneController.Instance.Despawn();
            }
            else
            {
                DroneController.Instance.Spawn();
            }
        }

        private void MoveDown()
        {
            // Seconds before the sink starts; stage 9 waits 4 instead of 2.
            var delay = 2;
            if (_viewBuilding.type == Type.RocketStage9)
            {
                CoroutineUtils.StartCoroutine(TryAddSeedbankToRocket());
                delay = 4;
            }

            // The completion handler checks the seedbank again when the tween ends, so a seedbank
            // that fills during the sink still triggers the swap.
            _viewBuilding.buildingModel.transform.DOLocalMoveY(modelEndingOffset, Mathf.Abs(modelSinkSpeed * modelEndingOffset)).SetDelay(delay).SetEase(Ease.InOutQuad).OnComplete(() =>
            {
                //rocket completely built swap models
                if (_viewBuilding.type == Type.RocketStage9 && CampaignStateManager.Instance.PlayerProfileState.seedbankState.IsSeedbankFull())
                {
                    _viewBuilding.buildingModel.SetActive(false);
                    rocket.gameObject.SetActive(true);
                }
            });
            
            if (_viewBuilding.type == Type.RocketStage9 && CampaignStateManager.Instance.PlayerProfileState.seedbankState.IsSeedbankFull())
            {
                CoroutineUtils.StartCoroutine(CoroutineUtils.AfterSeconds(1.5f,()=>
                {
                    replacedPiece.SetActive(false);
                    filledPiece.SetActive(true);
                }));
            }
        }

        private IEnumerator TryAddSeedbankToRocket()
        {
            // The do-while waits at least one second even if the seedbank is already full, then
            // checks once a second.
            do
            {
                yield return new WaitForSeconds(1f);
            } while (!CampaignStateManager.Instance.PlayerProfileState.seedbankState.IsSeedbankFull());

            // Falls back to the first ViewSeedStore under this object when none was assigned.
            if (seedStore is null)
            {
                seedStore = GetComponentInChildren<ViewSeedStore>();
            }

            ResourceTornadoHandler.Instance.SendResourcesFromAtoB(seedStore.transform.position, _viewBuilding.GetCentre());
            
            ParticleEffectsHandler.Instance.PlayBuildingRecyclePoof(seedStore.transform.position, 2);
            AudioHolder.Instance.generalRecycle.Play();
            seedStore.gameObject.SetActive(false);

            _viewBuilding.buildingModel.SetActive(false);
            rocket.gameObject.SetActive(true);
        }
        
        private IEnumerator DisableMyButtonAndEnableNext()
        {
            yield return new WaitForSeconds(1f);
            // Starts one second after placement.
            foreach (var button in UIHandler.Instance.tierBuildings.tier3Buttons)
            {
                if (!button.TryGetComponent(out TypeComponent buttonScript))
                {
                    continue;
                }

                if (buttonScript.type == _viewBuilding.type)
                {
                    button.GetComponent<Utils.UiAnimation.UiTweener>().Hide();
                    // This pause holds up the rest of the loop. A next-stage button listed after
                    // this stage's button appears two seconds after the hide; one listed before it
                    // appears at once.
                    yield return new WaitForSeconds(2f);
                }
                else if (buttonScript.type == GameController.Instance.GameState.currentRocketStage + 1)
                {
                    // The next button is the type one past the game state's current rocket stage.
                    // It is activated, marked hidden so Show starts from the hidden state, then
                    // shown with a sound.
                    button.gameObject.SetActive(true);
                    button.GetComponent<Utils.UiAnimation.UiTweener>().IsHidden = true;
                    button.GetComponent<Utils.UiAnimation.UiTweener>().Show();
                    AudioHolder.Instance.buttonAppear.Play();
                }
            }
        }
    }
}
