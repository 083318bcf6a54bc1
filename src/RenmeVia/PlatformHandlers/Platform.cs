/*
 * Defines the per-platform contract for file storage, profile events and display options. Build
 * constructs the concrete platform, always PlatformStandalone, and awaits BuildServices when it
 * implements IDelayedServiceBuildingPlatform. Profile paths come from Unity's persistentDataPath
 * plus the current profile name, with Saves and MapTextures folders beneath. Subclasses raise the
 * profile events through the protected On methods, and Dispose releases the ServiceUpdater once.
 */
using System;
using System.Threading.Tasks;
using BitCode;
using BitCode.IO;
using BitCode.Users;
using Global;
using UnityEngine;
using RenmeVia.PlatformHandlers.Platforms;
using System.IO;

namespace RenmeVia.PlatformHandlers
{
    public abstract class Platform : IDisposable
    {
        public abstract void SaveFile<T>(string fileName, string path, T saveObject);
        public abstract void ClearDirectory<T>(string path);
        public abstract void DeleteDirectory<T>(string path);
        public abstract T LoadFile<T>(string path) where T : class;
        public abstract bool FileExists<T>(string fileName, string path);
        public abstract FileInfo[] GetFileList<T>(string path);

        public event Action<ILocalAccount> ProfileChanged;
        public event Action ProfileSignOut;
        public event Action ProfileSignInCanceled;
        public event Action SignInPromptOpened;

        protected string DataPath => Application.persistentDataPath;

        public ServiceUpdater ServiceUpdater { get; }

        public virtual bool AllowSetResolution => true;
        public virtual bool UseSystemScreenTimeOut => false;
        public virtual bool EnableExitButton => true;

        public bool SignInPromptShowing { get; protected set; }

        /// <summary>
        /// Read from the campaign state on each access, so ProfileDirectory and the folders under
        /// it change when the profile does.
        /// </summary>
        public virtual string ProfileName
        {
            get
            {
                return CampaignStateManager.Instance.PlayerProfileState.profileName;
            }
        }

        public virtual string ProfileDirectory
        {
            get { return Path.Combine(DataPath, ProfileName); }
        }

        /// <summary>
        /// Unlike ProfileDirectory, this builds the folder path for any given profile name rather
        /// than the current one.
        /// </summary>
        public virtual string ProfileDirectoryPath(string profileName)
        {
            return System.IO.Path.Combine(Application.persistentDataPath, profileName);
        }

        public string SavesDirectory
        {
            get { return Path.Combine(ProfileDirectory, "Saves"); }
        }        
        
        public string SeedbankImagesDirectory
        {
            get { return Path.Combine(ProfileDirectory, "MapTextures"); }
        }

        /// <summary>
        /// False unless a subclass overrides it; PlatformStandalone reports true.
        /// </summary>
        public virtual bool IsInitialized { get { return false; } }

        protected virtual bool HasIncompleteTasks => false;

        protected bool IsDisposed { get; private set; }

        protected Platform(ServiceUpdater serviceUpdater)
        {
            this.ServiceUpdater = serviceUpdater;
        }

        /// <summary>
        /// Delayed service building is awaited before returning, so callers receive a platform
        /// whose services are already built.
        /// </summary>
        public static async Task<Platform> Build(ServiceUpdater serviceUpdater)
        {
            //setup platform specific features
            Platform platform = new PlatformStandalone(serviceUpdater);

            if (platform is IDelayedServiceBuildingPlatform delayedServiceBuildingPlatform)
            {
                await delayedServiceBuildingPlatform.BuildServices();
            }

            return platform;
        }

        /// <summary>
        /// The IsDisposed check stops a second call from disposing the ServiceUpdater again.
        /// </summary>
        public virtual void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            ServiceUpdater.Dispose();

            IsDisposed = true;
        }

        /// <summary>
        /// The base platform counts as ready at once, so the callback runs synchronously; a null
        /// callback is ignored.
        /// </summary>
        public virtual void RegisterReadyCallback(Action onReady)
        {
            onReady?.Invoke();
        }

        public virtual void ShowSignInPrompt()
        {
        }

        /// <summary>
        /// Does nothing by default; PlatformStandalone overrides it to create the folder on disk.
        /// </summary>
        public virtual void CreateDirectory<T>(string path)
        {
        }

        protected virtual void OnProfileChanged(ILocalAccount localAccount)
        {
            ProfileChanged?.Invoke(localAccount);
        }

        protected virtual void OnProfileSignOut()
        {
            ProfileSignOut?.Invoke();
        }

        protected virtual void OnProfileSignInCanceled()
        {
            ProfileSignInCanceled?.Invoke();
        }

        protected virtual void OnSignInPromptOpened()
        {
            SignInPromptOpened?.Invoke();
        }
    }
}
