/*
 * Shows and hides the handbook as a whole and swaps the game's interaction mode in and out,
 * remembering the mode it replaced. Opening through ToggleState switches mode, rebuilds the pages,
 * plays the fly-in with the cover and then turns to a start page in the completion callback; the
 * OpenTo methods do the same but switch mode only when not already in handbook mode, then turn to
 * a requested page. Closing flies the book out and restores the previous mode. Page turning is
 * blocked for one input during the fly-in, and _canToggle stops a second toggle from starting
 * before the first finishes.
 */
using System;
using DG.Tweening;
using Lib.InteractionModes;
using QFSW.QC;
using SoundManager;
using UnityEngine;
using UnityEngine.InputSystem;
using View.UiHelpers.SeedbankSatellitePanel;
using Data;
using Framework;
using Global;
using Utils;
using View.Handlers;
using Controller;

namespace View.HandbookPrototype
{
    public class HandbookHandler : MonoSingleton<HandbookHandler>
    {
        public delegate void HandbookCloseEvent();
        [SerializeField]
        private Transform rotatePivot;
        [SerializeField]
        private HandbookCover bookCover;
        [SerializeField]
        private Canvas handbookHolder;

        [SerializeField]
        private bool isMobile;
        public bool IsMobile => isMobile;
        /// <summary>
        /// Reflects whether this object is active in the hierarchy, the same check ToggleState uses
        /// to choose between closing and opening.
        /// </summary>
        public bool HandbookActive => gameObject.activeInHierarchy;

        private Handbook _handbook;
        private bool _canToggle = true;

        /// <summary>
        /// Runs once the next time the handbook closes and is then cleared; set by
        /// OpenToCurrentMissionPage.
        /// </summary>
        private System.Action _toPlayWhenHandbookIsClosed;
        public static  Action<bool> HandbookOpened;
        /// <summary>
        /// Mode active before the handbook opened. It is restored on close and also decides the
        /// close speed and the start page.
        /// </summary>
        private InteractionMode _prevInteractionMode;

        /// <summary>
        /// Static, so it applies to every instance; this class only ever sets it and never clears
        /// it.
        /// </summary>
        private static bool _allUnlocked = false;

        public static bool AllUnlocked => _allUnlocked;

        public override void Awake()
        {
            base.Awake();
            var _ = Instance;

            _handbook = GetComponentInChildren<Handbook>();

        }

        void Update()
        {
            // Keyboard toggling is suspended while the console is open or a control is being
            // remapped.
            if (QuantumConsole.Instance && QuantumConsole.Instance.IsActive) return;

            if (ControlsHandler.IsRemappingControl) return;

            // The key comes from the player's settings, and Key.None turns the shortcut off.
            Key handbookKey = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyHandbook");
            if (handbookKey != Key.None && Keyboard.current[handbookKey].wasPressedThisFrame)
            {
                ToggleState();
            }
        }

        public void InitHandbookUICamera(Camera perspectiveCamera)
        {
            handbookHolder.worldCamera = perspectiveCamera;
        }

        /// <summary>
        /// _canToggle blocks re-entry until the open or close animation finishes. With immediate
        /// close it is reset at once.
        /// </summary>
        public void ToggleState(bool immediate = false)
        {
            if (!_canToggle)
            {
                return;
            }

            _canToggle = false;

            if (gameObject.activeInHierarchy == true)
            {
                if (immediate)
                {
                    HideHandbook();
                    _canToggle = true;
                }
                else
                {
                    // Closing slides the book back to z -45 over 1 s after difficulty select and
                    // 0.3 s otherwise, then resets z to -3 for the next opening before the
                    // previous mode is restored.
                    float duration = _prevInteractionMode is DifficultySelectInteractionMode ? 1f : .3f;
                    var seq = DOTween.Sequence();

                    seq.Append(transform.DOLocalMoveZ(-45f, duration).SetEase(Ease.OutExpo));
                    seq.AppendCallback(() =>
                    {
                        transform.localPosition = new Vector3(0f, 0f, -3f);
                        HideHandbook();
                        _canToggle = true;
                    } );

                    AudioHolder.Instance.handbookPutAway.Play();
                }

            }
            else
            {
                // Order matters here: the previous mode is saved before the switch, Init rebuilds
                // the pages, and turning stays blocked until the animation's callback unblocks it.
                OpenHandbookInteractionMode();
                _handbook.Init();
                BlockTurning();

                ShowHandbookAnims(immediate, () =>
                {
                    // Start page is 2 during the tutorial, after difficulty select or a cutscene,
                    // or before the starting handbook has been seen. Otherwise it is 3, which
                    // TurnToPage rounds up to 4 and shows as the spread of pages 3 and 4.
                    if (TutorialController.Instance.TutorialInProgress || _prevInteractionMode is DifficultySelectInteractionMode || _prevInteractionMode is CutsceneInteractionMode || !CampaignStateManager.Instance.PlayerProfileState.hasSeenStartingHandbook)
                    {
                        _handbook.TurnToPage(2);
                    }
                    else
                    {
                        _handbook.TurnToPage(3);
                    }

                    UnblockTurning();
                    _canToggle = true;
                });

                AudioHolder.Instance.handbookPickUp.Play();

                // The satellite uplink panel is hidden if it is showing.
                if (SeedbankSatelliteUplink.Instance && !SeedbankSatelliteUplink.Instance.IsHidden)
                {
                    SeedbankSatelliteUplink.Instance.Hide();
                }

            }
        }

