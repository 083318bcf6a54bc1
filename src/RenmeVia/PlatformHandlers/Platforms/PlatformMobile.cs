/*
 * Implements the mobile platform, with device facts and resolution capping held in statics and
 * save storage routed through the platform Services. Each storage call first fetches the save data
 * manager and the primary local account and returns a neutral value if either is missing. It then
 * makes the synchronous FileOperationManager extension call, which goes straight to the save data
 * manager instead of the operation queue. Saved objects are turned into JSON by JsonUtility,
 * compressed to Base64 by StringCompressor and stored as UTF-8 bytes, and loading reverses those
 * steps. Exceptions are caught per call and passed to the ExceptionHandlingService, or logged when
 * there is none.
 */
using System;
using System.IO;
using UnityEngine;
using Global;
using Utils;
using BitCode;
using BitCode.ErrorHandling;
using BitCode.IO;
using BitCode.Platform.NGP;
using BitCode.Profiles;
using BitCode.Users;
using RenmeVia.IO;
using RenmeVia.Profiles.Capabilities;
using RenmeVia.PlatformHandlers.Quality;

namespace RenmeVia.PlatformHandlers.Platforms
{
    public class PlatformMobile : BitCodePlatform
    {
        /// <summary>
        /// Static fields, shared by every instance, that InitializeMobileDevice fills from
        /// SystemInfo and Screen; until it runs they hold zero or null.
        /// </summary>
        protected static int systemMemory;
        private static int processorCount;
        private static float processorGhz;
        private static float deviceScreenInches;
        /// <summary>
        /// Native size captured before any change; SetResolution always scales from these rather
        /// than the current screen size, so repeated calls don't compound the reduction.
        /// </summary>
        protected static int deviceNativeWidth;
        protected static int deviceNativeHeight;
        private static string deviceModel;
        /// <summary>
        /// Used as the rounding step for both the height and the width in SetDeviceResolution.
        /// </summary>
        private const int DefaultClampResolutionMultiple = 4;

        /// <summary>
        /// Pixel budget per quality level in millions, with each million counted as 1024 * 1024,
        /// indexed by the DeviceQualityCapability value cast to int; a value outside 0 to 3 throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected static float[] MaxPixelsMillions = { 2.0f, 1.0f, 0.5f, 0.5f };

        public static DeviceQuality CurrentDeviceQuality { get; protected set; }

        public static int SystemMemoryMB
        {
            get { return systemMemory; }
        }

        public static int NumProcessors
        {
            get { return processorCount; }
        }

        public static float ProcessorSpeed
        {
            get { return processorGhz; }
        }

        public static float DeviceScreenSize
        {
            get { return deviceScreenInches; }
        }

        public static string DeviceModel
        {
            get { return deviceModel; }
        }

        public override bool AllowSetResolution { get { return false; } }
        public override bool UseSystemScreenTimeOut { get { return true; } }
        public override bool EnableExitButton { get { return false; } }

        public override IPlatformServices Services { get; }

        protected readonly FileOperationManager FileOperationManager;
        /// <summary>
        /// Reports pending work while the queue has an active or waiting operation; the synchronous
        /// extension calls this class makes don't enter the queue.
        /// </summary>
        protected override bool HasIncompleteTasks => !FileOperationManager.IsComplete;

        public PlatformMobile(ServiceUpdater serviceUpdater) : base(serviceUpdater)
        {
            FileOperationManager = new FileOperationManager();
        }

        /// <summary>
        /// Native size must be read before SetResolution, which scales from it; the capability is
        /// passed to GameManager only after the resolution cap has been applied.
        /// </summary>
        private static void InitializeMobileDevice()
        {
            DeviceCapability deviceCapability = new DeviceCapability();

            deviceModel = SystemInfo.deviceModel;
            
            systemMemory = SystemInfo.systemMemorySize;
            processorCount = SystemInfo.processorCount;
            processorGhz = SystemInfo.processorFrequency;

            deviceNativeWidth = Screen.width;
            deviceNativeHeight = Screen.height;
            SetResolution(deviceCapability.Quality);

            //Sets the device capabilities in the profile controller
            GameManager.Instance.SetCapabilities(deviceCapability);
        }

        public static bool IsDeviceSupported()
        {
            throw new NotImplementedException("Mobile platform not implemented");
        }

        public static void SetResolution(DeviceQualityCapability newQuality)
        {
            Debug.Log("******* Device Quality Set to: " + newQuality.ToString());

            // Example: index 0 gives 2.0 * 1024 * 1024 = 2,097,152 pixels, and a 2560 x 1600
            // screen has 4,096,000 pixels, so it gets capped; screens at or under the limit keep
            // their native resolution.
            int pixelLimit = (int)(MaxPixelsMillions[(int)newQuality] * 1024 * 1024);
            int nativePixels = deviceNativeWidth * deviceNativeHeight;
            if (nativePixels > pixelLimit)
            {
                // only modify if we are attempting to set a higher resolution than allowed for the quality setting
                // reduce both width and height by sqrt of viewArea ratio
                float rescale = Mathf.Sqrt((float)pixelLimit / (float)nativePixels);
                // Continuing the example, rescale = sqrt(2,097,152 / 4,096,000) ≈ 0.7155, so
                // newHeight ≈ 1144.9; the width follows from the aspect ratio in
                // SetDeviceResolution.
                float newHeight = deviceNativeHeight * rescale;
                if (newHeight > 0)
                {
                    SetDeviceResolution(newHeight, DefaultClampResolutionMultiple);
                }
            }
        }

