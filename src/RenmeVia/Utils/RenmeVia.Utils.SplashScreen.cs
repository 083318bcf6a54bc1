using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.SceneManagement;

namespace RenmeVia.Utils
{
	/// <summary>
	/// Plays the splash cards one after another on one sequence (each fades in, holds, fades out)
	/// and then loads the main menu. Any button press skips the card on screen. Subclasses choose
	/// the cards in their own Start.
	/// </summary>
	public class SplashScreen : MonoBehaviour
	{
		[SerializeField]
		protected CanvasGroup lansator;
		[SerializeField]
		protected CanvasGroup devolver;
		[SerializeField]
		protected CanvasGroup fentatra;
		[SerializeField]
		protected CanvasGroup tfbit;
		[SerializeField]
		protected CanvasGroup ttct;

		[SerializeField]
		protected float fadeDuration = 0.5f;

		protected Sequence _s;

		// Where each card starts and ends on the sequence, for skipping.
		protected float _flStart;
		protected float _flEnd;
		protected float _devStart;
		protected float _devEnd;
		protected float _cwaStart;
		protected float _cwaEnd;
		protected float _ralrerexStart;
		protected float _ralrerexEnd;
		protected float _ttctStart;
		protected float _ttctEnd;
		protected float _headphonesStart;
		protected float _headphonesEnd;

		private float _sequenceLength;

		protected virtual void Start()
		{
			Initialise();
			// The first card gets 2 seconds and the rest 1 second each.
			AppendSplashScreen(lansator, 2f, out _flStart, out _flEnd);
			AppendSplashScreen(devolver, 1f, out _devStart, out _devEnd);
			AppendSplashScreen(fentatra, 1f, out _cwaStart, out _cwaEnd);
			AppendSplashScreen(tfbit, 1f, out _ralrerexStart, out _ralrerexEnd);
			AppendSplashScreen(ttct, 1f, out _ttctStart, out _ttctEnd);

			PlaySequence();
		}

		/// <summary>
		/// Starts an empty sequence and listens for the skip input.
		/// </summary>
		protected void Initialise()
		{
			_s = DOTween.Sequence();
			_sequenceLength = 0f;
			ListenForSkip();
		}

		/// <summary>
		/// Appends one card: hidden at first, faded in, held for holdDuration, faded out. start and
		/// end are the card's span on the sequence. A card that is not set takes no time.
		/// </summary>
		protected void AppendSplashScreen(CanvasGroup card, float holdDuration, out float start, out float end)
		{
			start = _sequenceLength;
			if (card != null)
			{
				card.alpha = 0f;
				_s.Append(card.DOFade(1f, fadeDuration));
				_s.AppendInterval(holdDuration);
				_s.Append(card.DOFade(0f, fadeDuration));
				_sequenceLength += fadeDuration + holdDuration + fadeDuration;
			}

			end = _sequenceLength;
		}

		protected virtual void PlaySequence()
		{
			_s.OnComplete(() => SceneManager.LoadScene("MainMenu", LoadSceneMode.Single));
			_s.Play();
		}

		/// <summary>
		/// Jumps to the end of the card whose span holds the current position.
		/// </summary>
		protected virtual void SkipCurrentSplash(InputControl inputControl)
		{
			var currentPoint = _s.position;
			var spans = new[]
			{
				(_flStart, _flEnd), (_devStart, _devEnd), (_cwaStart, _cwaEnd),
				(_ralrerexStart, _ralrerexEnd), (_ttctStart, _ttctEnd), (_headphonesStart, _headphonesEnd)
			};

			foreach (var (start, end) in spans)
			{
				if (currentPoint > start && currentPoint < end)
				{
					_s.Goto(end, true);
					return;
				}
			}
		}

		/// <summary>
		/// Each press is taken once, then the listener is set again while this screen exists.
		/// </summary>
		private void ListenForSkip()
		{
			InputSystem.onAnyButtonPress.CallOnce(control =>
			{
				if (!this || _s == null)
					return;
				SkipCurrentSplash(control);
				ListenForSkip();
			});
		}
	}
}
