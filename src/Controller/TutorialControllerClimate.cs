/*
 * Runs the climate tutorial as public methods Step1 to Step6, each reached by name through
 * IncrementStep after 0.25 s. Asking for Step7 finds nothing and ends the tutorial. The steps show
 * panel texts, open the climate and building panels and aim a pointer at parts of them. Step 4
 * narrows the tier 1 buttons to the irrigator and opens its info popup, and step 5 narrows tier 2
 * to the cloud seeder. Each IncrementStep closes that popup and hides the pointer before the next
 * step runs.
 */
using DG.Tweening;
using Lib;
using Lib.InteractionModes;
using Model;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Handlers;
using View.UiHelpers;
using View.UiHelpers.Climate;
using View.UiHelpers.Panels;
using Framework;

namespace Controller
{
    public class TutorialControllerClimate : MonoSingleton<TutorialControllerClimate>
    {
        /// <summary>
        /// Static; true from StartClimateTutorial until TriggerEndOfTutorial.
        /// </summary>
        public static bool ClimateTutorialInProgress;

        /// <summary>
        /// Serialized, so the first step run is one past the value set on the component.
        /// </summary>
        [SerializeField] private int step;
        public int Step => step;

        [SerializeField] private RectTransform pointer;

        /// <summary>
        /// The popup opened by Step4, kept so the next IncrementStep can hide it and drop the
        /// reference.
        /// </summary>
        private InfoPopup _irrigatorPopup;

        public void StartClimateTutorial()
        {
            ClimateTutorialInProgress = true;
            MonoSingleton<GameController>.Instance.ChangeInteractionMode<TutorialClimateInteractionMode>(true);
            MonoSingleton<TutorialPanel>.Instance.Hide();

            // The ratio can be fractional. With a 1920-pixel screen and a 1920 reference width the
            // panel's X is 700.
            var screenRatio = Screen.width / MonoSingleton<UIHandler>.Instance.canvasScaler.referenceResolution.x;

            MonoSingleton<TutorialPanel>.Instance.transform.SetX(700 * screenRatio);

            IncrementStep();
        }

        public void IncrementStep()
        {
            step++;

            // Unity's object bool check is false for null or destroyed popups, so this is skipped
            // when no popup is open.
            if (_irrigatorPopup)
            {
                _irrigatorPopup.uiTweener.Hide();
                _irrigatorPopup = null;
            }


            HidePointer();

            if (GetType().GetMethod("Step" + step) != null)
                Invoke("Step" + step, .25f);
            else
                TriggerEndOfTutorial();
        }

        public void TriggerEndOfTutorial()
        {
            ClimateTutorialInProgress = false;
            MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.hasPlayedClimateTutorial = true;
            MonoSingleton<Global.CampaignStateManager>.Instance.SaveCurrentPlayerProfile();
            // Brings back the tier 1 buttons that step 4 hid and the tier 2 buttons that step 5 hid,
            // then returns to the first tab.
            foreach (var button in MonoSingleton<UIHandler>.Instance.tierBuildings.tier1Buttons)
            {
                button.GetComponent<UiTweener>().Show();
            }
            foreach (var button in MonoSingleton<UIHandler>.Instance.tierBuildings.tier2Buttons)
            {
                button.GetComponent<UiTweener>().Show();
            }
            MonoSingleton<UIHandler>.Instance.PressTabButton(0);
            MonoSingleton<GameController>.Instance.ChangeInteractionMode<DefaultInteractionMode>(true);
            MonoSingleton<TutorialPanel>.Instance.Hide();

            pointer.GetComponent<UiTweener>().Hide();
        }



        public void Step1()
        {
            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("ClimateTutorialWelcome", false, true);

        }

        public void Step2()
        {
            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("ClimateTutorialParameters", false, true);
            MonoSingleton<UIHandler>.Instance.climatePanel.Show();
            PointAt(MonoSingleton<ClimateInterfaceHandler>.Instance.climatePanelParent, new Vector2(60, -120));
        }

