/*
 * Defines a mode that shows the debug menu and goal panel and leaves all other base defaults in
 * place.
 */
namespace Lib.InteractionModes {
	public class DebugMenuInteractionMode : InteractionMode
	{
		public DebugMenuInteractionMode()
		{
			debugMenuElementState = ElementState.Enabled;
			goalPanelElementState = ElementState.Enabled;
		}
	}
}
