/*
 * Persistent holder of the platform storage object, its service updater and the device profile
 * state. On waking it keeps only the first copy and builds the platform asynchronously; only after
 * that build completes does it run the base wake-up and load default state for the running
 * platform. The capability setters write levels into that state and notify the state provider.
 * Other classes reach the platform and the main-menu reload through this singleton.
 */
using BitCode;
using RenmeVia.PlatformHandlers.Quality;
using UnityEngine;

namespace Global
{
    public class GameManager : PersistentSingleton<GameManager>
    {
        [SerializeField] private RenmeVia.Profiles.StateProviders.DefaultStateProvider stateProvider;

        private static GameManager instance;

        public Model.State.ProfileState State
        {
            get;
            private set;
        }

        protected override async void Awake()
        {
            // This field is shared by all copies, so only the first copy takes the first branch,
            // and later copies are destroyed.
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            // Awake is async void, so everything after the await below, including base.Awake and
            // the assignment of State, runs only once the platform build finishes. State stays
            // null until then.
            if (this == instance && Platform == null)
            {
                ServiceUpdater = new ServiceUpdater();
                Platform = await RenmeVia.PlatformHandlers.Platform.Build(ServiceUpdater);
                Platform.RegisterReadyCallback(null);
            }
            base.Awake();

            // State starts from the provider's defaults for the runtime platform.
            State = stateProvider.GetDefaults(UnityEngine.Application.platform);
        }

        /// <summary>
        /// Applies all five levels in turn. Each setter notifies the provider, so one call raises
        /// five notifications, and State must already be set.
        /// </summary>
        public void SetCapabilities(DeviceCapability newCapabilities)
        {
            SetCpuCapability(newCapabilities.Cpu);
            SetRamCapability(newCapabilities.Ram);
            SetFillRateCapability(newCapabilities.FillRate);
            SetVertCapability(newCapabilities.Vert);
            SetQualityCapability(newCapabilities.Quality);
        }

        public DeviceQuality GetQualityProfile()
        {
            return State.Quality;
        }

        public RenmeVia.PlatformHandlers.Platform Platform { get; private set; }

        public BitCode.ServiceUpdater ServiceUpdater { get; private set; }

        public bool SuspendSystemScreenTimeout
        {
            set
            {
                // The screen is kept awake only when the platform uses the system timeout and
                // suspension is requested; every other case restores the system setting.
                if (Platform.UseSystemScreenTimeOut && value)
                {
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;
                }
                else
                {
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                }
            }
        }

        public void ReloadGameToMainMenu()
        {
            // Time scale is reset to 1 so time-based updates run normally again if the game was
            // slowed or stopped.
            Time.timeScale = 1;
            // ClearGameState false keeps the current run in the handoff. Reading
            // PlayerProfileState here may create a profile with an empty name.
            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData
            {
                LoadOperation = LoadingScreenManager.LoadOperation.LoadMainMenu,
                PlayerProfileState = CampaignStateManager.Instance.PlayerProfileState,
                GameState = CampaignStateManager.Instance.GameState,
                ClearGameState = false
            });
        }

        /// <summary>
        /// Unlike the capability setters, this does not call OnStateChanged.
        /// </summary>
        public void SetQualityProfile(DeviceQuality newQuality)
        {
            State.SetQuality(newQuality);
        }

        protected virtual void OnStateChanged()
        {
            stateProvider.NotifyStateChanged();
        }

        private void SetRamCapability(RenmeVia.Profiles.Capabilities.DeviceRam newRam)
        {
            State.DeviceRam.Level = newRam;
            OnStateChanged();
        }

        private void SetCpuCapability(RenmeVia.Profiles.Capabilities.DeviceCpu newCpu)
        {
            State.DeviceCpu.Level = newCpu;
            OnStateChanged();
        }

        private void SetQualityCapability(RenmeVia.Profiles.Capabilities.DeviceQualityCapability newQuality)
        {
            State.QualityCapability.Level = newQuality;
            OnStateChanged();
        }

        private void SetFillRateCapability(RenmeVia.Profiles.Capabilities.DeviceFillRate newFillRate)
        {
            State.DeviceFillRate.Level = newFillRate;
            OnStateChanged();
        }

        private void SetVertCapability(RenmeVia.Profiles.Capabilities.DeviceVertCapability newVert)
        {
            State.DeviceVertCapability.Level = newVert;
            OnStateChanged();
        }

        public void SetPlatformUI(bool show)
        {

        }
    }
}
