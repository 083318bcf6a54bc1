/*
 * Offers two ways to check whether a save exists: FileExists asks the save data manager directly,
 * without going through the queue, while FileExistsAsync queues a FileExistsOperation and returns
 * its result.
 */
using BitCode.IO;
using BitCode.Users;
using System.Threading.Tasks;

namespace RenmeVia.IO
{
    public static class FileOperationManagerFileExistsExtensions
    {
        public static bool FileExists(this FileOperationManager fileOperationManager, string saveName, ISaveDataManager saveDataManager, ILocalAccount localAccount)
        {
            return saveDataManager.DataExists(localAccount, saveName);
        }

        public static async Task<bool> FileExistsAsync(this FileOperationManager fileOperationManager, string saveName, ISaveDataManager saveDataManager, ILocalAccount localAccount)
        {
            FileExistsOperation operation = new FileExistsOperation(saveName, saveDataManager, localAccount);
            await fileOperationManager.AddOperation(operation);
            // Read only after the await, since the operation sets FileExists when its work
            // completes; a canceled or failed operation throws before this line.
            return operation.FileExists;
        }
    }
}
