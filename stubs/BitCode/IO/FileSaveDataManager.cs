// Replacement for the BitCode platform library: a save-data manager on files, one folder per account under Application.persistentDataPath.
using System;
using System.IO;
using System.Threading.Tasks;
using BitCode.Users;
using UnityEngine;

namespace BitCode.IO
{
    /// <summary>
    /// An entry "name" of an account lives at persistentDataPath/&lt;sanitized account id&gt;/name. The async
    /// calls do their work at once and return a finished task, so their continuations stay on the
    /// calling thread.
    /// </summary>
    public class FileSaveDataManager : ISaveDataManager
    {
        public void SaveData(ILocalAccount account, string name, byte[] data)
        {
            string path = GetPath(account, name);
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllBytes(path, data);
        }

        public byte[] LoadData(ILocalAccount account, string name)
        {
            string path = GetPath(account, name);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// Removes a file entry, or a whole folder when the name is a folder.
        /// </summary>
        public void DeleteData(ILocalAccount account, string name)
        {
            string path = GetPath(account, name);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            else if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        public bool DataExists(ILocalAccount account, string name)
        {
            return File.Exists(GetPath(account, name));
        }

        public Task SaveDataAsync(ILocalAccount account, string name, byte[] data)
        {
            return Run(() => { SaveData(account, name, data); return true; });
        }

        public Task<byte[]> LoadDataAsync(ILocalAccount account, string name)
        {
            return Run(() => LoadData(account, name));
        }

        public Task DeleteDataAsync(ILocalAccount account, string name)
        {
            return Run(() => { DeleteData(account, name); return true; });
        }

        public Task<bool> DataExistsAsync(ILocalAccount account, string name)
        {
            return Run(() => DataExists(account, name));
        }

        private static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception exception)
            {
                return Task.FromException<T>(exception);
            }
        }

        private static string GetPath(ILocalAccount account, string name)
        {
            string accountDirectory = Utilities.SanitizeFileName(account.Id, '_', false, "reserved");
            return Path.Combine(Application.persistentDataPath, accountDirectory, name);
        }
    }
}
