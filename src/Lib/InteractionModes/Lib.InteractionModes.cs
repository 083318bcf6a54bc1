/*
 * Two tutorial interaction modes that set, in their constructors, which UI elements the base
 * InteractionMode enables or leaves contextual. Contextual elements are resolved by overrides that
 * compare the current step of the matching tutorial controller singleton against a threshold.
 */
using System;
using System.Runtime.CompilerServices;
using Controller;
using Global;
using UnityEngine;
using Utils;

namespace Lib.InteractionModes
{
	[Serializable]
	public class TutorialClimateInteractionMode : InteractionMode
	{
		public TutorialClimateInteractionMode()
		{
			buildingBarElementState = ElementState.Contextual;
			utilitiesPanelElementState = ElementState.Enabled;
			tutorialPanelsElementState = ElementState.Enabled;
			skipTutorialButtonElementState = ElementState.Enabled;
			climatePanelElementState = ElementState.Contextual;
			uiMarkupElementState = ElementState.Enabled;
			showTierCompletionMessages = false;
		}

		protected override bool ShouldEnableBuildingBarContextual()
		{
			return MonoSingleton<TutorialControllerClimate>.Instance.Step >= 4;
		}

		protected override bool ShouldEnableClimatePanelContextual()
		{
			// The climate panel turns on from step 2, two steps before the building bar at step 4.
			return MonoSingleton<TutorialControllerClimate>.Instance.Step >= 2;
		}
	}
	[Serializable]
	public class TutorialInteractionMode : InteractionMode
	{
		/// <summary>
		/// Always true in this mode, so the camera center point stays under this mode's control.
		/// </summary>
		public override bool ControlCameraCenterPoint
		{
			get
			{
				return true;
			}
		}

		public TutorialInteractionMode()
		{
			buildingBarElementState = ElementState.Contextual;
			goalPanelElementState = ElementState.Contextual;
			utilitiesPanelElementState = ElementState.Enabled;
			tutorialPanelsElementState = ElementState.Enabled;
			skipTutorialButtonElementState = ElementState.Contextual;
			uiMarkupElementState = ElementState.Enabled;
			showTierCompletionMessages = false;
		}

		protected override bool ShouldEnableGoalPanelContextual()
		{
			// The goal panel appears from step 8, after the building bar at step 5.
			return MonoSingleton<TutorialController>.Instance.Step >= 8;
		}

		protected override bool ShouldEnableBuildingBarContextual()
		{
			return MonoSingleton<TutorialController>.Instance.Step >= 5;
		}

		protected override bool ShouldEnableSkipTutorialButtonContextual()
		{
			// In the editor the skip button is always shown; in a build it appears only once the
			// player profile records the tutorial as played.
			if (Application.isEditor)
			{
				return true;
			}
			return MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.hasPlayedTutorial;
		}
	}
}
