/*
 * Keeps a RectTransform's anchors matched to the device safe area. Each anchor is a safe-area
 * pixel corner divided by the canvas pixel size, computed in Awake and again whenever Update finds
 * Screen.safeArea differing from the cached rect. A Canvas must sit on the same GameObject,
 * because ApplySafeArea reads its pixelRect.
 */
using UnityEngine;

namespace RenmeVia.UI
{
	public class SafeArea : MonoBehaviour
	{
		[SerializeField]
		private RectTransform safeAreaTransform;

		private Canvas canvas;

		private Rect currentSafeArea;
		private ScreenOrientation currentOrientation;

		private void Awake()
		{
			canvas = GetComponent<Canvas>();
			
			currentOrientation = Screen.orientation;
			currentSafeArea = Screen.safeArea;
			ApplySafeArea();
		}

		private void Update()
		{
			// Orientation is cached but never triggers a reapply on its own; only a change in the
			// safe-area rect does.
			if(Screen.orientation != currentOrientation)
			{
				currentOrientation = Screen.orientation;
			}
			
			if (Screen.safeArea != currentSafeArea)
			{
				SafeAreaChanged();
			}
		}

		private void SafeAreaChanged()
		{
			currentSafeArea = Screen.safeArea;
			ApplySafeArea();
		}

		private void ApplySafeArea()
		{
			var safeArea = Screen.safeArea;
			// Example: a 1080×2400 canvas with safe area x 0, y 80, size 1080×2240 gives anchorMin
			// (0, 80/2400 ≈ 0.033) and anchorMax (1, 2320/2400 ≈ 0.967).
			var anchorMin = safeArea.position;
			var anchorMax = safeArea.position + safeArea.size;
			var pixelRect = canvas.pixelRect;
			
			anchorMin.x /= pixelRect.width;
			anchorMin.y /= pixelRect.height;
			anchorMax.x /= pixelRect.width;
			anchorMax.y /= pixelRect.height;
			
			safeAreaTransform.anchorMin = anchorMin;
			safeAreaTransform.anchorMax = anchorMax;
		}
	}
}
