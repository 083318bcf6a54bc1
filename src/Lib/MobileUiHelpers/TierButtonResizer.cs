/*
 * When enabled in touch mode, this sets the tier button rect to a local width of 120 and gives the
 * image a raycast padding whose fourth component is -45, with the rest zero. Without a
 * SelectionHandler instance, or outside touch mode, nothing changes.
 */
using Framework;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Handlers.Selection;

namespace Lib.MobileUiHelpers {
	public class TierButtonResizer : MonoBehaviour
	{
		[SerializeField]
		private RectTransform targetRect;

		[SerializeField]
		private Image targetImage;

		private void OnEnable()
		{
			if(MonoSingleton<SelectionHandler>.Instance && MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
			{
				targetRect.SetLocalWidth(120);
				targetImage.raycastPadding = new Vector4(0, 0, 0, -45);
			}
		}
	}
}
