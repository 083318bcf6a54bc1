/*
 * Defines a tutorial mode that shows the utilities, tutorial, goal and UI markup panels and the
 * skip tutorial button, with tier completion messages off.
 */
using System;

namespace Lib.InteractionModes {
	[Serializable]
	public class TutorialAnimalInteractionModeGoal : InteractionMode
	{
		public TutorialAnimalInteractionModeGoal()
		{
			utilitiesPanelElementState = ElementState.Enabled;
			tutorialPanelsElementState = ElementState.Enabled;
			skipTutorialButtonElementState = ElementState.Enabled;
			uiMarkupElementState = ElementState.Enabled;
			goalPanelElementState = ElementState.Enabled;
			showTierCompletionMessages = false;
		}
	}
}
