/*
 * Defines a tutorial mode that shows the utilities and tutorial panels, the skip button and UI
 * markup. The animal dock appears from TutorialControllerAnimals step 2 onward.
 */
using System;
using Controller;
using Utils;

namespace Lib.InteractionModes {
	[Serializable]
	public class TutorialAnimalInteractionModeIntro : InteractionMode
	{
		public TutorialAnimalInteractionModeIntro()
		{
			utilitiesPanelElementState = ElementState.Enabled;
			tutorialPanelsElementState = ElementState.Enabled;
			skipTutorialButtonElementState = ElementState.Enabled;
			uiMarkupElementState = ElementState.Enabled;
			animalDockElementState = ElementState.Contextual;
				showTierCompletionMessages = false;
		}

		/// <summary>
		/// Each check reads the current step, so the dock becomes visible once the step reaches 2.
		/// For example, step 1 gives false and step 2 gives true.
		/// </summary>
		protected override bool ShouldEnableAnimalDock()
		{
			return MonoSingleton<TutorialControllerAnimals>.Instance.Step >= 2;
		}
	}
}
