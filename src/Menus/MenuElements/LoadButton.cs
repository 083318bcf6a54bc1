/*
 * Represents one saved game in a load list. Init keeps the file's full path and shows its
 * title-cased name and last-write time. A press asks for confirmation before loading that path
 * through the campaign state manager.
 */
using System.IO;
using Global;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Handlers;
using Button = UnityEngine.UI.Button;

namespace Menus.MenuElements
{
	public class LoadButton : MonoBehaviour
	{ 
		public Button button;
		public TextMeshProUGUI text;
		public TextMeshProUGUI timestamp;
		private string fileName;
		
		public void Init(FileInfo fileInfo)
		{
			// The full path is kept for loading. The label shows the name without the
			// extension, in title case.
			fileName = fileInfo.FullName;
			text.text = Path.GetFileNameWithoutExtension(fileInfo.Name).ToTitleCase();
			timestamp.text = fileInfo.LastWriteTime.ToString();
		}
		
		public void PressButton()
		{
			MessageHandler.Instance.CreateConfirmationDialog("Ui.Basics.Confirmation", "Ui.Basics.LoadMessage", $" {text.text}", () =>
			{
				// The Unity object check skips a missing or destroyed pause menu, and an open one
				// is hidden before the load starts.
				if (PauseMenu.Instance && PauseMenu.Instance.IsShown)
				{
					PauseMenu.Instance.Hide(true);
				}
				
				CampaignStateManager.Instance.LoadGameState(fileName, out string defaultSpawn);
			});
		}
	}
}
