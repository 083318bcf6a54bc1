/*
 * Runs per-frame gameplay checks on the in-game HUD and plays the tier-up presentation. Update
 * waits until the map is initialized, then compares the tier it has shown with the game's
 * progression tier, counts down the defeat and struggling timers, refreshes recycling arrows once
 * tier 3 is reached, and raises a one-off low-currency warning. A tier change opens the handbook;
 * its close callback starts a coroutine that flips the progress dials and reveals the new tier's
 * build buttons one by one. _tierNotificationInProgress stays true from the start of that sequence
 * until its last step. The canvas helpers fade or hide the HUD for the launch sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Model;
using UnityEngine;
using View;
using View.Audio;
using TMPro;
using Controller;
using CoroutineUtils = Framework.CoroutineUtils;
using Utils;
using View.Buildings.Tier3;
using Data;
using Framework;
using Utils.UiAnimation;
using Utils.UiAnimation.Animations.OnShow;
using System.Linq;
using View.Buildings.Tier2;
using Lib;
using Model.State;
using View.UiHelpers;
using Type = Model.Type;
using View.HandbookPrototype;
using Global;
using Button = UnityEngine.UI.Button;
using MapController = Controller.Map.MapController;
using MathUtil = Framework.MathUtils;
using Menus;
using SoundManager;
using UnityEngine.UI;
using View.Handlers.Selection;
using View.UiHelpers.Panels;
using InteractionModes = Lib.InteractionModes;
using TransformExtensions = Framework.TransformExtensions;
using View.Handlers;

namespace View.Handlers
{
    public class ProgressionInterfaceHandler : MonoSingleton<ProgressionInterfaceHandler>, MonoBehaviourMethodExtensions.ILateStart
    {
        [SerializeField]
        private GameObject tier1ProgressDial;
        [SerializeField]
        private GameObject tier2ProgressDial;
        [SerializeField]
        private GameObject tier3ProgressDial;
        [SerializeField]
        private GameObject tier3CityProgressDial;
        [SerializeField]
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Needs both an active object and a nonzero alpha, since HideCanvas only zeroes alpha
        /// while CanvasFadeOut also deactivates the object.
        /// </summary>
        public bool IsCanvasShown => canvasGroup.gameObject.activeInHierarchy && canvasGroup.alpha > 0f;

        private WarningPing _currencyLow;
        private bool _hasWarnedAboutCurrency = false;
        private int _currentTier = 0;
        private bool _tierNotificationInProgress;
        public int CurrentTier => _currentTier;
        public bool TierNotificationInProgress => _tierNotificationInProgress;
        /// <summary>
        /// True while the shown tier lags the game's tier (e.g. the mode blocked the message) or
        /// while the reveal sequence is still running.
        /// </summary>
        public bool IsPendingOrShowingTierNotification => _currentTier != GameController.Instance.GameState.progressionState.ProgressionTier || _tierNotificationInProgress;

        /// <summary>
        /// Countdown in seconds between recycling-arrow refreshes.
        /// </summary>
        private float _recycleArrowTimer = 1.0f;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private float _defeatCheckTimer = 0.1f;
        /// <summary>
        /// Seconds the player must stay defeated before the defeat handling fires.
        /// </summary>
        private float _defeatTimer = 10f;
        /// <summary>
        /// The first hint needs 120 s of low currency; ResetStrugglingCheck later sets only 60 s.
        /// </summary>
        private float _strugglingHintTimer = 120f;

        /// <summary>
        /// Base step for the dial flip and button reveal; other waits are multiples of it.
        /// </summary>
        private float _rotationTime = 0.25f;

        private void Update()
        {
            // In this load mode no checks or timers run at all.
            if (GameController.LoadMode == LoadMode.TutorialVideoRecording)
            {
                return;
            }
            
            if (!MapController.Instance.Initialized)
            {
                return;
            }

            TierNotificationCheck();
            DefeatLoopCheck();

            _recycleArrowTimer -= Time.deltaTime;
            // Arrows are only refreshed once tier 3 is reached, at most once per second.
            if (_currentTier >= 3 && _recycleArrowTimer < 0f)
            {
                _recycleArrowTimer = 1.0f;
                ShowRecyclingArrows();
            }

            CurrencyLowCheck();
            SeemToBeStrugglingCheck();
        }

        private void TierNotificationCheck()
        {
            if (_currentTier != GameController.Instance.GameState.progressionState.ProgressionTier)
            {
                // Called every frame while the tiers differ; ShowTierNotification updates
                // _currentTier only when it passes its mode check, so a blocked notification is
                // retried until the mode allows it.
                ShowTierNotification();
            }
        }

        private void DefeatLoopCheck()
        {
            if (!GameController.Instance.IsDefeated)
            {
                // Any frame that is not defeated restores the full 10 s, so the countdown needs an
                // unbroken defeat.
                _defeatTimer = 10f;
                return;
            }
            _defeatTimer -= Time.deltaTime;
            // The timer is not reset after firing, so if the mode returns to the default one while
            // still defeated, this fires again next frame.
            if ((_defeatTimer <= 0f) && (GameController.Instance.CurrentInteractionMode is InteractionModes.DefaultInteractionMode))
            {
                if (CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableRecyclingModeOnDefeat &&
                    MapController.Instance.Buildings.Count >= 5)
                {
                    GameController.Instance.ChangeInteractionMode<InteractionModes.EarlyRecyclingInteractionMode>();
                }
                else
                {
                    GameController.Instance.ChangeInteractionMode<InteractionModes.AllDisabledInteractionMode>();
                    MessageHandler.Instance.ShowDefeatMessage();
                }
            }
        }

        private void CurrencyLowCheck()
        {
            // Fires at most once per handler: e.g. a starting currency of 1000 that drops to 299
            // triggers it; a start of 800 never does.
            if (!_hasWarnedAboutCurrency && _currencyLow == null && GameController.Instance.GameState.currency < 300 && CampaignStateManager.Instance.PlayerProfileState.difficultyState.startingCurrency >= 1000)
            {
                _hasWarnedAboutCurrency = true;
                _currencyLow = UIHandler.Instance.ShowWarningAlert(UIHandler.Instance.currencyText.rectTransform.position + new Vector3(65f, 5f), StringsController.Instance.GetStringOrDefault("Ui.PopupPanels.CurrencyLow"));
                // The ping is stopped after 12 s only if it still exists, using Unity's
                // destroyed-object check.
                CoroutineUtils.AfterSecondsRoutine(12f, () =>
                {
                    if (_currencyLow) _currencyLow.StopPing();
                });
            }
        }

        private void SeemToBeStrugglingCheck()
        {
            if (!CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableTutorials)
            {
                return;
            }

            // Persisted on the profile, so the restart hint appears at most once per profile.
            if (CampaignStateManager.Instance.PlayerProfileState.hasShowedRestartHint)
            {
                return;
            }

            if (GameController.Instance.GameState.currency < 400)
            {
                _strugglingHintTimer -= Time.deltaTime;
                // Time only counts down while currency stays below 400; reaching 400 or more
                // restarts the window.
                if (_strugglingHintTimer <= 0)
                {
                    // Set before the dialog is built so the check stops on the next frame.
                    CampaignStateManager.Instance.PlayerProfileState.hasShowedRestartHint = true;
                    MessageHandler.Instance.ShowMessageNonBlocking("Ui.DialogContent.ReturnToBase.Title", "Ui.DialogContent.ReturnToBase.Message").AddButton("Ui.MenuContent.RestartMap", () =>
                    {
                        // The restart only happens after a second confirmation dialog, which calls
                        // PauseMenu.ConfirmRestartMap.
                        MessageHandler.Instance.CreateConfirmationDialog("Ui.Basics.Confirmation", "Ui.MenuContent.RestartMapConfirm", "", PauseMenu.Instance.ConfirmRestartMap);
                    });
                }
            }
            else
            {
                ResetStrugglingCheck();
            }
        }

        public void ResetStrugglingCheck()
        {
            _strugglingHintTimer = 60f;
        }

        private void ShowRecyclingArrows()
        {
            // Arrows appear only when at most 8 required buildings remain.
            if (MapController.Instance.RequiredBuildingsBeforeLiftoff.Count <= 8)
            {
                foreach (var viewBuilding in MapController.Instance.RequiredBuildingsBeforeLiftoff)
                {
                    if (!viewBuilding.type.MustBeRemovedBeforeLiftoff()) continue;
                    // Only buildings flagged by MustBeRemovedBeforeLiftoff get an arrow, and one
                    // already holding an arrow is skipped, so each refresh adds arrows only where
                    // missing.
                    if (viewBuilding.recyclingArrow) continue;
                    viewBuilding.recyclingArrow = Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.buildingArrow, UIHandler.Instance.uiMarkupLowerParent.transform);
                    // The arrow follows the building's transform, offset by the local position of
                    // its arrow point.
                    viewBuilding.recyclingArrow.SetTarget(viewBuilding.transform, viewBuilding.recyclingArrowPoint.localPosition);
                }
            }
        }

        public void PressLaunchButton()
        {
            AudioHolder.Instance.pressLaunchButton.Play();
            FadeOutCanvas();
            // Airship and rocket are checked separately; if both exist, both sequences and both
            // music tracks are started.
            if (Airship.Instance != null)
            {
                Airship.Instance.StartSequence();
                MusicController.Instance.PlayVictoryTrack();
            }
            if (Rocket.Instance != null)
            {
                Rocket.Instance.PlayLaunchSequence();
                MusicController.Instance.PlayRocketLaunchTrack();
            }

            // An exception from deselection is logged rather than thrown, so it cannot interrupt
            // the launch already started above.
            try
            {
                if (SelectionHandler.Instance)
                    SelectionHandler.Instance.DeselectAll();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        public void HideCanvas()
        {
            SelectionHandler.Instance.DisableTileHighlight(9999);
            // Only alpha is changed; the object stays active, unlike FadeOutCanvas.
            canvasGroup.alpha = 0;
        }
        public void FadeOutCanvas()
        {
            SelectionHandler.Instance.DisableTileHighlight();
            StartCoroutine(CanvasFadeOut(1.0f));
        }
        public void FadeInCanvas(float duration = 0.5f, float delay = 0.0f)
        {
            // Tile highlighting is turned back on only once the fade to full opacity completes.
            canvasGroup.DOFade(1, duration).SetDelay(0f).OnComplete(() =>
            {
                SelectionHandler.Instance.TryEnableTileHighlight();
            });
        }
        private IEnumerator CanvasFadeOut(float duration)
        {
            var dt = 0f;
            while (dt < duration)
            {
                dt += Time.deltaTime;
                // Alpha falls linearly: with duration 1 s, after 0.25 s of frames the alpha is
                // 0.75.
                canvasGroup.alpha = Mathf.Lerp(1, 0, dt / duration);
                yield return null;
            }
            // Forces exact zero after the loop, since the last frame can leave dt / duration short
            // of 1, then deactivates the canvas object.
            canvasGroup.alpha = 0;
            canvasGroup.gameObject.SetActive(false);
        }
        
        private void OpenHandbookToCurrentMissionPage(int tier, System.Action toPlayAfterClosing = null)
        {
            HandbookHandler.Instance.OpenToCurrentMissionPage(tier, toPlayAfterClosing);
        }

        private void ShowTierNotification()
        {
            if (!GameController.Instance.CurrentInteractionMode.showTierCompletionMessages)
            {
                return;
            }

            // Jumps straight to the game's tier, so skipping a tier plays only the case for the
            // newest one.
            _currentTier = GameController.Instance.GameState.progressionState.ProgressionTier;

            if (UIHandler.Instance.tierBuildings.weatherButtons.Count > 1)
            {
                // The weather tab is enabled only when there is more than one weather button.
                UIHandler.Instance.EnableTabButton(4);
            }

            // Cleared by Tier1Done or at the end of the tier 2 or tier 3 reveal coroutine.
            _tierNotificationInProgress = true;
            switch (_currentTier)
            {
                case 1:
                    // Tier 1 has no animation: closing the handbook just clears the progress flag.
                    OpenHandbookToCurrentMissionPage(1, Tier1Done);

                    tier1ProgressDial.SetActive(true);
                    tier2ProgressDial.SetActive(false);
                    tier3ProgressDial.SetActive(false);
                    tier3CityProgressDial.SetActive(false);
                    break;
                case 2:
                    // The handbook opens only after the completion effect finishes, and the dial
                    // and button animation starts only after the handbook closes.
                    UIHandler.Instance.tierCompletionJuice.Play(() =>
                    {
                        OpenHandbookToCurrentMissionPage(2, PlayTier2ProgressionAnims);
                    });
                    UIHandler.Instance.EnableTabButton(2);

                    UIHandler.Instance.undoButton.Hide(false, false);

                    // Buildings listed for this tier in the mission data are unlocked on the
                    // profile's meta progress.
                    foreach (var type in GameController.Instance.GameState.MissionData.toForceUnlockWhenTier2Starts)
                    {
                        CampaignStateManager.Instance.PlayerProfileState.metaProgressState.UnlockBuilding(type);
                    }
                    break;
                case 3:
                    UIHandler.Instance.tierCompletionJuice.Play(() =>
                    {
                        OpenHandbookToCurrentMissionPage(3, PlayTier3ProgressionAnims);
                    });
                    UIHandler.Instance.EnableTabButton(2);
                    UIHandler.Instance.EnableTabButton(3);

                    UIHandler.Instance.undoButton.Hide(false, false);

                    foreach (var type in GameController.Instance.GameState.MissionData.toForceUnlockWhenTier3Starts)
                    {
                        CampaignStateManager.Instance.PlayerProfileState.metaProgressState.UnlockBuilding(type);
                    }
                    break;
            }
        }

        private void Tier1Done()
        {
            _tierNotificationInProgress = false;
        }

        private void PlayTier2ProgressionAnims()
        {
            UIHandler.Instance.PressTabButton(1);
            foreach (var button in UIHandler.Instance.tierBuildings.tier2Buttons)
            {
                // Scaled to zero so the buttons stay invisible until the coroutine reveals them.
                button.GetComponent<GrowOnShow>().toAnimate.SetScale(0f);
            }
            StartCoroutine(Tier2AnimsRoutine());
        }
        private IEnumerator Tier2AnimsRoutine()
        {
            yield return new WaitForSeconds(0.5f);
            AudioHolder.Instance.coinFlip.Play();

            // Turning every dial 90° on Y puts it edge-on over 0.25 s, so the active-dial swap
            // below is not visible.
            tier1ProgressDial.transform.DORotate(new Vector3(0, 90, 0), _rotationTime);
            tier2ProgressDial.transform.DORotate(new Vector3(0, 90, 0), _rotationTime);
            tier3ProgressDial.transform.DORotate(new Vector3(0, 90, 0), _rotationTime);
            tier3CityProgressDial.transform.DORotate(new Vector3(0, 90, 0), _rotationTime);

            yield return new WaitForSeconds(_rotationTime);
            tier1ProgressDial.SetActive(false);
            tier2ProgressDial.SetActive(true);
            tier3ProgressDial.SetActive(false);
            tier3CityProgressDial.SetActive(false);

            // Spins to 360° over 0.75 s; the 1.25 s wait below covers this spin plus 0.5 s before
            // buttons appear.
            tier1ProgressDial.transform.DORotate(new Vector3(0, 360, 0), _rotationTime * 3);
            tier2ProgressDial.transform.DORotate(new Vector3(0, 360, 0), _rotationTime * 3);
            tier3ProgressDial.transform.DORotate(new Vector3(0, 360, 0), _rotationTime * 3);
            tier3CityProgressDial.transform.DORotate(new Vector3(0, 360, 0), _rotationTime * 3);

            yield return new WaitForSeconds(_rotationTime * 5);
            UIHandler.Instance.PressTabButton(1);
            foreach (var button in UIHandler.Instance.tierBuildings.tier2Buttons)
            {
                // The tab is pressed again for each button, keeping the tier tab selected while
                // the buttons appear 0.25 s apart.
                UIHandler.Instance.PressTabButton(1);
                // Marked hidden before Show so each button is revealed from its hidden state.
                button.GetComponent<UiTweener>().IsHidden = true;
                button.GetComponent<UiTweener>().Show();
                AudioHolder.Instance.buttonAppear.Play();
                yield return new WaitForSeconds(_rotationTime);
            }

            _tierNotificationInProgress = false;
        }

        private void PlayTier3ProgressionAnims()
        {
            UIHandler.Instance.PressTabButton(2);
            foreach (var button in UIHandler.Instance.tierBuildings.tier3Buttons)
            {
                button.GetComponent<GrowOnShow>().toAnimate.SetScale(0f);
            }
            StartCoroutine(Tier3AnimsRoutine());
        }
        private IEnumerator Tier3AnimsRoutine()
        {
            yield return new WaitForSeconds(0.5f);
            AudioHolder.Instance.coinFlip.Play();

            tier1ProgressDial.transform.DORotate(new Vector3(0, 90, 0), _rotationTime);
            tier2ProgressDial.transform.DORotate(new Vector3(0, 90, 0), _rotationTime);
            tier3ProgressDial.transform.DORotate(new Vector3(0, 90, 0), _rotationTime);
            tier3CityProgressDial.transform.DORotate(new Vector3(0, 90, 0), _rotationTime);
            yield return new WaitForSeconds(_rotationTime);
            tier1ProgressDial.SetActive(false);
            tier2ProgressDial.SetActive(false);
            // City missions get their own tier 3 dial in place of the standard one.
            if (GameController.Instance.Mission is Mission.CoastalCity or Mission.IslandCity)
            {
                tier3CityProgressDial.SetActive(true);
                tier3ProgressDial.SetActive(false);
            }
            else
            {
                tier3CityProgressDial.SetActive(false);
                tier3ProgressDial.SetActive(true);
            }

            tier1ProgressDial.transform.DORotate(new Vector3(0, 360, 0), _rotationTime * 3);
            tier2ProgressDial.transform.DORotate(new Vector3(0, 360, 0), _rotationTime * 3);
            tier3ProgressDial.transform.DORotate(new Vector3(0, 360, 0), _rotationTime * 3);
            tier3CityProgressDial.transform.DORotate(new Vector3(0, 360, 0), _rotationTime * 3);

            yield return new WaitForSeconds(_rotationTime * 5);
            // Shown before the buttons appear; it only opens when not in touch mode.
            ShowRecyclingSpeedPanel();
            UIHandler.Instance.PressTabButton(2);
            for (var i = 0; i < UIHandler.Instance.tierBuildings.tier3Buttons.Count; i++)
            {
                UIHandler.Instance.PressTabButton(2);
                var button = UIHandler.Instance.tierBuildings.tier3Buttons[i];
                button.GetComponent<UiTweener>().IsHidden = true;
                // Rocket stages other than stage 1 stay hidden and add no delay; every other
                // button, including ones without a TypeComponent, is revealed.
                if (!button.TryGetComponent<TypeComponent>(out var typeComponent) || !typeComponent.type.IsRocketStage() || typeComponent.type == Type.RocketStage1)
                {
                    button.GetComponent<UiTweener>().Show();
                    AudioHolder.Instance.buttonAppear.Play();
                    yield return new WaitForSeconds(_rotationTime);
                }
            }

            _tierNotificationInProgress = false;
        }

        public void ShowRecyclingSpeedPanel()
        {
            if (SelectionHandler.Instance && !SelectionHandler.Instance.IsInTouchMode)
                UIHandler.Instance.recyclingSpeedPanel.Show();
        }

        public void PlayWeatherProgressionAnims()
        {
            UIHandler.Instance.PressTabButton(3);
            foreach (var button in UIHandler.Instance.tierBuildings.weatherButtons)
            {
                // Weather buttons may lack GrowOnShow or UiTweener, so each component is checked
                // before use.
                if (button.GetComponent<GrowOnShow>())
                {
                    button.GetComponent<GrowOnShow>().toAnimate.SetScale(0f);
                }
            }
            StartCoroutine(WeatherAnimsRoutine());
        }
        /// <summary>
        /// Unlike the tier routines, this one does not touch _tierNotificationInProgress.
        /// </summary>
        private IEnumerator WeatherAnimsRoutine()
        {
            UIHandler.Instance.PressTabButton(3);
            foreach (var button in UIHandler.Instance.tierBuildings.weatherButtons)
            {
                if (button.GetComponent<UiTweener>())
                {
                    UIHandler.Instance.PressTabButton(3);
                    button.GetComponent<UiTweener>().IsHidden = true;
                    button.GetComponent<UiTweener>().Show();
                    AudioHolder.Instance.buttonAppear.Play();
                }
                // The 0.25 s wait runs for every button, including ones without a UiTweener that
                // were not shown.
                yield return new WaitForSeconds(_rotationTime);
            }
        }
    }
}
