/*
 * Wraps one asynchronous load of a named save for a local account as a queued operation and keeps
 * the loaded bytes on the operation for the caller.
 */
using BitCode.IO;
using BitCode.Users;
using System.Threading.Tasks;

namespace RenmeVia.IO
{
    public class LoadOperation : FileOperationManager.Operation
    {
        private readonly string saveName;
        private readonly ISaveDataManager saveDataManager;
        private readonly ILocalAccount localAccount;

        /// <summary>
        /// Null until DoWork finishes, then holds the result of LoadDataAsync as returned; read it
        /// after the operation's task completes.
        /// </summary>
        public byte[] Buffer { get; private set; }

        public LoadOperation(string saveName, ISaveDataManager saveDataManager, ILocalAccount localAccount)
        {
            this.saveName = saveName;
            this.saveDataManager = saveDataManager;
            this.localAccount = localAccount;
        }

        public override async Task DoWork()
        {
            Buffer = await saveDataManager.LoadDataAsync(localAccount, saveName);
        }

        public override string ToString()
        {
            return "LoadOperation(" + saveName + ")";
        }
    }
}
