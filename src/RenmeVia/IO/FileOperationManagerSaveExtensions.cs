/*
 * Offers two ways to write a byte buffer as a named save: SaveData calls the save data manager
 * directly, without going through the queue, while SaveDataAsync queues a SaveOperation and waits
 * for it.
 */
using BitCode.IO;
using BitCode.Users;
using System.Threading.Tasks;

namespace RenmeVia.IO
{
	public static class FileOperationManagerSaveExtensions
	{
		public static void SaveData(this FileOperationManager fileOperationManager, string saveName, byte[] buffer, ISaveDataManager saveDataManager, ILocalAccount localAccount)
		{
			saveDataManager.SaveData(localAccount, saveName, buffer);
		}

		public static async Task SaveDataAsync(this FileOperationManager fileOperationManager, string saveName, byte[] buffer, ISaveDataManager saveDataManager, ILocalAccount localAccount)
		{
			SaveOperation operation = new SaveOperation(saveName, buffer, saveDataManager, localAccount);
			await fileOperationManager.AddOperation(operation);
		}
	}
}