        /// <summary>
        /// Rounds the target height to a multiple of widthMultiple, derives the width from the
        /// native aspect ratio rounded the same way, and applies both fullscreen; returns false and
        /// changes nothing when the native height already fits.
        /// </summary>
        static bool SetDeviceResolution(float maxHeight, int widthMultiple)
        {
            // only change resolution if largest dimension is limited

            int width = deviceNativeWidth;
            int height = deviceNativeHeight;

            if (height > maxHeight)
            {
                float aspect = (float)width / (float)height;

                // each dimension must be a multiple of 4 or will cause 1 col of black pixels
                float wMult = widthMultiple;

                // Example: 1144.9 / 4 = 286.2 rounds to 286, so height = 1144; with aspect 1.6,
                // 1144 * 1.6 / 4 = 457.6 rounds to 458, so width = 1832, and 1832 x 1144 =
                // 2,095,808 stays under the 2,097,152 budget.
                height = Mathf.RoundToInt(maxHeight / wMult) * widthMultiple;
                width = Mathf.RoundToInt((height * aspect) / wMult) * widthMultiple;

                Screen.SetResolution(width, height, true);
                Debug.Log("******* New Resolution Set: " + width + " x " + height);
                return true;
            }

            return false;

        }

        [RuntimeInitializeOnLoadMethod]
        static void OnRuntimeMethodLoad()
        {
        }

