/*
 * Defines the touch mode for placing buildings. It shows touch controls and UI markup and keeps
 * the hover popup visible. The goal, climate and tutorial panels are Contextual and follow
 * tutorial progress and region. At tutorial step 7, placement is blocked but selection stays
 * allowed.
 */
using System;
using Controller;
using Utils;

namespace Lib.InteractionModes {
	[Serializable]
	public class TouchPlaceBuildingInteractionMode : InteractionMode
	{
		public override bool HideHoverPopup => false;

		public TouchPlaceBuildingInteractionMode()
		{
			goalPanelElementState = ElementState.Contextual;
			climatePanelElementState = ElementState.Contextual;
			touchControlsElementState = ElementState.Enabled;
			tutorialPanelsElementState = ElementState.Contextual;
			uiMarkupElementState = ElementState.Enabled;

			// The tutorial step is read only once, when the mode is constructed. If the step
			// changes later, this instance keeps whatever placement state it started with. At any
			// other step, or with no tutorial running, placement and selection stay at the base
			// default of allowed.
			if(MonoSingleton<TutorialController>.Instance.TutorialInProgress && MonoSingleton<TutorialController>.Instance.Step == 7)
			{
				SetBuildingPlacementState(false, true);
			}
		}

		protected override bool ShouldEnableClimatePanelContextual()
		{
			return MonoSingleton<GameController>.Instance.Region != Model.Region.Temperate || MonoSingleton<GameController>.Instance.GameState.hasResearchCenterBeenPlaced;
		}

		protected override bool ShouldEnableGoalPanelContextual()
		{
			return !(MonoSingleton<TutorialController>.Instance.TutorialInProgress && MonoSingleton<TutorialController>.Instance.Step < 8);
		}

		/// <summary>
		/// Tutorial panels are shown only while a tutorial is in progress, whatever the step.
		/// </summary>
		protected override bool ShouldEnableTutorialPanelContextual()
		{
			if(MonoSingleton<TutorialController>.Instance.TutorialInProgress)
			{
				return true;
			}
			return false;
		}
	}
}