        private void OpenHandbookInteractionMode()
        {
            // Read before the switch; reading it afterwards would store the handbook mode itself.
            _prevInteractionMode = GameController.Instance.CurrentInteractionMode;
            GameController.Instance.ChangeInteractionMode<HandbookInteractionMode>(true);
            HandbookOpened?.Invoke(true);
        }

        /// <summary>
        /// Immediate mode opens the cover in place and calls onComplete at once. Otherwise the
        /// cover snaps shut and the book starts at z -45 tilted 25 degrees, then moves to z -3
        /// while levelling out over 0.25 s. The cover then opens, the book wobbles to -3 degrees
        /// and back over 0.24 s, and onComplete runs after a 0.3 s pause, about 0.79 s in all.
        /// </summary>
        private void ShowHandbookAnims(bool immediate = false, Action onComplete = null)
        {
            HandbookOpened?.Invoke(true);

            if (immediate)
            {
                bookCover.Open(immediate);
                onComplete?.Invoke();
            }
            else
            {
                bookCover.Close(true);

                transform.localPosition = new Vector3(0f, 0f, -45f);
                rotatePivot.localRotation = Quaternion.Euler(-25, 0, 0);
                transform.DOLocalMoveZ(-3f, .25f).SetEase(Ease.OutSine);

                var seq = DOTween.Sequence();
                seq.Append(rotatePivot.DOLocalRotate(Vector3.zero, .25f).SetEase(Ease.InQuad));
                seq.AppendCallback(() => bookCover.Open(false) );
                seq.Append(rotatePivot.DOLocalRotate(new Vector3(-3, 0, 0), .12f)).SetEase(Ease.OutQuad);
                seq.Append(rotatePivot.DOLocalRotate(Vector3.zero, .12f)).SetEase(Ease.InQuad);
                seq.AppendInterval(.30f);
                seq.AppendCallback(() => onComplete?.Invoke());
                seq.Play();
            }
        }

        private void HideHandbook()
        {
            // If the book was opened while already in handbook mode, restoring that mode would
            // leave the game in it, so the default mode is used instead.
            if(_prevInteractionMode is HandbookInteractionMode)
            {
                GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>(true);
            }
            else
            {
                GameController.Instance.ChangeInteractionMode(_prevInteractionMode, true);
            }

            // The queued action runs once and is cleared before listeners are told of the close.
            _toPlayWhenHandbookIsClosed?.Invoke();
            _toPlayWhenHandbookIsClosed = null;
            HandbookOpened?.Invoke(false);
        }

        public void UnlockAllPages()
        {
            _allUnlocked = true;
        }

        /// <summary>
        /// Switches mode only when not already in handbook mode, so _prevInteractionMode keeps the
        /// mode from before the book opened. Turning is unblocked afterwards only when an
        /// after-close action is given; otherwise the block stays until one input clears it.
        /// </summary>
        public void OpenToCurrentMissionPage(int tier, System.Action toPlayAfterClosing = null, bool immediate = false)
        {
            if (!(GameController.Instance.CurrentInteractionMode is HandbookInteractionMode))
            {
                OpenHandbookInteractionMode();
            }
            
            BlockTurning();

            ShowHandbookAnims(immediate, () =>
            {
                _handbook.OpenToPage(GameController.Instance.Mission, tier);

                if (toPlayAfterClosing != null)
                {
                    _toPlayWhenHandbookIsClosed = toPlayAfterClosing;
                    // if we're waiting for something to play after the handbook closes, allow
                    // turning the pages with space because we already blocked it once.
                    UnblockTurning();
                }
            });

        }

        public void OpenToBuildingPage(Model.Type buildingType)
        {
            if (!(GameController.Instance.CurrentInteractionMode is HandbookInteractionMode))
            {
                OpenHandbookInteractionMode();
            }

            BlockTurning();

            ShowHandbookAnims(false, () => {

                // The standalone beacon is shown on the recycling beacon's page.
                if (buildingType == Model.Type.StandaloneRecyclingBeacon)
                {
                    _handbook.OpenToPage(Model.Type.RecyclingBeacon);
                }
                else
                {
                    _handbook.OpenToPage(buildingType);
                }

                UnblockTurning();
            });
        }

        public void OpenToAnimalPage(Model.AnimalType animalType)
        {
            if (!(GameController.Instance.CurrentInteractionMode is HandbookInteractionMode))
            {
                OpenHandbookInteractionMode();
            }

            BlockTurning();

            ShowHandbookAnims(false, () => {

                _handbook.OpenToPage(animalType);

                UnblockTurning();
            });
        }

        /// <summary>
        /// Makes the book ignore its next NextPage, PreviousPage or click, which only clears the
        /// block.
        /// </summary>
        public void BlockTurning()
        {
            _handbook.BlockTurningForOneInput();
        }

        public void UnblockTurning()
        {
            _handbook.UnblockTurning();
        }
    }
}
