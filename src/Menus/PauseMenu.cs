/*
 * Pause menu shown over the "Main" game scene and the other scenes. In "Main", Show saves the
 * current interaction mode, switches to the pause mode, sets time scale to 0 and silences building
 * idle sounds. It also picks which restart, world-map and screenshot buttons are visible from
 * campaign progress and save files. Hide reverses each of these, and can skip restoring the
 * interaction mode when entering screenshot mode. Confirmation dialogs opened from the buttons are
 * kept in _openDialog, and Hide closes an open dialog instead of the menu.
 */
using System;
using System.IO;
using BitCode;
using Controller;
using Controller.Map;
using Global;
using Lib;
using Lib.InteractionModes;
using Model.State;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using View.Buildings;
using View.Handlers;
using View.Handlers.Selection;
using View.UiHelpers.Panels;
using Utils;
using Utils.MonoBehaviourMethodExtensions;
using Utils.UiAnimation;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine.SceneManagement;

namespace Menus
{
    public class PauseMenu : MonoSingleton<PauseMenu>
    {
        [SerializeField] private UiTweener uiTweener;
        
        [SerializeField] private Button returnToWorldMapButton;
        [SerializeField] private Button returnToMainMenuButton;
        [SerializeField] private Button restartTierButton;
        [SerializeField] private Button restartMapButton;
        [FormerlySerializedAs("hideUiButton")]
        [SerializeField] private Button screenshotModeButton;
        [FormerlySerializedAs("hideUiText")]
        [SerializeField] private TextMeshProUGUI screenshotModeText;
        [SerializeField] private GameObject seedDisplay;

        [SerializeField] private GameObject exitButton;
        /// <summary>
        /// Static, so it can be read without an instance. ToggleExtraStuff sets it true while
        /// screenshot mode keeps the in-game UI hidden.
        /// </summary>
        public static bool IsUiHidden = false;

        public bool IsShown => !uiTweener.IsHidden;
        [HideInInspector]
        public Action<bool> ShowPauseMenu;

        private GameManager gameManager;
        /// <summary>
        /// Mode to return to on Hide. Screenshot mode never overwrites it, so leaving screenshot
        /// mode returns to the mode used before it.
        /// </summary>
        private InteractionMode _previousInteractionMode;
        
        /// <summary>
        /// The confirmation dialog opened by a Press method, if any. Hide closes it and returns, so
        /// one Hide call dismisses only the dialog.
        /// </summary>
        private FlexibleTextDialog _openDialog;
        private StringsController _stringsController;
        
        /// <summary>
        /// Needs GameManager to exist before this runs, and throws otherwise. It subscribes to
        /// language changes so the seed text is rebuilt; OnDestroy removes the handler.
        /// </summary>
        private void Start()
        {
            var instance = MonoSingleton<PauseMenu>.Instance;
            
            if (Singleton<GameManager>.Instance == null)
            {
                throw new InvalidOperationException("GameManager Cannot Be Null");
            }
            
            gameManager = Singleton<GameManager>.Instance;
            gameManager.SetPlatformUI(false);
            if (exitButton != null)
            {
                exitButton.SetActive(gameManager.Platform.EnableExitButton);
            }

            _stringsController = MonoSingleton<StringsController>.Instance;
            _stringsController.LanguageChanged += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            if (_stringsController != null)
            {
                _stringsController.LanguageChanged -= OnLanguageChanged;
            }
        }

