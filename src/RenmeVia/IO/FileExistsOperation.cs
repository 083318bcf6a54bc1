/*
 * Wraps one asynchronous existence check of a named save for a local account as a queued
 * operation; the answer is kept on the operation for the caller to read after it completes.
 */
using BitCode.IO;
using BitCode.Users;
using System.Threading.Tasks;

namespace RenmeVia.IO
{
    public class FileExistsOperation : FileOperationManager.Operation
    {
        private readonly string saveName;
        private readonly ISaveDataManager saveDataManager;
        private readonly ILocalAccount localAccount;

        /// <summary>
        /// Stays false until DoWork has finished, so read it only after the operation's task
        /// completes, as FileExistsAsync does.
        /// </summary>
        public bool FileExists { get; private set; }

        public FileExistsOperation(string saveName, ISaveDataManager saveDataManager, ILocalAccount localAccount)
        {
            this.saveName = saveName;
            this.saveDataManager = saveDataManager;
            this.localAccount = localAccount;
        }

        public override async Task DoWork()
        {
            FileExists = await saveDataManager.DataExistsAsync(localAccount, saveName);
        }

        public override string ToString()
        {
            return "FileExistsOperation(" + saveName + ")";
        }
    }
}