        /// <summary>
        /// Services are disposed only when they implement IDisposable, before the base releases the
        /// ServiceUpdater; the IsDisposed check stops a second call from repeating both steps.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            if (Services is IDisposable disposableServices)
            {
                disposableServices.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// The save name is path combined with fileName, and the write goes straight to the save
        /// data manager, so it does not wait behind queued async operations.
        /// </summary>
        public override void SaveFile<T>(string fileName, string path, T saveObject)
        {
            if (!GetSaveDataManagerAndCurrentUserAccount("save", out ISaveDataManager saveDataManager, out ILocalAccount userAccount))
            {
                return;
            }

            try
            {
                // Serialization sits inside the try, so JSON or compression failures also reach
                // the exception handler.
                byte[] buffer = GetBufferFromSaveObject(saveObject);
                FileOperationManager.SaveData(Path.Combine(path, fileName), buffer, saveDataManager, userAccount);
            }
            catch (Exception exception)
            {
                SaveDataOperationExceptionThrown(exception);
            }
        }

        public override void ClearDirectory<T>(string path)
        {
            if (!GetSaveDataManagerAndCurrentUserAccount("clear directory", out ISaveDataManager saveDataManager, out ILocalAccount userAccount))
            {
                return;
            }

            try
            {
                // The listing reads the local file system at path, and a missing directory throws
                // into the handler below.
                DirectoryInfo directory = new DirectoryInfo(path);
                FileInfo[] files = directory.GetFiles();
                foreach (FileInfo file in files)
                {
                    // For consoles this will mark the directory for Deletion.
                    // It will persist until explicitly committed.
                    FileOperationManager.DeleteData(path, saveDataManager, userAccount);
                }
            }
            catch (Exception exception)
            {
                SaveDataOperationExceptionThrown(exception);
            }
        }

        public override void DeleteDirectory<T>(string path)
        {
            if (!GetSaveDataManagerAndCurrentUserAccount("delete directory", out ISaveDataManager saveDataManager, out ILocalAccount userAccount))
            {
                return;
            }

            try
            {
                // For Consoles this marks the directory for deletion.
                // It will persist until explicitly committed.
                FileOperationManager.DeleteData(path, saveDataManager, userAccount);
            }
            catch (Exception exception)
            {
                SaveDataOperationExceptionThrown(exception);
            }
        }

        /// <summary>
        /// JsonUtility serializes only the fields Unity can serialize for T; the JSON is compressed
        /// to a Base64 string and then encoded as UTF-8 bytes.
        /// </summary>
        private byte[] GetBufferFromSaveObject<T>(T saveObject)
        {
            return System.Text.Encoding.UTF8.GetBytes(StringCompressor.CompressToBase64(JsonUtility.ToJson(saveObject)));
        }

        /// <summary>
        /// Returns default(T), null for this class-constrained T, when the manager or account is
        /// missing, the stored data is missing, or any step throws; the return value alone can't
        /// tell these cases apart.
        /// </summary>
        public override T LoadFile<T>(string path) 
        {
            if (!GetSaveDataManagerAndCurrentUserAccount("load", out ISaveDataManager saveDataManager, out ILocalAccount userAccount))
            {
                return default(T);
            }

            byte[] buffer = null;
            try
            {
                buffer = FileOperationManager.LoadData(path, saveDataManager, userAccount);
                if (buffer == null)
                {
                    // If the file doesn't exist, save directory or file doesn't exist in cloud don't throw an exception (these shouldn't really be treated as errors anyway)
                    return default(T);
                }

                // Undoes GetBufferFromSaveObject in reverse order: UTF-8 bytes to string, Base64
                // decompression, then JSON to a new T.
                return JsonUtility.FromJson<T>(StringCompressor.DecompressFromBase64(System.Text.Encoding.UTF8.GetString(buffer)));
            }
            catch (Exception exception)
            {
                SaveDataOperationExceptionThrown(exception);
                return default(T);
            }
        }

        /// <summary>
        /// Returns false both when the save is absent and when the check throws, after the
        /// exception has gone to the handler.
        /// </summary>
        public override bool FileExists<T>(string fileName, string path)
        {
            if (!GetSaveDataManagerAndCurrentUserAccount("check file existence", out ISaveDataManager saveDataManager, out ILocalAccount userAccount))
            {
                return false;
            }

            bool fileExists;
            try
            {
                fileExists = FileOperationManager.FileExists(Path.Combine(path, fileName), saveDataManager, userAccount);
            }
            catch (Exception exception)
            {
                SaveDataOperationExceptionThrown(exception);
                fileExists = false;
            }

            return fileExists;
        }

        /// <summary>
        /// Returns null when the manager or account is missing or when the listing throws.
        /// </summary>
        public override FileInfo[] GetFileList<T>(string path)
        {
            if (!GetSaveDataManagerAndCurrentUserAccount("list user files", out ISaveDataManager saveDataManager, out ILocalAccount userAccount))
            {
                return null;
            }

            try
            {
                return GetFilesInDestination<T>(userAccount);
            }
            catch (Exception exception)
            {
                SaveDataOperationExceptionThrown(exception);
                return null;
            }
        }

        /// <summary>
        /// operationFor completes the log message, for example "No local user available, cannot
        /// load."; the out values should be used only when this returns true.
        /// </summary>
        private bool GetSaveDataManagerAndCurrentUserAccount(string operationFor, out ISaveDataManager saveDataManager, out ILocalAccount currentUserAccount)
        {
            saveDataManager = Services.SaveDataManager;
            currentUserAccount = Services.LocalAccountManager.GetPrimaryAccount();

            if (saveDataManager == null)
            {
                Debug.LogError($"No save data manager created, cannot {operationFor}.");
                return false;
            }

            if (currentUserAccount == null)
            {
                Debug.LogError($"No local user available, cannot {operationFor}.");
                return false;
            }

            return true;
        }

        private void SaveDataOperationExceptionThrown(Exception exception)
        {
            HandleException(exception);
        }

        /// <summary>
        /// Blocks on Result for the handler's verdict; a missing service, a verdict other than
        /// Handled, or a failure inside the handler is logged instead, so the exception is not
        /// rethrown. A handler failure comes out of Result wrapped in an AggregateException, which
        /// is the type the catch reports.
        /// </summary>
        private void HandleException(Exception exception)
        {
            ExceptionHandlingService exceptionHandlingService = Services.ExceptionHandlingService;
            if (exceptionHandlingService == null)
            {
                Debug.LogWarning("Unhandled " + exception.GetType().Name);
                Debug.LogException(exception);
                return;
            }

            try
            {
                ExceptionResolution resolution = exceptionHandlingService.TryHandleExceptionAsync(exception).Result;
                if (resolution != ExceptionResolution.Handled)
                {
                    Debug.LogWarning("Unhandled " + exception.GetType().Name);
                    Debug.LogException(exception);
                }
            }
            catch (Exception handlingException)
            {
                Debug.LogWarning(handlingException.GetType().Name + " encountered attempting to handle " + exception.GetType().Name + ".");
                Debug.LogException(handlingException);
            }
        }
        
        /// <summary>
        /// Lists the files in the account's destination folder, passing "save" as the second
        /// argument to GetFilesInPath.
        /// </summary>
        private FileInfo[] GetFilesInDestination<T>(ILocalAccount userAccount) 
        {
            return IOManager<T>.GetFilesInPath(GetDestinationPath(userAccount, String.Empty), "save");
        }

        /// <summary>
        /// Accounts that are not an NgpProfile use DataPath itself; an NGP profile gets a subfolder
        /// named from its GamerProfileId after SanitizeFileName, with path appended below it.
        /// </summary>
        private string GetDestinationPath(ILocalAccount userAccount, string path)
        {
            NgpProfile ngpProfile = userAccount as NgpProfile;
            if (ngpProfile == null)
            {
                return Path.Combine(DataPath);
            }
            else
            {
                return Path.Combine(DataPath, BitCode.IO.Utilities.SanitizeFileName(ngpProfile.GamerProfileId, '_', false, "reserved"), path);
            }
        }
    }
}