        public void Show()
        {
            if(!uiTweener.IsNull(nameof(uiTweener), nameof(PauseMenu)))
                uiTweener.Show();
            
            if(!gameManager.IsNull(nameof(gameManager), nameof(PauseMenu)))
                gameManager.SetPlatformUI(true);
            
            ShowPauseMenu?.Invoke(true);
            if (SceneManager.GetActiveScene().name.Equals("Main"))
            {
                // Opening the menu from screenshot mode keeps the earlier mode saved, so Resume
                // goes past screenshot mode.
                if(MonoSingleton<GameController>.Instance.CurrentInteractionMode is not ScreenshotModeInteractionMode)
                {
                    _previousInteractionMode = MonoSingleton<GameController>.Instance.CurrentInteractionMode;
                }
                MonoSingleton<GameController>.Instance.ChangeInteractionMode<PauseMenuInteractionMode>();
                if (MonoSingleton<SelectionHandler>.Instance)
                    MonoSingleton<SelectionHandler>.Instance.DisableTileHighlight();
                
                // Freezes time-scaled updates until Hide or a confirm method sets the scale back
                // to 1.
                Time.timeScale = 0f;
                foreach (var building in MonoSingleton<MapController>.Instance.Buildings)
                {
                    if (!building || !building.idleSound) continue;
                    building.idleSound.VolumeMultiplier = 0f;
                }
                // Shown only after at least one completed mission. The WorldMap scene check below
                // hides it again there.
                returnToWorldMapButton.gameObject.SetActive(MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.completedMissions.Count > 0);
                restartMapButton.gameObject.SetActive(IOManager<PlayerProfileState>.DoesFileExistInPath(gameManager.Platform.SavesDirectory,"map_start.save"));
                // Example: at progression tier 2, the button needs "start_of_2.save" in the saves
                // directory, and ConfirmRestartTier loads that same file.
                restartTierButton.gameObject.SetActive(IOManager<PlayerProfileState>.DoesFileExistInPath(gameManager.Platform.SavesDirectory,$"start_of_{MonoSingleton<GameController>.Instance.GameState.progressionState.ProgressionTier}.save"));
                // Reads GameController.PreviousInteractionMode after the switch to pause mode
                // above. Touch mode hides the button again just below.
                screenshotModeButton.gameObject.SetActive(MonoSingleton<GameController>.Instance.PreviousInteractionMode is DefaultInteractionMode || MonoSingleton<GameController>.Instance.PreviousInteractionMode is ScreenshotModeInteractionMode);

                if (MonoSingleton<SelectionHandler>.Instance && MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
                {
                    screenshotModeButton.gameObject.SetActive(false);
                }

                UpdateScreenshotModeButtonText();
            }
            else
            {
                restartMapButton.gameObject.SetActive(false);
                restartTierButton.gameObject.SetActive(false);
                screenshotModeButton.gameObject.SetActive(false);
            }
            
            if (SceneManager.GetActiveScene().name.Equals("WorldMap"))
            {
                returnToWorldMapButton.gameObject.SetActive(false);
            }
            // Runs in every scene; outside "Main" it clears the seed text.
            UpdateSeedCoordinates();
            DeselectAll();
            MonoSingleton<GlobalCanvas>.Instance.ShowVersionText();
        }
        
        /// <summary>
        /// With revertInteractionMode false, as ToggleScreenshotMode uses, the interaction mode is
        /// left alone and ToggleExtraStuff(false) keeps the in-game UI hidden.
        /// </summary>
        public void Hide(bool revertInteractionMode = true)
        {
            print("Hiding pause menu");
            if (_openDialog != null)
            {
                _openDialog.PressCloseButton();
                _openDialog = null;
                return;
            }
            
            if(!uiTweener.IsNull(nameof(uiTweener), nameof(PauseMenu)))
                uiTweener.Hide();

            if (!gameManager.IsNull(nameof(gameManager), nameof(PauseMenu)))
                gameManager.SetPlatformUI(false);
            
            if (SceneManager.GetActiveScene().name.Equals("Main"))
            {
                if (revertInteractionMode)
                {
                    MonoSingleton<GameController>.Instance.ChangeInteractionMode(_previousInteractionMode);
                    
                }

                // Also closes the save, load and settings panels that may have been opened from
                // this menu.
                ToggleExtraStuff(revertInteractionMode);
                MonoSingleton<SaveMenu>.Instance.Hide();
                MonoSingleton<LoadMenu>.Instance.Hide();
                Singleton<SettingsHandler>.Instance.Hide();
                if (MonoSingleton<SelectionHandler>.Instance)
                    MonoSingleton<SelectionHandler>.Instance.TryEnableTileHighlight();
                
                // Undoes Show's pause. Buildings destroyed in the meantime are skipped by the null
                // check.
                Time.timeScale = 1f;
                foreach (var building in MonoSingleton<MapController>.Instance.Buildings)
                {
                    if (!building || !building.idleSound) continue;
                    building.idleSound.VolumeMultiplier = 1f;
                }
            }

            ShowPauseMenu?.Invoke(false);
            
            MonoSingleton<GlobalCanvas>.Instance.HideVersionText();
        }

        public void PressWishlist()
        {
            Application.OpenURL($"https://store.steampowered.com/app/1593030/Terra_Nil/");
            Analytics.LogPressWishlistButton();
        }
        public void PressCredits()
        {
            MonoSingleton<CreditsMenu>.Instance.Show();
        }

        public void PressOptions()
        {
            MonoSingleton<OptionsMenu>.Instance.Show();
        }

        public void PressMainMenu()
        {
            _openDialog = MonoSingleton<MessageHandler>.Instance.CreateConfirmationDialog("Ui.Basics.Confirmation",
                "Ui.MenuContent.MainMenuConfirm", "", ConfirmMainMenu);
        }

        public void PressLoad()
        {
            MonoSingleton<LoadMenu>.Instance.Show();
        }

        public void PressSave()
        {
            MonoSingleton<SaveMenu>.Instance.Show();
        }
        public void PressRestartMap()
        {
            _openDialog = MonoSingleton<MessageHandler>.Instance.CreateConfirmationDialog("Ui.Basics.Confirmation", "Ui.MenuContent.RestartMapConfirm", "", ConfirmRestartMap);
        }

        /// <summary>
        /// Time scale goes back to 1 before loading, because the menu had set it to 0. This reloads
        /// the current mission from the campaign state held by CampaignStateManager.
        /// </summary>
        public void ConfirmRestartMap()
        {
            Time.timeScale = 1f;
            MonoSingleton<LoadingScreenManager>.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData()
            {
                LoadOperation = LoadingScreenManager.LoadOperation.LoadInProgressCampaign,
                PlayerProfileState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState,
                NewMissionToStart = MonoSingleton<GameController>.Instance.GameState.missionKey
            });
        }
        
