/*
 * A single strip of utility buttons: options, handbook, eject and seedbank. Start registers it
 * with the UI handler and, outside touch mode, moves it under the goal panel's shake pivot at a
 * fixed position. Each frame Update pulses the eject button while currency is below 300 and checks
 * the key bound to the handbook. RefreshButtons decides which buttons appear from the profile, the
 * mission, the current interaction mode and tutorial state, and Show calls it before revealing the
 * strip. Every press handler except the handbook's first clears the current selection.
 */
using System;
using System.Linq;
using Controller;
using DG.Tweening;
using Framework;
using Global;
using Lib.InteractionModes;
using Menus;
using Model;
using QFSW.QC;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Handlers;
using View.HandbookPrototype;
using View.Handlers.Selection;
using View.UiHelpers.SeedbankSatellitePanel;
using Object = UnityEngine.Object;

namespace View.UiHelpers.Panels
{
    public class UtilityPanel : MonoSingleton<UtilityPanel>
    {
        [SerializeField] private UiTweener optionsButton;
        [SerializeField] public UiTweener handbookButton;
        [SerializeField] private UiTweener ejectButton;
        [SerializeField] private UiTweener seedbankButton;
        
        [SerializeField] private Vector2 standalonePosition;
        
        [SerializeField] private Image seedbankFirstAppearanceHighlight;
        
        /// <summary>
        /// The tween component on this object, read in Awake; IsHidden, Show and Hide go through
        /// it.
        /// </summary>
        private UiTweener _uiTweener;
        
        /// <summary>
        /// Non-null only while the eject pulse is running, which keeps Update from building a new
        /// sequence every frame.
        /// </summary>
        private Sequence _ejectButtonPulse;

        private RectTransform _rectTransform;
        
        public bool IsHidden { get { return _uiTweener.IsHidden; } }
        
        public override void Awake()
        {
            base.Awake();
            _uiTweener = GetComponent<UiTweener>();
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            UIHandler.Instance.utilityButtonsPanel = this;
            
            // Re-parent when not in touch mode
            if (!SelectionHandler.Instance.IsInTouchMode)
            {
                // Outside touch mode the strip follows the goal panel's shake pivot, placed at
                // standalonePosition relative to it.
                _rectTransform.SetParent(UIHandler.Instance.goalPanelShakePivot);
                _rectTransform.anchoredPosition = standalonePosition;
            }
        }

        private void Update()
        {
            // Unity's null check skips the pulse when no eject button is assigned.
            if (ejectButton)
            {
                // At 299 the pulse starts; at 300 or more it is stopped.
                if (GameController.Instance.GameState.currency < 300)
                {
                    if (_ejectButtonPulse == null)
                    {
                        // Four 0.3 second steps scale the button to 1.01, 1, 0.99 and back to 1, a
                        // 1.2 second cycle that loops forever because of SetLoops(-1).
                        _ejectButtonPulse = DOTween.Sequence();
                        _ejectButtonPulse.Append(ejectButton.transform.DOScale(1.01f, 0.3f).SetEase(Ease.InOutSine));
                        _ejectButtonPulse.Append(ejectButton.transform.DOScale(1, 0.3f).SetEase(Ease.InOutSine));
                        _ejectButtonPulse.Append(ejectButton.transform.DOScale(0.99f, 0.3f).SetEase(Ease.InOutSine));
                        _ejectButtonPulse.Append(ejectButton.transform.DOScale(1, 0.3f).SetEase(Ease.InOutSine));
                        _ejectButtonPulse.OnKill(() =>
                        {
                            // A kill can land mid-step, so the scale is reset to 1 rather than
                            // left at 1.01 or 0.99.
                            ejectButton.transform.SetScale(1);
                        });

                        _ejectButtonPulse.SetLoops(-1);
                        _ejectButtonPulse.Play();
                    }
                }
                else
                {
                    if (_ejectButtonPulse != null)
                    {
                        _ejectButtonPulse.Kill();
                        // Cleared so the next drop below 300 builds a fresh sequence.
                        _ejectButtonPulse = null;
                    }
                }
            }

            // Return if quantum console exists & is open
            if (QuantumConsole.Instance && QuantumConsole.Instance.IsActive)
                return;

            // Ignored while remapping so the key being assigned does not also open the handbook.
            if (ControlsHandler.IsRemappingControl)
                return;

            // Check the handbook key
            var handbookKey = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyHandbook");
        
            // Key.None means no key is bound; with no keyboard there is nothing to read.
            if (handbookKey == Key.None || Keyboard.current == null)
                return;
            
            var control = Keyboard.current[handbookKey];
            // wasPressedThisFrame is true only on the frame the key goes down, so holding it
            // toggles the handbook once.
            if (((ButtonControl)control).wasPressedThisFrame)
            {
                PressHandbookButton();
            }
        }

