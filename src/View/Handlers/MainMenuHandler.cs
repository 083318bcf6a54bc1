using System.IO;
using BitCode;
using Config;
using Global;
using Model.State;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace View.Handlers
{
    /// <summary>
    /// The main menu's buttons: new game, continue, world map, settings and quit. New game,
    /// continue and world map hand the current profile to the loading screen, which loads the
    /// scene. Which buttons can be pressed follows the current profile (RefreshButtons).
    /// </summary>
    public class MainMenuHandler : MonoSingleton<MainMenuHandler>
    {
        [SerializeField] private Button newGameButton;
        [SerializeField] private Button continueButton;
        [SerializeField] private Button worldMapButton;
        [SerializeField] private Button settingsButton;
        [SerializeField] private Button quitButton;

        /// <summary>
        /// Covers the menu while a panel (settings) is open over it, so its buttons take no clicks.
        /// </summary>
        [SerializeField] private GameObject blocker;

        public override void Awake()
        {
            base.Awake();
            if (newGameButton) newGameButton.onClick.AddListener(PressNewGame);
            if (continueButton) continueButton.onClick.AddListener(PressContinue);
            if (worldMapButton) worldMapButton.onClick.AddListener(PressWorldMap);
            if (settingsButton) settingsButton.onClick.AddListener(PressSettings);
            if (quitButton) quitButton.onClick.AddListener(PressQuit);
        }

        private void Start()
        {
            ShowBlocker(false);
            // Closing the settings in any way uncovers the menu again.
            if (Singleton<SettingsHandler>.Instance)
                Singleton<SettingsHandler>.Instance.HideMenu += OnSettingsHidden;
            RefreshButtons();
        }

        private void OnDestroy()
        {
            if (Singleton<SettingsHandler>.Instance)
                Singleton<SettingsHandler>.Instance.HideMenu -= OnSettingsHidden;
        }

        /// <summary>
        /// Continue needs a game in progress (in memory or the autosave of the profile), the world
        /// map a completed mission. Without a profile only quit can be pressed.
        /// </summary>
        public void RefreshButtons()
        {
            var hasProfile = CampaignStateManager.Instance && CampaignStateManager.Instance.HasPlayerProfileState();

            SetInteractable(newGameButton, hasProfile);
            SetInteractable(settingsButton, hasProfile);
            SetInteractable(continueButton, hasProfile && HasGameInProgress());
            SetInteractable(worldMapButton, hasProfile &&
                CampaignStateManager.Instance.PlayerProfileState.metaProgressState.completedMissions.Count > 0);

            if (quitButton)
            {
                var platform = Singleton<GameManager>.Instance ? Singleton<GameManager>.Instance.Platform : null;
                quitButton.gameObject.SetActive(platform == null || platform.EnableExitButton);
            }
        }

        public void ShowBlocker(bool show)
        {
            if (blocker)
                blocker.SetActive(show);
        }

        public void PressNewGame()
        {
            if (LoadingScreenManager.IsLoading)
                return;
            CampaignStateManager.Instance.StartNewGameFromMenu();
        }

        /// <summary>
        /// Goes on with the game held in memory (e.g. after leaving it for the menu), otherwise
        /// with the profile's autosave.
        /// </summary>
        public void PressContinue()
        {
            if (LoadingScreenManager.IsLoading || !HasGameInProgress())
                return;

            var campaign = CampaignStateManager.Instance;
            if (campaign.HasGameState)
            {
                LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
                {
                    LoadOperation = LoadingScreenManager.LoadOperation.LoadInProgressCampaign,
                    PlayerProfileState = campaign.PlayerProfileState,
                    GameState = campaign.GameState
                });
                return;
            }

            if (!campaign.LoadGameState(AutosavePath(), out var error))
            {
                Debug.LogError($"Could not continue the saved game: {error}");
                RefreshButtons();
            }
        }

        public void PressWorldMap()
        {
            if (LoadingScreenManager.IsLoading)
                return;
            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
            {
                LoadOperation = LoadingScreenManager.LoadOperation.LoadWorldMap,
                PlayerProfileState = CampaignStateManager.Instance.PlayerProfileState,
                FinishedLevel = false
            });
        }

        public void PressSettings()
        {
            if (!Singleton<SettingsHandler>.Instance)
                return;
            ShowBlocker(true);
            Singleton<SettingsHandler>.Instance.Show();
        }

        public void PressQuit()
        {
            Application.Quit();
        }

        private void OnSettingsHidden()
        {
            ShowBlocker(false);
        }

        private bool HasGameInProgress()
        {
            if (CampaignStateManager.Instance.HasGameState)
                return true;

            var platform = Singleton<GameManager>.Instance ? Singleton<GameManager>.Instance.Platform : null;
            return platform != null &&
                   platform.FileExists<GameState>(GameConstants.AutosaveFilename, platform.SavesDirectory);
        }

        private static string AutosavePath()
        {
            return Path.Combine(Singleton<GameManager>.Instance.Platform.SavesDirectory, GameConstants.AutosaveFilename);
        }

        private static void SetInteractable(Button button, bool interactable)
        {
            if (button)
                button.interactable = interactable;
        }
    }
}