        public void PressRestartTier()
        {
            _openDialog = MonoSingleton<MessageHandler>.Instance.CreateConfirmationDialog("Ui.Basics.Confirmation", "Ui.MenuContent.RestartTierConfirm", "", ConfirmRestartTier);
        }
        public void ConfirmRestartTier()
        {
            Time.timeScale = 1f;
            // Loads the save made at the start of the current tier. On failure, the error text is
            // shown in a message with a close button and no load happens.
            if (!MonoSingleton<CampaignStateManager>.Instance.LoadGameState(Path.Combine(gameManager.Platform.SavesDirectory, $"start_of_{MonoSingleton<GameController>.Instance.GameState.progressionState.ProgressionTier}.save"), out var loadingError))
            {
                MonoSingleton<MessageHandler>.Instance.ShowMenuMessage("Ui.Basics.ErrorTitle", "Ui.Basics.LoadError", loadingError)
                    .AddCloseButton();
            }
        }
        public void PressWorldMap()
        {
            _openDialog = MonoSingleton<MessageHandler>.Instance.CreateConfirmationDialog("Ui.Basics.Confirmation", "Ui.MenuContent.WorldMapConfirm", "", ConfirmWorldMap, 5f);
        }

        /// <summary>
        /// Branches on the mode GameController held before the pause menu. If that was screenshot
        /// mode, a normal Hide restores the mode saved before it. Otherwise the menu closes without
        /// restoring, the UI stays hidden, and screenshot mode begins.
        /// </summary>
        public void ToggleScreenshotMode()
        {
            if (MonoSingleton<GameController>.Instance.PreviousInteractionMode is ScreenshotModeInteractionMode)
            {
                Hide();
            }else
            {
                Hide(false);
                MonoSingleton<GameController>.Instance.ChangeInteractionMode<ScreenshotModeInteractionMode>();
            }
            UpdateScreenshotModeButtonText();
        }

