/*
 * Stores files on local disk through IOManager<T>, passing each platform call straight to it.
 * Saves and loads use the robust-backup variants, and LoadFile returns default without calling
 * IOManager when the file at the path does not exist. IsInitialized is true from construction.
 */
using System.IO;
using BitCode;
using Global;
using UnityEngine;

namespace RenmeVia.PlatformHandlers.Platforms
{
    public class PlatformStandalone : Platform
    {
        public override bool IsInitialized
        {
            get { return true; }
        }

        public PlatformStandalone(ServiceUpdater serviceUpdater) : base(serviceUpdater)
        {
        }
        
        public override void SaveFile<T>(string fileName, string path, T saveObject)
        {
            string objectPath = Path.Combine(path, fileName);
            IOManager<T>.SaveFileWithRobustBackup(objectPath, saveObject);
        }

        public override void CreateDirectory<T>(string path)
        {
            IOManager<T>.CreateDirectory(path);
        }

        public override void ClearDirectory<T>(string path)
        {
            IOManager<T>.ClearDirectory(path);
        }
        
        public override void DeleteDirectory<T>(string path)
        {
            IOManager<T>.DeleteDirectory(path);
        }
        
        public override T LoadFile<T>(string path)
        {
            // Only the primary path is checked, so when that file is absent default is returned
            // even if a backup exists.
            if (!File.Exists(path))
            {
                return default;
            }
            
            return IOManager<T>.LoadFileWithRobustBackup(path);
        }

        public override bool FileExists<T>(string fileName, string path) 
        {
            return IOManager<T>.DoesFileExistInPath(path, fileName);
        }

        public override FileInfo[] GetFileList<T>(string path)
        {
            // Passes an empty second argument where the mobile platform passes "save".
            return IOManager<T>.GetFilesInPath(path, "");
        }
    }
}
