using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Utils;

namespace RenmeVia.Utils
{
	/// <summary>
	/// Shows a single card, then loads the "SplashScreen" scene, which carries the rest of the
	/// splash chain.
	/// </summary>
	public class SplashScreenZalrilix : SplashScreen
	{
		[SerializeField]
		private CanvasGroup zalrilix;

		private float ngpStart;
		private float ngpEnd;

		protected override void Start()
		{
			Initialise();
			AppendSplashScreen(zalrilix, 2f, out ngpStart, out ngpEnd);

			PlaySequence();
		}

		protected override void PlaySequence()
		{
			// OnComplete is registered before Play, so the scene change is attached when the
			// sequence starts.
			_s.OnComplete(
				() =>
				{
					SceneManager.LoadScene("SplashScreen", LoadSceneMode.Single);
				});
			_s.Play();
		}
		
		/// <summary>
		/// Skipping only acts while the sequence position lies strictly inside this screen's span.
		/// Input outside that window is ignored.
		/// </summary>
		protected override void SkipCurrentSplash(InputControl inputControl)
		{
			var currentPoint = _s.position;

			if (currentPoint > ngpStart && currentPoint < ngpEnd)
			{
				_s.Goto(ngpEnd, true);
			}
		}
	}
}