        public void RefreshButtons()
        {
            optionsButton.Show();
            
            // The handbook button is hidden only in seedbank mode, or on TemperateRiver with
            // tutorials enabled before the handbook is unlocked.
            if((CampaignStateManager.Instance.PlayerProfileState.hasUnlockedHandbook || GameController.Instance.Mission != Mission.TemperateRiver || !CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableTutorials)
               && !(GameController.Instance.CurrentInteractionMode is SeedbankInteractionMode))
            {
                handbookButton.Show();
            }
            else
            {
                handbookButton.Hide();
            }

            // The seedbank button needs a placed uplink and is hidden while the handbook mode is
            // active.
            if (GameController.Instance.SpecialBuildingsPlaced.Contains(Model.Type.SeedbankUplink) && !(GameController.Instance.CurrentInteractionMode is HandbookInteractionMode))
            {
                if (seedbankFirstAppearanceHighlight && seedbankFirstAppearanceHighlight.gameObject.activeSelf)
                {
                    // Moves the highlight under this panel, keeping its world position, then puts
                    // it at a fixed offset and last among the siblings so it draws over the
                    // buttons.
                    seedbankFirstAppearanceHighlight.rectTransform.SetParent(transform, true);
                    seedbankFirstAppearanceHighlight.rectTransform.anchoredPosition = new Vector2(39, -48); // Magic numbers, we don't expect to move this much
                    seedbankFirstAppearanceHighlight.rectTransform.SetAsLastSibling();
                }
                
                seedbankButton.Show();
            }
            else
            {
                seedbankButton.Hide();
            }

            // The eject button is hidden during the main and climate tutorials.
            if (TutorialController.Instance.TutorialInProgress || TutorialControllerClimate.ClimateTutorialInProgress)
            {
                ejectButton.Hide();
            }
            else
            {
                ejectButton.Show();
            }
        }
        
        public void Show()
        {
            RefreshButtons();
            _uiTweener.Show();
        }

        public void Hide()
        {
            _uiTweener.Hide();
        }

        public void PressHandbookButton()
        {
            // Blocked while a fullscreen message is up.
            if (MessageHandler.Instance && MessageHandler.IsFullscreenBlocked)
                return;
            
            DeselectAll();
            HandbookHandler.Instance.ToggleState();
        }

        public void PressSeedbankButton()
        {
            DeselectAll();
            
            if (seedbankFirstAppearanceHighlight && seedbankFirstAppearanceHighlight.gameObject.activeSelf)
            {
                // Flashes the highlight to 1.5 brightness and fades it to 0 over 0.5 seconds, then
                // turns it off; the activeSelf checks keep this from running again.
                seedbankFirstAppearanceHighlight.material.SetFloat("_Brighten", 1.5f);
                seedbankFirstAppearanceHighlight.material.DOFloat(0, "_Brighten", 0.5f).OnComplete(() =>
                {
                    seedbankFirstAppearanceHighlight.gameObject.SetActive(false);
                });
            }
            
            // Each press toggles the uplink panel.
            if (SeedbankSatelliteUplink.Instance.IsHidden)
            {
                SeedbankSatelliteUplink.Instance.Show();
            }
            else
            {
                SeedbankSatelliteUplink.Instance.Hide();
            }
        }

        public void PressEjectButton()
        {
            DeselectAll();
            
            UIHandler.Instance.PressReturnToBase();
        }

        public void PressOptionsButton()
        {
            DeselectAll();
            
            PauseMenu.Instance.Show();
        }

        #region Utility

        private void DeselectAll()
        {
            // Any exception from deselecting is logged and swallowed, so the button's own action
            // still runs.
            try
            {
                if (SelectionHandler.Instance)
                {
                    SelectionHandler.Instance.DeselectAll();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        
        #endregion
    }
}
