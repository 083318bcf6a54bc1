/*
 * Runs a scripted, step-by-step tutorial on one quadrant of the map, hiding every tile outside it
 * and narrowing camera bounds and zoom until the tutorial ends. Progress lives in the integer
 * step. IncrementStep bumps it and uses reflection to schedule the public method named "Step" plus
 * that number, which shows a TutorialPanel message and subscribes a listener for the action the
 * player must perform. Listeners for camera pans, zooms, building placement and rotate presses
 * count time or placements and hand off to TutorialPanel.HideAndIncrement once their goal is met.
 * TriggerEndOfTutorial is the single exit, reached by skipping or by Tier1Progress reaching about
 * 0.3; it unsubscribes everything, restores the map and camera, and saves the profile.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Config;
using Controller.Map;
using DG.Tweening;
using Framework;
using Global;
using Lib;
using Lib.InteractionModes;
using Model;
using Model.Buildings;
using Sirenix.OdinInspector;
using SoundManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View;
using View.Audio;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;
using View.UiHelpers.Panels;

namespace Controller
{
    public class TutorialController : MonoSingleton<TutorialController>
    {
        /// <summary>
        /// Current tutorial step; serialized so it shows in the inspector. Step 0 means started but
        /// not yet advanced, and the StepN methods, Update and the placement listener all branch on
        /// it.
        /// </summary>
        [SerializeField]
        private int step;
        
        /// <summary>
        /// Popup showing a localized "placed n/total" counter, rebuilt by RefreshCounterString.
        /// </summary>
        [SerializeField]
        private View.UiHelpers.HoverPopup counterPopup;
        
        /// <summary>
        /// Prefab spawned beside the left highlight block in CreateIrrigatorHighlights; B and C
        /// below serve the bottom and right blocks.
        /// </summary>
        [SerializeField]
        private GameObject irrArrowsA;

        [SerializeField]
        private GameObject irrArrowsB;

        [SerializeField]
        private GameObject irrArrowsC;

        /// <summary>
        /// UI arrow placed and rotated by PointAt in steps 9 and 10, hidden again when the tutorial
        /// ends.
        /// </summary>
        [SerializeField]
        private RectTransform pointer;
        
        public bool TutorialInProgress;

        public int Step
        {
            get => step;
        }

        /// <summary>
        /// Live instances of the three arrow prefabs; destroyed one by one as irrigators land near
        /// them, or all at once by ClearTutorialHighlights.
        /// </summary>
        private GameObject _arrA;

        private GameObject _arrB;
        
        private GameObject _arrC;

        /// <summary>
        /// Counts down on each toxin scrubber placed during step 6; step 6 completes when it
        /// reaches 0.
        /// </summary>
        private int _scrubbersToPlace = 4; // First part of step 6

        /// <summary>
        /// Counts down on each irrigator placed during step 8, starting from 3.
        /// </summary>
        private int _ghsPlace = 3; // First part of step 8
        
        private FlexibleTextDialog _message;

        /// <summary>
        /// Remaining seconds of edge panning the player must perform in step 1; each Decrease*Time
        /// handler subtracts Time.deltaTime per event until its value goes below zero.
        /// </summary>
        private float _edgePanTime = 0.75f;
        
        private float _mmbPanTime = 0.75f;

        private float _keyboardPanTime = 0.75f;
        
        /// <summary>
        /// Zoom needs far less accumulated time than the pans, so a short scroll is enough to pass
        /// step 4.
        /// </summary>
        private float _zoomTime = 0.05f;

        /// <summary>
        /// Localization key and a format string with a {0} slot for the localized text;
        /// RefreshCounterString combines them, so both must be set before it shows anything.
        /// </summary>
        private string currentCounterpopUpKey;
        
        private string currentFormattedCounterpopUp;


        
        public override void LateStart()
        {
            base.LateStart();
            
            // Only the tutorial-related interaction modes get the restricted setup; in any other
            // mode this controller does nothing at start.
            if (GameController.Instance.CurrentInteractionMode is TutorialInteractionMode or DifficultySelectInteractionMode or CutsceneInteractionMode)
            {
                // Shrinks camera bounds and zoom range to fit the tutorial quadrant;
                // TriggerEndOfTutorial resets both multipliers to 1.
                CameraController.Instance.maxBoundsMultiplier = 0.5f;
                CameraController.maxZoomMultiplier = 0.4f;
                
                StartCoroutine(SetUpMapState());

                TutorialPanel.Instance.Hide();
                
                // MapSize / 4 on both axes is the centre of the quadrant from 0 to MapSize / 2
                // that SetNonTutorialMapState leaves visible. Both pivot and targetPivotPos are
                // set, so the camera is not pulled back toward an older target.
                var centerPivotPosition = new Vector3(GameConstants.MapSize / 4f, 0f, GameConstants.MapSize / 4f);
                CameraController.Instance.pivot.position = centerPivotPosition;
                CameraController.Instance.targetPivotPos = centerPivotPosition;
            }
        }



        public void StartTutorial()
        {
            // Same mode check as LateStart; it guards against starting the tutorial from normal
            // play.
            if (GameController.Instance.CurrentInteractionMode is TutorialInteractionMode or DifficultySelectInteractionMode or CutsceneInteractionMode)
            {
                TutorialInProgress = true;
                // Autosaves before step 0 runs.
                CampaignStateManager.Instance.AutosaveCurrentGameState();

                // Default starting step is 0
                Framework.CoroutineUtils.AfterSecondsRoutine(0.1f, () =>
                {
                    // Runs the step 0 branch of ButtonPressListener a tenth of a second later; a
                    // null button is fine because the listener never reads it.
                    ButtonPressListener(null);
                });
            }
        }

        void Update()
        {
            if (TutorialInProgress)
            {
                // Ends the tutorial once the first tier goal is reached
                if (GameController.Instance.GameState.progressionState.Tier1Progress >= 0.299f)
                {
                    TriggerEndOfTutorial(false);
                }
            
                // In step 7 Step7 has turned building placement off, so clicking to place a
                // selected building only makes the tutorial panel play its attention effect, as a
                // cue to rotate instead.
                if (step == 7 && SelectionHandler.Instance.CurrentlySelectedBuilding && ControlsHandler.Instance.PlaceBuildingButtonClick() && !SelectionHandler.IsPointerOverUIObject())
                {
                    TutorialPanel.Instance.GetComponent<UiTweener>().TriggerEffects();
                }
            }
        }

        /// <summary>
        /// Cleans up the tutorial state, restores the game state.
        /// </summary>
        public void TriggerEndOfTutorial(bool wasSkipped)
        {
            print("End of tutorial".Yellow());
            TutorialInProgress = false;

            // If skipped, the timer won't exist
            if (IsInvoking("Step9"))
            {
                CancelInvoke("Step9");
            }

            if (_message != null)
            {
                _message.PressCloseButton();
            }
            
            // Shows every tile hidden by SetUpMapState again and restores full camera bounds and
            // zoom.
            SetNonTutorialMapState(true);
            CameraController.Instance.maxBoundsMultiplier = 1f;
            CameraController.maxZoomMultiplier = 1f;

            pointer.GetComponent<UiTweener>().Hide(false, false);
            
            // Unsubscribing
            FlexibleTextDialog.ONPressButton -= ButtonPressListener;
            CameraController.Instance.ONEdgePan -= DecreaseEdgePanTime;
            CameraController.Instance.ONMousePan -= DecreaseMmbPanTime;
            // Step3 in touch mode attaches DecreaseKeyboardPanTime to ONMousePan, so that pairing
            // is removed too. Removing a handler that was never added does nothing in C#.
            CameraController.Instance.ONMousePan -= DecreaseKeyboardPanTime;
            CameraController.Instance.ONKeyboardPan -= DecreaseKeyboardPanTime;
            CameraController.Instance.ONZoom -= DecreaseZoomTime;
            GameController.Instance.ONPlaceBuilding -= PlaceBuildingListener;
            ControlsHandler.Instance.ONRotateKeyPressed -= DetectRotatePress;

            // Keeping track of the tutorial state
            CampaignStateManager.Instance.PlayerProfileState.hasPlayedTutorial = true;
            CampaignStateManager.Instance.PlayerProfileState.hasUnlockedHandbook = true;
            CampaignStateManager.Instance.SaveCurrentPlayerProfile();

            // Setting up the final campaign state
            CampaignStateManager.Instance.AutosaveCurrentGameState();

            // A skip returns control at once and shows every tier 1 button. A completed tutorial
            // locks input while PanCameraToCenterAndZoomOut plays, and that sequence restores the
            // default mode and the buttons later.
            if (wasSkipped)
            {
                GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>();
                foreach (var button in UIHandler.Instance.tierBuildings.tier1Buttons)
                {
                    button.GetComponent<UiTweener>().Show();
                }
            }
            else
            {
                GameController.Instance.ChangeInteractionMode<AllDisabledInteractionMode>();
                PanCameraToCenterAndZoomOut();
            }

            // Hiding the tutorial panel and highlights
            TutorialPanel.Instance.Hide();
            ClearTutorialHighlights();
            // The second pass one second later removes highlights or arrows that a 1-second Invoke
            // already queued, such as ShowToxinScrubber, creates after the first pass.
            Invoke("ClearTutorialHighlights", 1f);
        }

        /// <summary>
        /// Closing sequence after a completed tutorial: the camera lerp and title fade run first,
        /// then at 18 s input returns through ChangeInteractionMode, and at 19, 20 and 21 s one
        /// building button appears per second, each with its sound.
        /// </summary>
        private void PanCameraToCenterAndZoomOut()
        {
            CameraController.Instance.LerpToCenter(11f, 7f, Ease.InOutSine);
            SelectionHandler.Instance.DisableTileHighlight(20);
            
            UIHandler.Instance.FadeInOutTitle(7.5f, 2f, 4.5f, 4f);
            
            MusicController.Instance.PlayTitleTrack();
            Invoke("ChangeInteractionMode", 18f);
            Invoke("ShowPump", 19f);
            Invoke("ShowCalcifier", 20f);
            Invoke("ShowExcavator", 21f);
        }

        /// <summary>
        /// Invoked by name from PanCameraToCenterAndZoomOut; the autosave stores the state after
        /// the closing sequence, now in default mode.
        /// </summary>
        private void ChangeInteractionMode()
        {
            GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>();
            CampaignStateManager.Instance.AutosaveCurrentGameState();
        }

        /// <summary>
        /// ShowPump, ShowCalcifier and ShowExcavator each reveal only the first tier 1 button with
        /// the matching TypeComponent. They play the appear sound even when no button matches.
        /// </summary>
        private void ShowPump()
        {
            foreach (var button in UIHandler.Instance.tierBuildings.tier1Buttons)
            {
                if (button.GetComponent<TypeComponent>().type == Type.WaterPump)
                {
                    button.GetComponent<UiTweener>().Show();
                    break;
                }
            }
            ScriptableObjectSingleton<Data.AudioHolder>.Instance.buttonAppear.Play();
        }
        
        private void ShowCalcifier()
        {
            foreach (var button in UIHandler.Instance.tierBuildings.tier1Buttons)
            {
                if (button.GetComponent<TypeComponent>().type == Type.Calcifier)
                {
                    button.GetComponent<UiTweener>().Show();
                    break;
                }
            }
            ScriptableObjectSingleton<Data.AudioHolder>.Instance.buttonAppear.Play();
        }
        
        private void ShowExcavator()
        {
            foreach (var button in UIHandler.Instance.tierBuildings.tier1Buttons)
            {
                if (button.GetComponent<TypeComponent>().type == Type.Excavator)
                {
                    button.GetComponent<UiTweener>().Show();
                    break;
                }
            }
            ScriptableObjectSingleton<Data.AudioHolder>.Instance.buttonAppear.Play();
        }

        private void ShowClimate()
        {
            UIHandler.Instance.climatePanel.GetComponent<UiTweener>().Show();
        }
        
        
        /// <summary>
        /// Waits two seconds, re-centring in between, then polls MapController.Initialized once per
        /// frame for at most 1000 frames. Whether or not it became true, it then hides the tiles
        /// outside the tutorial quadrant.
        /// </summary>
        private IEnumerator SetUpMapState()
        {
            yield return new WaitForSeconds(1f);
            TutorialPanel.Instance.Hide();
            CameraController.Instance.pivot.position = new Vector3(GameConstants.MapSize / 4f, 0f, GameConstants.MapSize / 4f);
            yield return new WaitForSeconds(1f);
            
            var breaker = 1000;
            while (!MapController.Instance.Initialized && breaker > 0)
            {
                breaker--;
                yield return null;
            }
            
            SetNonTutorialMapState(false);
        }

        /// <summary>
        /// Toggles the GameObjects of both the gameplay tile and the landscape tile. Only cells
        /// with x and z both below MapSize / 2 are skipped, so with integer division an odd MapSize
        /// leaves the middle row and column outside the quadrant.
        /// </summary>
        private void SetNonTutorialMapState(bool shown)
        {
            // Only the quad nearest the map origin is part of the tutorial level
            for (var x = 0; x < GameConstants.MapSize; x++)
            {
                for (var z = 0; z < GameConstants.MapSize; z++)
                {
                    if (x >= GameConstants.MapSize / 2 || z >= GameConstants.MapSize / 2)
                    {
                        MapController.Instance.GetGameplayTile(x, z).gameObject.SetActive(shown);
                        MapController.Instance.GetLandscapeTile(x, z).gameObject.SetActive(shown);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed in Step5 and removed in Step9 and TriggerEndOfTutorial. Placements of any
        /// other type, or in any other step, are ignored.
        /// </summary>
        private void PlaceBuildingListener(Building building)
        {
            if (step == 5 && building.Type == Type.Turbine)
            {
                TutorialPanel.Instance.HideAndIncrement();
                counterPopup.GetComponent<UiTweener>().Hide(false, false);
            }
            else if (step == 6 && building.Type == Type.ToxinScrubber)
            {
                _scrubbersToPlace--;
                currentCounterpopUpKey = "Ui.TutorialMessages.PlaceToxinScrubbersCount";
                // The counter shows placed over total. After the first scrubber _scrubbersToPlace
                // is 3, so the format is "{0} 1/4", and {0} is later replaced by the localized
                // text.
                currentFormattedCounterpopUp = "{0}" + $" {4 - _scrubbersToPlace}/4";
                RefreshCounterString();
                // Clears the highlight under the placed scrubber only; the remaining suggested
                // spots stay lit.
                HighlightHandler.Instance.ClearTutorialHighlightAt(building);

                if (_scrubbersToPlace == 0)
                {
                    TutorialPanel.Instance.HideAndIncrement();
                    counterPopup.GetComponent<UiTweener>().Hide(false, false);
                    HighlightHandler.Instance.ClearTutorialHighlights();
                }
            }
            else if (step == 8 && building.Type == Type.Irrigator)
            {
                _ghsPlace--;
                currentCounterpopUpKey = "Ui.TutorialMessages.PlaceGreenhousesCount";
                currentFormattedCounterpopUp = "{0}" + $" {3 - _ghsPlace}/3";
                RefreshCounterString();
                HighlightHandler.Instance.ClearTutorialHighlightAt(building);

                // Compares the arrow's spawn corner with the point one tile in from the building's
                // x, z corner. An arrow at (8, 0, 23) and an irrigator placed at x=8, z=23 give
                // (9, 0, 24), about 1.41 apart, so that arrow is destroyed; a distance of 3 or
                // more keeps it.
                if (_arrA && Vector3.Distance(_arrA.transform.position, new Vector3(building.x + 1, 0f, building.z + 1)) < 3)
                {
                    Destroy(_arrA);
                }

                if (_arrB && Vector3.Distance(_arrB.transform.position, new Vector3(building.x + 1, 0f, building.z + 1)) < 3)
                {
                    Destroy(_arrB);
                }

                if (_arrC && Vector3.Distance(_arrC.transform.position, new Vector3(building.x + 1, 0f, building.z + 1)) < 3)
                {
                    Destroy(_arrC);
                }

                // The third irrigator finishes step 8. It clears both the tile highlights and any
                // arrows not already removed.
                if (_ghsPlace == 0)
                {
                    TutorialPanel.Instance.HideAndIncrement();
                    counterPopup.GetComponent<UiTweener>().Hide(false, false);
                    ClearTutorialHighlights();
                }
            }
        }

        /// <summary>
        /// Unity's implicit bool on each arrow skips ones that are unassigned or already destroyed,
        /// so repeated calls do no harm.
        /// </summary>
        private void ClearTutorialHighlights()
        {
            HighlightHandler.Instance.ClearTutorialHighlights();
            if (_arrA)
            {
                Destroy(_arrA);    
            }

            if (_arrB)
            {
                Destroy(_arrB);
            }

            if (_arrC)
            {
                Destroy(_arrC);
            }
        }

        /// <summary>
        /// Acts only on step 0. In touch mode step is first forced to 2, so IncrementStep moves to
        /// 3 and Step1 and Step2, the edge and middle-mouse pan lessons, are skipped.
        /// </summary>
        private void ButtonPressListener(Button button)
        {
            if (step == 0)
            {
                var centerPivotPosition = new Vector3(GameConstants.MapSize / 4f, 0f, GameConstants.MapSize / 4f);
                CameraController.Instance.pivot.position = centerPivotPosition;
                if (SelectionHandler.Instance.IsInTouchMode)
                {
                    step = 2;
                }
                IncrementStep();
            }
        }

        /// <summary>
        /// Every step change detaches all camera handlers so an earlier step's timer stops
        /// counting. Type.GetMethod(string) finds only public methods, so StepN methods must stay
        /// public; a number with no StepN method, such as 11, just advances the counter with
        /// nothing scheduled.
        /// </summary>
        public void IncrementStep()
        {
            step++;             
            CameraController.Instance.ONEdgePan -= DecreaseEdgePanTime;
            CameraController.Instance.ONMousePan -= DecreaseMmbPanTime;
            CameraController.Instance.ONMousePan -= DecreaseKeyboardPanTime;
            CameraController.Instance.ONKeyboardPan -= DecreaseKeyboardPanTime;
            CameraController.Instance.ONZoom -= DecreaseZoomTime;
            if (GetType().GetMethod("Step" + step) != null)
            {
                Invoke("Step" + step, 0.75f);
            }
        }

        public void Step1()
        {
            // Each StepN returns early if the panel singleton is gone, as it is invoked with a
            // delay and may run during teardown.
            if (!TutorialPanel.Instance)
                return;

            TutorialPanel.Instance.ShowWithKey("Panning1", false, true);
            CameraController.Instance.ONEdgePan += DecreaseEdgePanTime;
        }

        private void DecreaseEdgePanTime()
        {
            // The handler stays subscribed after the timer goes negative, so it may call
            // HideAndIncrement on further events until IncrementStep detaches it.
            _edgePanTime -= Time.deltaTime;
         
            if (_edgePanTime < 0)
            {
                TutorialPanel.Instance.HideAndIncrement();
            }
        }

        public void Step2()
        {
            if (!TutorialPanel.Instance)
                return;
            
            TutorialPanel.Instance.ShowWithKey("Panning2", false, true);
            CameraController.Instance.ONMousePan += DecreaseMmbPanTime;
        }

        private void DecreaseMmbPanTime()
        {
            _mmbPanTime -= Time.deltaTime;
            if (_mmbPanTime < 0)
            {
                TutorialPanel.Instance.HideAndIncrement();
            }
        }

        public void Step3()
        {
            if (!TutorialPanel.Instance)
                return;
            
            // Touch devices have no keyboard, so the third pan lesson counts touch panning through
            // ONMousePan against the keyboard-pan timer.
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                TutorialPanel.Instance.ShowWithKey("PanningMobile", false, true);
                CameraController.Instance.ONMousePan += DecreaseKeyboardPanTime;
            }
            else
            {
                TutorialPanel.Instance.ShowWithKey("Panning3", false, true);
                CameraController.Instance.ONKeyboardPan += DecreaseKeyboardPanTime;
            }
        }

        private void DecreaseKeyboardPanTime()
        {
            _keyboardPanTime -= Time.deltaTime;
            if (_keyboardPanTime < 0)
            {
                TutorialPanel.Instance.HideAndIncrement();
            }
        }

        public void Step4()
        {
            if (!TutorialPanel.Instance)
                return;
            
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                TutorialPanel.Instance.ShowWithKey("ZoomMobile", false, true);
            }
            else
            {
                TutorialPanel.Instance.ShowWithKey("Zoom", false, true);
            }
            CameraController.Instance.ONZoom += DecreaseZoomTime;
        }

        private void DecreaseZoomTime()
        {
            _zoomTime -= Time.deltaTime;
            if (_zoomTime < 0)
            {
                TutorialPanel.Instance.HideAndIncrement();
            }
        }

        public void Step5()
        {
            if (!TutorialPanel.Instance)
                return;
            
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                TutorialPanel.Instance.ShowWithKey("PlaceTurbineMobile", false, false);
            }
            else
            {
                TutorialPanel.Instance.ShowWithKey("PlaceTurbine", false, false);
            }
            // The counter starts at "0/1"; the doubled braces in the interpolated string produce a
            // literal {0} slot for RefreshCounterString.
            counterPopup.GetComponent<UiTweener>().Show();
            currentCounterpopUpKey = "Ui.TutorialMessages.PlaceTurbinesCount";
            currentFormattedCounterpopUp = $"{{0}} 0/1";
            RefreshCounterString();

            var tier1Buttons = UIHandler.Instance.tierBuildings.tier1Buttons;
            // Leaves only the first tier 1 button visible; ShowTurbine reveals the turbine button
            // one second later, along with the building panel.
            for (var i = 0; i < tier1Buttons.Count; i++)
            {
                if (i == 0)
                {
                    tier1Buttons[i].GetComponent<UiTweener>().Show();
                }
                else
                {
                    tier1Buttons[i].GetComponent<UiTweener>().Hide(false, false);
                }
            }
            Invoke("ShowTurbine", 1f);

            GameController.Instance.ONPlaceBuilding += PlaceBuildingListener;
            // Limits placement to the centre for the turbine step; Step6 lifts the limit.
            GameController.Instance.CurrentInteractionMode.restrictPlacementToCenter = true;
        }

        public void RefreshCounterString()
        {
            if (string.IsNullOrEmpty(currentCounterpopUpKey) || string.IsNullOrEmpty(currentFormattedCounterpopUp))
                return;
            
            // The stored format is applied with the localized text as argument 0; a missing key
            // falls back to whatever GetStringOrDefault returns.
            var value = string.Format(
                currentFormattedCounterpopUp, 
                StringsController.Instance.GetStringOrDefault(currentCounterpopUpKey)
            );
            counterPopup.SetTextAndUpdateFont(value);
        }

        private void ShowTurbine()
        {
            UIHandler.Instance.buildingPanel.Show();
            ShowTypeButton(Type.Turbine);
        }

        public void Step6()
        {
            if (!TutorialPanel.Instance)
                return;
            
            GameController.Instance.CurrentInteractionMode.restrictPlacementToCenter = false;
            TutorialPanel.Instance.ShowWithKey("PlaceToxinScrubbers", false, false);
            // Delayed by one second, the button, the highlight spots and the counter appear
            // together after the step message.
            Invoke("ShowToxinScrubber", 1f);
        }

        private void ShowToxinScrubber()
        {
            ShowTypeButton(Type.ToxinScrubber);

            CreateToxinScrubberHighlights();
            
            counterPopup.GetComponent<UiTweener>().Show();
            currentCounterpopUpKey = "Ui.TutorialMessages.PlaceToxinScrubbersCount";
            // Builds "{0} 0/4" from the remaining count, which still holds its starting value of 4
            // at this point.
            currentFormattedCounterpopUp = $"{{0}} " + string.Format("0/{0}", _scrubbersToPlace);
            RefreshCounterString();
        }

        public void Step7()
        {
            if (!TutorialPanel.Instance)
                return;
            
            if (SelectionHandler.Instance.IsInTouchMode)
            {
                TutorialPanel.Instance.ShowWithKey("BuildingsCanBeRotatedMobile", false, false);
            }
            else
            {
                TutorialPanel.Instance.ShowWithKey("BuildingsCanBeRotated", false, false);
            }
            Invoke("ShowIrrigator", 1f);
            // Placement is turned off so this step can only be passed by rotating; Step8 turns it
            // back on.
            GameController.Instance.CurrentInteractionMode.SetBuildingPlacementState(false);
            ControlsHandler.Instance.ONRotateKeyPressed += DetectRotatePress;
        }

        private void ShowIrrigator()
        {
            ShowTypeButton(Type.Irrigator);
        }

        private void DetectRotatePress()
        {
            if (step == 7)
            {
                // Detaches itself so later rotate presses do not advance the tutorial again.
                ControlsHandler.Instance.ONRotateKeyPressed -= DetectRotatePress;
                TutorialPanel.Instance.HideAndIncrement();
            }
        }
        public void Step8()
        {
            if (!TutorialPanel.Instance)
                return;
            
            GameController.Instance.CurrentInteractionMode.SetBuildingPlacementState(true);
            TutorialPanel.Instance.ShowWithKey("PlaceGreenhouses", false, false);
            UIHandler.Instance.goalPanel.Show();
            // The irrigator spots depend on a turbine placed near the middle of the quadrant
            // during step 5.
            CreateIrrigatorHighlights();

            counterPopup.GetComponent<UiTweener>().Show();
            currentCounterpopUpKey = "Ui.TutorialMessages.PlaceGreenhousesCount";
            currentFormattedCounterpopUp = $"{{0}} " + string.Format("0/{0}", _ghsPlace);
            RefreshCounterString();
        }

        public void Step9()
        {
            if (!TutorialPanel.Instance)
                return;

            // Momentarily allow to open the handbook for the players
            TutorialPanel.Instance.ShowWithKey("Handbook", true, true);
            GameController.Instance.ONPlaceBuilding -= PlaceBuildingListener;
            // Saves the handbook unlock at once and refreshes the utility panel so its button is
            // usable while this step is shown.
            CampaignStateManager.Instance.PlayerProfileState.hasUnlockedHandbook = true;
            CampaignStateManager.Instance.SaveCurrentPlayerProfile();
            UtilityPanel.Instance.RefreshButtons();
            PointAt(UtilityPanel.Instance.transform, new Vector2(80, 180));
        }

        public void Step10()
        {
            if (!TutorialPanel.Instance)
                return;
            
            TutorialPanel.Instance.ShowWithKey("AchieveGreenery", false, true);
            PointAt(UIHandler.Instance.goalPanel.transform, new Vector2(80, -120));
        }

        private void PointAt(Transform target, Vector2 offset)
        {
            pointer.GetComponent<UiTweener>().Show();
            // localScale.magnitude of a uniform scale s is s multiplied by the square root of 3,
            // so at a canvas scale of 1 an offset of (80, 180) moves the pointer about (139, 312)
            // pixels.
            var scaleFactor = UIHandler.Instance.canvasScaler.GetComponent<RectTransform>().localScale.magnitude;
            pointer.position = target.position.ToVector2() + (offset * scaleFactor);
            // Angle of the vector from target to pointer, converted to degrees, with 90 added
            // before it is applied to the z rotation. For an offset of (80, 180) atan2 gives about
            // 66 degrees, so the rotation is about 156.
            var angle = Mathf.Atan2(pointer.position.y - target.position.y, pointer.position.x - target.position.x);
            pointer.rotation = Quaternion.Euler(0, 0, (angle * 180 / Mathf.PI) + 90);
        }

        /// <summary>
        /// For each turbine, takes the points on a circle of the turbine's range at 45, 135, 225
        /// and 315 degrees and highlights the 2x2 block at each. The HashSet merges overlapping
        /// blocks, and tiles off the map are skipped by the null check.
        /// </summary>
        public void CreateToxinScrubberHighlights()
        {
            foreach (var building in MapController.Instance.Buildings)
            {
                if (building.type == Type.Turbine)
                {
                    var tilesToHighlight = new HashSet<GameplayTile>();
                    
                    for (var angle = 45; angle < 360; angle += 90)
                    {
                        var point = CartesianUtils.GetPointOnCircle(building.UnderlyingBuilding.Range, new Vector2Int(building.X, building.Z), angle, new System.Random());
                        var bulding = BuildingFactory.CreateBuilding(Type.ToxinScrubber);
                        var tilesToHighlightLocal = new HashSet<GameplayTile>();
                        bulding.x = point.x;
                        bulding.z = point.y;
                        
                        for (var x = 0; x < 2; x++)
                        {
                            for (var z = 0; z < 2; z++)
                            {
                                var tile = MapController.Instance.GetGameplayTile(point.x + x, point.y + z);
                                if (tile)
                                {
                                    tilesToHighlightLocal.Add(tile);
                                }
                            }
                        }
                        tilesToHighlight.AddRange(tilesToHighlightLocal.ToList());
                    }
                    
                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingTutorialColor, tilesToHighlight, false);
                }
            }
        }
        
        public void CreateIrrigatorHighlights()
        {
            foreach (var building in MapController.Instance.Buildings)
            {
                if (building.type == Type.Turbine)
                {
                    // Only turbines whose X and Z both lie in 12 to 20 inclusive get irrigator
                    // spots; a turbine placed elsewhere in step 5 yields no highlights or arrows.
                    if (building.X >= 12 &&
                        building.X <= 20 &&
                        building.Z >= 12 &&
                        building.Z <= 20)
                    {
                        var tilesToHighlight = new HashSet<GameplayTile>();
                        
                        // Three 2x2 blocks around the turbine: left at X-8, Z+7, bottom at X, Z-8,
                        // and right at X+7, Z. A turbine at (16, 16) gives corners (8, 23), (16,
                        // 8) and (23, 16), each with its arrow prefab spawned at that corner.
                        var left = new Vector2Int(building.X - 8, building.Z + 7);
                        for (var x = 0; x < 2; x++)
                        {
                            for (var z = 0; z < 2; z++)
                            {
                                tilesToHighlight.Add(MapController.Instance.GetGameplayTile(left.x + x, left.y + z));
                            }
                        }

                        _arrA = Instantiate(irrArrowsA, new Vector3(left.x, 0, left.y), Quaternion.identity);

                        var bottom = new Vector2Int(building.X, building.Z - 8);
                        for (var x = 0; x < 2; x++)
                        {
                            for (var z = 0; z < 2; z++)
                            {
                                tilesToHighlight.Add(MapController.Instance.GetGameplayTile(bottom.x + x, bottom.y + z));
                            }
                        }
                        _arrB = Instantiate(irrArrowsB, new Vector3(bottom.x, 0, bottom.y), Quaternion.identity);
                        
                        var right = new Vector2Int(building.X + 7, building.Z);
                        for (var x = 0; x < 2; x++)
                        {
                            for (var z = 0;  z < 2; z++)
                            {
                                tilesToHighlight.Add(MapController.Instance.GetGameplayTile(right.x + x, right.y + z));
                            }
                        }
                        _arrC = Instantiate(irrArrowsC, new Vector3(right.x, 0, right.y), Quaternion.identity);
                        
                        HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingTutorialColor, tilesToHighlight, false);
                    }
                }
            }
        }

        private void HideTutorial()
        {
            if (!TutorialPanel.Instance)
                return;
            
            TutorialPanel.Instance.HideAndIncrement();
        }
        
        /// <summary>
        /// Matches the first tier 1 button with the requested type. The pattern checks both a C#
        /// null and a destroyed Unity component before type is read.
        /// </summary>
        private void ShowTypeButton(Type type)
        {
            foreach (var button in UIHandler.Instance.tierBuildings.tier1Buttons)
            {
                if (button.GetComponent<TypeComponent>() is { } component && component && component.type == type)
                {
                    button.GetComponent<UiTweener>().Show();
                    break;
                }
            }
            ScriptableObjectSingleton<Data.AudioHolder>.Instance.buttonAppear.Play();
        }
    }
}
