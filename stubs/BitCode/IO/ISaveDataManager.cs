// Replacement for the BitCode platform library: ISaveDataManager, named save entries kept per account, with sync and async calls.
using System.Threading.Tasks;
using BitCode.Users;

namespace BitCode.IO
{
    public interface ISaveDataManager
    {
        void SaveData(ILocalAccount account, string name, byte[] data);

        /// <summary>
        /// Null when the entry does not exist.
        /// </summary>
        byte[] LoadData(ILocalAccount account, string name);

        void DeleteData(ILocalAccount account, string name);

        bool DataExists(ILocalAccount account, string name);

        Task SaveDataAsync(ILocalAccount account, string name, byte[] data);

        Task<byte[]> LoadDataAsync(ILocalAccount account, string name);

        Task DeleteDataAsync(ILocalAccount account, string name);

        Task<bool> DataExistsAsync(ILocalAccount account, string name);
    }
}
