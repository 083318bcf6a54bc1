/*
 * Shows tier 3 progress as two shader bars, animal happiness and recycling, plus text counts, and
 * controls when the launch button appears. Create seeds the animal bar, starts a coroutine that
 * checks the launch conditions every half second until the button is active, and attaches
 * GoalSegmentOnHover components to the two hover objects. Update animates both bars toward live
 * values and refreshes the texts, but does nothing once the launch button is active in the
 * hierarchy. Project shows projected counts in projection green, and HideProjection resets only
 * the animal bar's offset. The ITier3ProgressionUI members return the launch button and null for
 * the animal button and popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Controller;
using Framework;
using Model.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Handlers;
using View.Handlers.Selection;
using View.UiHelpers.AnimalInterface;
using View.UiHelpers.Panels;

namespace View.UiHelpers.ProgressUIs
{
    [Serializable]
    public class Tier3ProgressUI : ITier3ProgressionUI, IProgressionUI
    {
        private static readonly int Progress = Shader.PropertyToID("_Progress");
        private static readonly int PreviewOffset = Shader.PropertyToID("_PreviewOffset");

        [SerializeField]
        private Image tier3AnimalProgressImage;

        [SerializeField]
        private Image tier3RecyclingProgressImage;

        [SerializeField]
        private TextMeshProUGUI happyAnimalsCount;

        [SerializeField]
        private TextMeshProUGUI recyclingBuildingsText;

        [SerializeField]
        private Button launchButton;

        [SerializeField]
        private GameObject recyclingCountHover;
        
        [SerializeField]
        private GameObject animalsHover;

        /// <summary>
        /// Set once the displayed animal value reaches 1; nothing in this class clears it.
        /// </summary>
        private bool _hasReached100;
        /// <summary>
        /// Keeps the iterator started in Create, so the running check stays reachable.
        /// </summary>
        private IEnumerator _launchRoutine;

        public void Create(ProgressionState progressionState)
        {
            // Only the animal bar is seeded; Update moves the recycling bar from whatever value
            // its material already holds.
            tier3AnimalProgressImage.material.SetFloat(Progress, progressionState.Tier3AnimalHappinessProgress);
            tier3AnimalProgressImage.material.SetFloat(PreviewOffset, 0);

            _launchRoutine = LaunchButtonCheck();
            CoroutineUtils.StartCoroutine(_launchRoutine);

            //hover setups
            var recyclingPop = recyclingCountHover.AddComponent<GoalSegmentOnHover>();
            // Each hover is flagged for tier 3 and given the progression type it describes.
            recyclingPop.useTier3 = true;
            recyclingPop.progressionType = ProgressionState.Tier3ProgressionType.Recycling;

            var animalPop = animalsHover.AddComponent<GoalSegmentOnHover>();
            animalPop.useTier3 = true;
            animalPop.progressionType = ProgressionState.Tier3ProgressionType.Animals;
        }

        public void Update()
        {
            // Once the launch button shows, the bars and texts freeze at their last values.
            if (launchButton.gameObject.activeInHierarchy) return;

            float dif = 0.1f * Time.deltaTime;
            var target = GameController.Instance.GameState.progressionState.Tier3AnimalHappinessProgress;
            // At 0.1 per second, capped at the live target, a lower target applies immediately.
            var flowVal = Mathf.Min(tier3AnimalProgressImage.material.GetFloat(Progress) + dif, target);

            if (flowVal >= 1f)
                _hasReached100 = true;
            
            happyAnimalsCount.color = MonoSingleton<ColorHandler>.Instance.defaultText;
            recyclingBuildingsText.color = MonoSingleton<ColorHandler>.Instance.defaultText;

            // Without animals on the map, the count reads "N/A" instead of a ratio.
            if (MonoSingleton<AnimalController>.Instance.HasAnimalsOnMap)
            {
                // With 2 of 5 groups happy, this shows 2, a slash at size 30 raised by 0.1em, then
                // 5.
                happyAnimalsCount.text =
                    $"{(GameController.Instance.GameState.progressionState.Tier3HappyAnimalGroupsCurrent)}" +
                    @"<voffset=0.1em><size=30>/</size></voffset>" +
                    $"{(GameController.Instance.GameState.progressionState.Tier3HappyAnimalGroupsTarget)}";
            }
            else
            {
                happyAnimalsCount.text = "N/A";
            }

            recyclingBuildingsText.text = GameController.Instance.GameState.progressionState.Tier3RecyclingCount.ToString();
            tier3AnimalProgressImage.material.SetFloat(Progress, flowVal);
            
            // The recycling bar moves at the same rate, separately, toward its own target.
            var recyclingDif = 0.1f * Time.deltaTime;
            var recyclingTarget = GameController.Instance.GameState.progressionState.Tier3RecyclingProgress;
            var recyclingFlowVal = Mathf.Min(tier3RecyclingProgressImage.material.GetFloat(Progress) + recyclingDif, recyclingTarget);

            tier3RecyclingProgressImage.material.SetFloat(Progress, recyclingFlowVal);
        }

        private IEnumerator LaunchButtonCheck()
        {
            // The loop ends once the button is active, or when it is destroyed and the Unity
            // object check turns false. The wait uses scaled time.
            while (launchButton && !launchButton.gameObject.activeSelf)
            {
                TryEnableLaunchButton();
                yield return new WaitForSeconds(0.5f);
            }
        }

        private void TryEnableLaunchButton()
        {
            // All five must hold: happiness of at least 1, no recycling count left, recyclers
            // ready, an Airship placed, and the button still hidden.
            if (GameController.Instance.GameState.progressionState.Tier3AnimalHappinessProgress >= 1f
                && GameController.Instance.GameState.progressionState.Tier3RecyclingCount <= 0
                && GameController.Instance.AreRecyclersReadyToLeave() && GameController.Instance.GameState.specialBuildingsPlaced.Contains(Model.Type.Airship) &&
                !launchButton.gameObject.activeSelf)
            {
                // The steps after showing the button run once, because the coroutine loop exits
                // after activation: placement turns off, undo hides, selection clears and adjacent
                // recycling stations are recycled.
                launchButton.gameObject.SetActive(true);
                GameController.Instance.CurrentInteractionMode.SetBuildingPlacementState(false, false);
                UIHandler.Instance.undoButton.Hide(false);
                SelectionHandler.Instance.DeselectAll();
                GameController.Instance.viewAirshipBuilding.RecycleAdjacentRecyclingStations();
            }
        }

        public void Project(GameState projectedState)
        {
            var animalProjectedDif = projectedState.progressionState.Tier3AnimalHappinessProgress -
                                     GameController.Instance.GameState.progressionState.Tier3AnimalHappinessProgress;
            

            tier3AnimalProgressImage.material.SetFloat(PreviewOffset, animalProjectedDif);

            // The animal text changes only when the projection changes happiness, but the
            // recycling text below is always overwritten.
            if (!Mathf.Approximately(animalProjectedDif, 0))
            {
                // Update resets colour and text but never font size, so the size of 60 set here
                // stays afterwards.
                happyAnimalsCount.fontSize = 60;
                if (MonoSingleton<AnimalController>.Instance.HasAnimalsOnMap)
                {
                    // The projected ratio uses a plain slash, without the smaller, raised slash
                    // that Update draws.
                    happyAnimalsCount.text = $"{(projectedState.progressionState.Tier3HappyAnimalGroupsCurrent)}/" +
                                             $"{(projectedState.progressionState.Tier3HappyAnimalGroupsTarget)}";
                }
                else
                {
                    happyAnimalsCount.text = "N/A";
                }

                happyAnimalsCount.color = MonoSingleton<ColorHandler>.Instance.projectionGreen;
            }

            // The recycling label turns projection green even when the projected count equals the
            // live one.
            recyclingBuildingsText.fontSize = 60;
            recyclingBuildingsText.text = projectedState.progressionState.Tier3RecyclingCount.ToString();
            recyclingBuildingsText.color = MonoSingleton<ColorHandler>.Instance.projectionGreen;
        }

        public void HideProjection()
        {
            // The recycling bar's offset is not touched here; the texts return to defaults on the
            // next Update while the launch button is hidden.
            tier3AnimalProgressImage.material.SetFloat(PreviewOffset, 0);
        }

        //ITier3ProgressionUI Stuff
        public Button LaunchButton()
        {
            return launchButton;
        }

        public GameObject AnimalButton()
        {
            // This UI has no animal button, so callers get null and must handle it.
            return null;
        }

        public AnimalGoalPopup AnimalGoalPopup()
        {
            return null;
        }
    }
}
