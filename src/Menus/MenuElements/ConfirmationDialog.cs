/*
 * Runs a one-use confirmation dialog. Show animates it in, sets the title, the body and the
 * localized Ok and Cancel labels, and keeps the action to run on confirm. Hide animates it out and
 * destroys it. Confirming only invokes that action and does not hide the dialog, while cancelling
 * hides it.
 */
using System;
using Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;

namespace Menus.MenuElements
{
	public class ConfirmationDialog : MonoBehaviour
	{	
		[SerializeField] private UiTweener uiTweener;
		[SerializeField] private Button confirmButton;
		[SerializeField] private Button cancelButton;
		[SerializeField] private TextMeshProUGUI body;
		[SerializeField] private TextMeshProUGUI title;
		
		private Action _confirmAction;
		
		public void Show(string titleText, string bodyText, Action confirmationAction)
		{
			uiTweener.Show();
			title.text = titleText;
			body.text = bodyText;
			confirmButton.GetComponentInChildren<TextMeshProUGUI>().text = StringsController.Instance.GetStringOrDefault("Ok");
			cancelButton.GetComponentInChildren<TextMeshProUGUI>().text = StringsController.Instance.GetStringOrDefault("Cancel");
			_confirmAction = confirmationAction;
		}

		public void Hide()
		{
			uiTweener.Hide();
			// Cleared so that a confirm press during the one-second wait before destruction
			// invokes nothing.
			_confirmAction = null;
			Destroy(gameObject, 1f);
		}

		public void PressConfirm() => _confirmAction?.Invoke();
		public void PressCancel() => Hide();
	}
}
