using UnityEngine;
using Utils;
using Utils.UiAnimation;

namespace Menus
{
	/// <summary>
	/// The credits panel, opened from the pause menu and closed by its own button.
	/// </summary>
	public class CreditsMenu : MonoSingleton<CreditsMenu>
	{
		[SerializeField] private UiTweener uiTweener;

		public void Show()
		{
			uiTweener.Show();
		}

		public void Hide()
		{
			uiTweener.Hide();
		}
	}
}
