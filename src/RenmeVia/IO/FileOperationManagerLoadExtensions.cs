/*
 * Offers two ways to load a save as bytes: LoadData calls the save data manager directly, without
 * going through the queue, while LoadDataAsync queues a LoadOperation and returns its buffer.
 */
using BitCode.IO;
using BitCode.Users;
using System.Threading.Tasks;

namespace RenmeVia.IO
{
    public static class FileOperationManagerLoadExtensions
    {
        public static byte[] LoadData(this FileOperationManager fileOperationManager, string saveName, ISaveDataManager saveDataManager, ILocalAccount localAccount)
        {
            return saveDataManager.LoadData(localAccount, saveName);
        }

        public static async Task<byte[]> LoadDataAsync(this FileOperationManager fileOperationManager, string saveName, ISaveDataManager saveDataManager, ILocalAccount localAccount)
        {
            LoadOperation operation = new LoadOperation(saveName, saveDataManager, localAccount);
            await fileOperationManager.AddOperation(operation);
            // Buffer holds whatever the save data manager's LoadDataAsync produced, once the
            // awaited operation has completed.
            return operation.Buffer;
        }
    }
}