        public void Step3()
        {
            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("ClimateTutorialThresholds", false, true);
            MonoSingleton<ClimateAccordion>.Instance.Show();
            PointAt(MonoSingleton<ClimateAccordion>.Instance.arrowImage, new Vector2(10, 60));
        }

        public void Step4()
        {
            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("ClimateTutorialAffectingBuildings", false, true);
            // Building placement is switched off in the current interaction mode while the
            // building panel is shown.
            MonoSingleton<GameController>.Instance.CurrentInteractionMode.SetBuildingPlacementState(false);
            MonoSingleton<UIHandler>.Instance.buildingPanel.Show();

            // Tab 0 is selected so the tier 1 buttons are the ones on screen before they are
            // filtered.
            MonoSingleton<UIHandler>.Instance.PressTabButton(0);

            foreach (var button in MonoSingleton<UIHandler>.Instance.tierBuildings.tier1Buttons)
            {
                if (button.GetComponent<TypeComponent>().type != Model.Type.Irrigator)
                {
                    // Every tier 1 button except the irrigator is hidden.
                    button.GetComponent<UiTweener>().Hide(true);
                }
            }

            // The layout is rebuilt at once so the irrigator button sits at its final position
            // before its popup opens and the pointer is placed from it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(MonoSingleton<UIHandler>.Instance.buildingPanel.GetComponent<RectTransform>());

            foreach (var button in MonoSingleton<UIHandler>.Instance.tierBuildings.tier1Buttons)
            {
                if (button.GetComponent<TypeComponent>().type == Model.Type.Irrigator)
                {
                    _irrigatorPopup = button.GetComponent<BuildingButton>().ShowInfoPopup();
                    _irrigatorPopup.Populate(Model.Type.Irrigator);
                    _irrigatorPopup.closeButton.gameObject.SetActive(false);
                    // If no tier 1 button is an irrigator, no popup opens and the pointer stays
                    // hidden from IncrementStep.
                    PointAt(_irrigatorPopup.conditionsPanel.transform, new Vector2(200, 100));
                }
            }
        }

        public void Step5()
        {
            MonoSingleton<GameController>.Instance.CurrentInteractionMode.SetBuildingPlacementState(false);
            // Tab 2 is enabled and tab 1 is pressed. Among the tier 2 buttons only the cloud
            // seeder stays visible.
            MonoSingleton<UIHandler>.Instance.EnableTabButton(2);
            MonoSingleton<UIHandler>.Instance.PressTabButton(1);

            foreach (var button in MonoSingleton<UIHandler>.Instance.tierBuildings.tier2Buttons)
            {
                if (button.GetComponent<TypeComponent>().type == Model.Type.CloudSeeder)
                {
                    button.GetComponent<UiTweener>().Show();
                }
                else
                {
                    button.GetComponent<UiTweener>().Hide(true, true);
                }
            }

            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("ClimateTutorialClimateManipulation", false, true);
            PointAt(MonoSingleton<UIHandler>.Instance.buildingPanelButtonHolder.transform, new Vector2(-30, 80));
        }

        public void Step6()
        {
            // This is the last step: the next IncrementStep looks for Step7, finds none and ends
            // the tutorial.
            MonoSingleton<TutorialPanel>.Instance.ShowWithKey("ClimateTutorialEnd", false, true);


        }

        private void PointAt(Transform target, Vector2 offset)
        {
            pointer.GetComponent<UiTweener>().Show();

            // The scale is the length of the canvas scaler's localScale vector, so offsets grow
            // with the canvas; a uniform scale of 1 gives about 1.73.
            var scale = MonoSingleton<UIHandler>.Instance.canvasScaler.GetComponent<RectTransform>().localScale.magnitude;
            pointer.position = target.position.ToVector2() + offset * scale;
            var angle = Mathf.Atan2(pointer.position.y - target.position.y, pointer.position.x - target.position.x);
            // For offset (60, -120), atan2 gives about -63 degrees, so the rotation is about 27
            // degrees.
            pointer.rotation = Quaternion.Euler(0, 0, (angle * Mathf.Rad2Deg) + 90);
        }

        private void HidePointer()
        {
            pointer.GetComponent<UiTweener>().Hide();
        }
    }
}
