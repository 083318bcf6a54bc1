/*
 * Defines a mode that enables only the screenshot mode element on top of the base defaults.
 */
namespace Lib.InteractionModes {
	public class ScreenshotModeInteractionMode : InteractionMode
	{
		public ScreenshotModeInteractionMode()
		{
			screenshotModeElementState = ElementState.Enabled;
		}
	}
}