        /// <summary>
        /// Passing false hides the tile highlight and, when the ending screen is active, makes its
        /// canvas fully transparent; true shows both again. In touch mode the highlight stays off
        /// either way.
        /// </summary>
        public void ToggleExtraStuff(bool on)
        {
            IsUiHidden = !on;

            if (!MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                MonoSingleton<SelectionHandler>.Instance.TileHighlight.SetActive(on);
            }
            else
            {
                MonoSingleton<SelectionHandler>.Instance.TileHighlight.SetActive(false);
            }
            
            if (MonoSingleton<EndingScreenHandler>.Instance.fullCanvasGroup.gameObject.activeInHierarchy)
            {
                MonoSingleton<EndingScreenHandler>.Instance.fullCanvasGroup.alpha = on ? 1 : 0;
            }
        }

        public void ConfirmMainMenu()
        {
            Singleton<GameManager>.Instance.ReloadGameToMainMenu();
        }

        public void ConfirmExit()
        {
            Application.Quit();
        }

        /// <summary>
        /// _openDialog is cleared before Hide, because otherwise Hide would close that dialog and
        /// return without hiding the menu.
        /// </summary>
        public void ConfirmWorldMap()
        {
            MonoSingleton<ProgressionInterfaceHandler>.Instance.HideCanvas();
            _openDialog = null;
            Hide();
            Time.timeScale = 1f;
            MonoSingleton<LoadingScreenManager>.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData()
            {
                LoadOperation = LoadingScreenManager.LoadOperation.LoadWorldMap,
                PlayerProfileState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState,
                FinishedLevel = false,
            });
        }

        public void PressExit()
        {
            _openDialog = MonoSingleton<MessageHandler>.Instance.CreateConfirmationDialog("Ui.Basics.Confirmation", "Ui.MenuContent.ExitConfirm", "", ConfirmExit);
        }

        public void PressResume()
        {
            Hide();
        }

        private void UpdateScreenshotModeButtonText()
        {
            if (MonoSingleton<GameController>.Instance && MonoSingleton<GameController>.Instance.PreviousInteractionMode is ScreenshotModeInteractionMode)
            {
                screenshotModeText.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.ScreenshotPanel.Hide");
            }
            else
            {
                screenshotModeText.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.ScreenshotPanel.Show");
            }
        }
        
        /// <summary>
        /// Chooses by the tweener's hidden state. Closing goes through Hide, so an open dialog is
        /// closed before the menu.
        /// </summary>
        public void Toggle()
        {
            if (uiTweener.IsHidden)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
        
        /// <summary>
        /// Errors are logged rather than thrown, so the rest of Show, such as showing the version
        /// text, still runs.
        /// </summary>
        private void DeselectAll()
        {
            try
            {
                if (!MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMain) return;
                if (MonoSingleton<SelectionHandler>.Instance)
                    MonoSingleton<SelectionHandler>.Instance.DeselectAll();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        
        private void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            UpdateSeedCoordinates();
        }

        /// <summary>
        /// Expects a TextMeshProUGUI on seedDisplay. It shows the coordinate string for the map
        /// seed and region only in the main scene with both controllers present, and empties it
        /// otherwise. It runs again on each language change so the text is rebuilt.
        /// </summary>
        private void UpdateSeedCoordinates()
        {
            TextMeshProUGUI seedCoordTextComponent = seedDisplay.GetComponent<TextMeshProUGUI>();
            
            if(MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMain && MonoSingleton<MapController>.Instance && MonoSingleton<GameController>.Instance)
            {
                seedCoordTextComponent.text = SeedCoordinateGenerator.GetCoordinateAsDisplayStringForRegion(MonoSingleton<MapController>.Instance.MapState.seed, MonoSingleton<GameController>.Instance.Region);
            }
            else
            {
                seedCoordTextComponent.text = "";
            }
        }
    }
}
