/*
 * Manages the save screen, rebuilding one SaveButton per game-state file in the platform's saves
 * directory on Awake, on Show and after each save attempt. Choosing a slot routes its file into
 * the SavePath field. Save takes that field's name, or falls back to the mission's localized name.
 * A name that matches an existing save, compared without its extension, asks to overwrite first;
 * otherwise the save runs at once, and a result dialog follows either way.
 */
using System.Collections.Generic;
using System.IO;
using Controller;
using Global;
using Menus.MenuElements;
using UnityEngine;
using Utils;
using Utils.UiAnimation;
using View.Handlers;
using View.UiHelpers.Panels;

namespace Menus
{
	public class SaveMenu : MonoSingleton<SaveMenu>
	{
		[SerializeField] private UiTweener uiTweener;
		[SerializeField] private Transform listParent;
		[SerializeField] private SaveButton saveButtonPrefab;
		[SerializeField] private SavePath savePath;

		private List<SaveButton> _saves = new List<SaveButton>();

		public override void Awake()
		{
			base.Awake();
			RefreshListOfSaves();
		}

		private void RefreshListOfSaves()
		{
			// Existing buttons are destroyed first so that rebuilding does not stack a second copy
			// of each entry, and the Unity bool check skips buttons already destroyed elsewhere.
			foreach (var saveButton in _saves)
			{
				if (saveButton)
					Destroy(saveButton.gameObject);
			}
			_saves.Clear();

			var platform = BitCode.Singleton<GameManager>.Instance.Platform;
			foreach (var fileInfo in platform.GetFileList<Model.State.GameState>(platform.SavesDirectory))
			{
				var saveButton = Instantiate(saveButtonPrefab, listParent);
				saveButton.Init(fileInfo);
				_saves.Add(saveButton);
			}
		}

		public void ChooseFile(FileInfo fileInfo)
		{
			savePath.SetPath(fileInfo);
		}
		
		public void Save()
		{
			string fileName = "";
			bool showOverwriteConfirmation = false;

			if (!string.IsNullOrEmpty(savePath.FileName))
			{
				fileName = savePath.FileName;
			}
			//populate name if it's empty
			else if (string.IsNullOrEmpty(fileName))
			{
				// Reached only when the path field gives no name. The key is built from the
				// current mission id, and a null result becomes an empty name.
				fileName = StringsController.Instance.GetStringOrDefault($"Mission.{GameController.Instance.GameState.MissionData.mission}.Name") ?? "";
			}

			// check if there's a save name match
			foreach (SaveButton saveButton in _saves)
			{
				// The match is case-sensitive and ignores the extension, so "Alpha" matches a file
				// Alpha.* but not alpha.*.
				if (fileName.Equals(Path.GetFileNameWithoutExtension(saveButton.FileInfo.Name)))
				{
					showOverwriteConfirmation = true;
					break;
				}
			}

			if (showOverwriteConfirmation)
			{
				MessageHandler.Instance.CreateConfirmationDialog("Ui.Basics.Confirmation", "Ui.Basics.SaveOverwriteMessage", $" {fileName}", () => ConfirmSave(fileName));
			}
			else
			{
				ConfirmSave(fileName);
			}
		}

		private async void ConfirmSave(string fileName)
		{
			bool saveResult = CampaignStateManager.Instance.SaveCurrentGameState(fileName);
			string messageResult = saveResult ? "Ui.Basics.SaveSuccessful" : "Ui.Basics.SaveFailed";
			MessageHandler.Instance.ShowMenuMessage("Ui.Basics.Confirmation", messageResult, "").AddButton("Ui.Basics.Ok", (dialog) =>
			                                                                                {
				                                                                                dialog.PressCloseButton();
				                                                                                // Refreshing after the dialog closes makes a newly
				                                                                                // written file appear as a slot.
				                                                                                this.RefreshListOfSaves();
			                                                                                })
			              // needs to be declared after the buttons to overlay final dialog above them
			              .AddFullscreenRaycastBlocker();
		}

		public void Show()
		{
			RefreshListOfSaves();
			uiTweener.Show();
		}

		public void Hide()
		{
			uiTweener.Hide();
		}
	}
}
