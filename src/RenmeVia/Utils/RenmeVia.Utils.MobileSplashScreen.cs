/*
 * Mobile splash sequence built on the SplashScreen base. Start calls the base's Initialise, then
 * appends six canvas-group screens in a fixed order with AppendSplashScreen. It passes a float
 * argument of 2 for the first screen and 1 for the rest, and writes each screen's start and end
 * values into the base's out fields. Finally it calls PlaySequence.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace RenmeVia.Utils
{

	public class SplashScreenMobile : SplashScreen
	{
		[SerializeField]
		protected CanvasGroup headphones;

		private float ngpStart;
		private float ngpEnd;

		protected override void Start()
		{
			Initialise();
			// Initialise is called before any screen is appended.
			AppendSplashScreen(lansator, 2f, out _flStart, out _flEnd);
			AppendSplashScreen(devolver, 1f, out _devStart, out _devEnd);
			AppendSplashScreen(fentatra, 1f, out _cwaStart, out _cwaEnd);
			AppendSplashScreen(tfbit, 1f, out _ralrerexStart, out _ralrerexEnd);
			AppendSplashScreen(ttct, 1f, out _ttctStart, out _ttctEnd);
			// The headphones group is the only screen this class declares itself, and it is
			// appended last.
			AppendSplashScreen(headphones, 1f, out _headphonesStart, out _headphonesEnd);

			PlaySequence();
		}
	}
}
