/*
 * Offers two ways to delete a save: DeleteData calls the save data manager directly, without going
 * through the queue, while DeleteDataAsync queues a DeleteOperation and completes when its turn
 * has run.
 */
using BitCode.IO;
using BitCode.Users;
using System.Threading.Tasks;

namespace RenmeVia.IO
{
    public static class FileOperationManagerDeleteExtensions
    {
        public static void DeleteData(this FileOperationManager fileOperationManager, string saveName, ISaveDataManager saveDataManager, ILocalAccount localAccount)
        {
            saveDataManager.DeleteData(localAccount, saveName);
        }

        public static async Task DeleteDataAsync(this FileOperationManager fileOperationManager, string saveName, ISaveDataManager saveDataManager, ILocalAccount localAccount)
        {
            DeleteOperation operation = new DeleteOperation(saveName, saveDataManager, localAccount);
            await fileOperationManager.AddOperation(operation);
        }
    }
}
