/*
 * Plays the captured timelapse textures back in a UI image, moving a slider forward one frame
 * every `speed` seconds. Show stops capture, animates the panel in and restarts playback. Frames
 * shown automatically and frames picked by hand both go through ScrubberValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;

namespace Utils.Timelapse
{
	public class TimelapseInterface : MonoSingleton<TimelapseInterface>
	{
		[SerializeField] private Slider  scrubber;
		[SerializeField] private Image display;
		[SerializeField] private bool currentlyPlaying;

		[SerializeField] private float speed;

		[SerializeField] private UiTweener uiTweener;


		private float _timer;

		// Start is called before the first frame update
		void Start()
		{
			display.sprite =
				Sprite.Create(new Texture2D(1, 1), new Rect(0.0f, 0.0f, 1, 1), Vector2.zero);
		}


		public void RestartPlaying(float startDelay)
		{
			scrubber.value = 0;
			currentlyPlaying = true;
			scrubber.wholeNumbers = true;
			scrubber.minValue = 0;
			// The maximum equals Count, one past the last index, so with 10 shots the slider can
			// reach 10. That value is dropped in ScrubberValueChanged, and the last frame stays on
			// screen.
			scrubber.maxValue = Timelapser.Instance.TimelapseShots.Count;

			// With speed 0.2 and the delay of 1 passed by Show, the first frame advance comes
			// after 1.2 seconds.
			_timer = speed + startDelay;
		}

		public void StopPlaying()
		{
			currentlyPlaying = false;
		}

		public void Show()
		{
			Timelapser.Instance.StopTimelapse();
			
			uiTweener.Show();
			RestartPlaying(1);
		}

		public void Hide()
		{
			StopPlaying();
			uiTweener.Hide(false, false);
		}

		// Update is called once per frame
		void Update()
		{
			if (currentlyPlaying)
			{
				_timer -= Time.deltaTime;
				if (_timer < 0)
				{
					_timer = speed;
					// This does not fire the slider's change listeners. The frame is then shown
					// with manual set to false, so playback keeps going.
					scrubber.SetValueWithoutNotify(scrubber.value + 1);
					ScrubberValueChanged(false);
				}
			}
		}

		public void ScrubberValueChanged(bool manual)
		{
			var val = Mathf.RoundToInt(scrubber.value);

			if (val < 0)
			{
				return;
			}
			if (val >= Timelapser.Instance.TimelapseShots.Count)
			{
				return;
			}

			// Touching the slider by hand stops autoplay.
			if (manual)
			{
				StopPlaying();
			}

			Texture2D texture = Timelapser.Instance.TimelapseShots[val];

			Sprite sprite = Sprite.Create(
				texture,
				new Rect(0.0f, 0.0f, texture.width, texture.height),
				new Vector2(0.5f, 0.5f));

			display.sprite = sprite;
		}
	}
}
