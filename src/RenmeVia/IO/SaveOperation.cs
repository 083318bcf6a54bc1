/*
 * Wraps one asynchronous write of a byte buffer under a save name for a local account as a queued
 * operation that a FileOperationManager runs in turn.
 */
using BitCode.IO;
using BitCode.Users;
using System.Threading.Tasks;

namespace RenmeVia.IO
{
	public class SaveOperation : FileOperationManager.Operation
	{
		private readonly string saveName;
		/// <summary>
		/// Only the array reference is stored, so changes made to the array before the operation
		/// runs end up in the written data.
		/// </summary>
		private readonly byte[] buffer;
		private readonly ISaveDataManager saveDataManager;
		private readonly ILocalAccount localAccount;

		public SaveOperation(string saveName, byte[] buffer, ISaveDataManager saveDataManager, ILocalAccount localAccount)
		{
			this.saveName = saveName;
			this.buffer = buffer;
			this.saveDataManager = saveDataManager;
			this.localAccount = localAccount;
		}

		public override async Task DoWork()
		{
			await saveDataManager.SaveDataAsync(localAccount, saveName, buffer);
		}

		public override string ToString()
		{
			return "SaveOperation(" + saveName + ")";
		}
	}
}
