/*
 * Rebuilds the list of saves each time the panel opens. Show refreshes first, then plays the show
 * tween. RefreshListOfSaves destroys the previous buttons, then makes one button per save file
 * that the game manager's platform lists.
 */
using System.Collections.Generic;
using BitCode;
using Global;
using Menus.MenuElements;
using Model.State;
using UnityEngine;
using Utils;
using Utils.UiAnimation;

namespace Menus
{
	/// <summary>
	/// Lists the saved games of the current profile, one LoadButton each; pressing a button loads
	/// that save.
	/// </summary>
	public class LoadMenu : MonoSingleton<LoadMenu>
	{
		[SerializeField] private UiTweener uiTweener;
		[SerializeField] private Transform listParent;
		[SerializeField] private LoadButton loadButtonPrefab;

		private readonly List<LoadButton> _loads = new List<LoadButton>();

		private void RefreshListOfSaves()
		{
			foreach (var loadButton in _loads)
			{
				// This check skips buttons that were already destroyed elsewhere, which Unity's
				// null test treats as false.
				if (loadButton)
					Destroy(loadButton.gameObject);
			}
			_loads.Clear();

			var platform = Singleton<GameManager>.Instance ? Singleton<GameManager>.Instance.Platform : null;
			// With no game manager, platform or prefab, the list is left empty rather than
			// failing.
			if (platform == null || loadButtonPrefab == null)
				return;

			var files = platform.GetFileList<GameState>(platform.SavesDirectory);
			if (files == null)
				return;

			foreach (var fileInfo in files)
			{
				var loadButton = Instantiate(loadButtonPrefab, listParent);
				loadButton.Init(fileInfo);
				_loads.Add(loadButton);
			}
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
