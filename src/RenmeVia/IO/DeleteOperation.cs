/*
 * Wraps one asynchronous delete of a named save for a local account as a queued operation, so a
 * FileOperationManager runs it in turn with other operations and completes its task when the
 * delete finishes.
 */
using BitCode.IO;
using BitCode.Users;
using System.Threading.Tasks;

namespace RenmeVia.IO
{
	public class DeleteOperation : FileOperationManager.Operation
	{
		private readonly string saveName;
		private readonly ISaveDataManager saveDataManager;
		private readonly ILocalAccount localAccount;

		public DeleteOperation(string saveName, ISaveDataManager saveDataManager, ILocalAccount localAccount)
		{
			this.saveName = saveName;
			this.saveDataManager = saveDataManager;
			this.localAccount = localAccount;
		}

		/// <summary>
		/// An exception from the delete reaches the manager, which faults this operation's task and
		/// cancels the operations queued behind it.
		/// </summary>
		public override async Task DoWork()
		{
			await saveDataManager.DeleteDataAsync(localAccount, saveName);
		}

		public override string ToString()
		{
			return "DeleteOperation(" + saveName + ")";
		}
	}
}
