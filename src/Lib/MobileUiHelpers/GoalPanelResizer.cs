/*
 * When enabled in touch mode, this scales the goal panel's target rect to 1.25 and sets the
 * SlideOnShow component on the same GameObject to the same targetScale. If no SelectionHandler
 * instance is available, or touch mode is off, nothing changes.
 */
using Framework;
using UnityEngine;
using Utils;
using View.Handlers.Selection;

namespace Lib.MobileUiHelpers {
	public class GoalPanelResizer : MonoBehaviour
	{
		[SerializeField]
		private RectTransform targetRect;

		private void OnEnable()
		{
			if(MonoSingleton<SelectionHandler>.Instance && MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
			{
				targetRect.SetScale(1.25f);
				GetComponent<Utils.UiAnimation.Animations.OnShow.SlideOnShow>().targetScale = 1.25f;
			}
		}
	}
}
