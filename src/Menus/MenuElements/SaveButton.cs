/*
 * Represents one save slot. Init keeps the file info and shows its title-cased name and last-write
 * time, and a press hands that file to the save menu as the chosen target.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using Button = UnityEngine.UI.Button;

namespace Menus.MenuElements
{
	public class SaveButton : MonoBehaviour
	{
		public Button button;
		public TextMeshProUGUI text;
		public TextMeshProUGUI timestamp;
	
		private FileInfo _fileInfo;
		public FileInfo FileInfo => _fileInfo;
	
		public void Init(FileInfo fileInfo)
		{
			_fileInfo = fileInfo;
			text.text = Path.GetFileNameWithoutExtension(fileInfo.Name).ToTitleCase();
			timestamp.text = fileInfo.LastWriteTime.ToString();
		}
	
		public void PressButton()
		{
			SaveMenu.Instance.ChooseFile(_fileInfo);
		}
	}
}
