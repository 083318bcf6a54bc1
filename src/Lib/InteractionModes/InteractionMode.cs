/*
 * Describes which UI elements and controls are active in one interaction mode. Each element has a
 * three-way ElementState. Its public XEnabled method returns true for Enabled and false for
 * Disabled, and for Contextual it calls a protected virtual hook. The base hooks throw
 * NotImplementedException, so a subclass that sets an element to Contextual must also override
 * that element's hook. Subclass constructors set the states and flags. Building placement and
 * selection are stored privately and can only be changed through SetBuildingPlacementState.
 */
using System;
using Controller;
using UnityEngine;
using Utils;
using View.Handlers.Selection;

namespace Lib.InteractionModes {
	[Serializable]
	public abstract class InteractionMode
	{
		/// <summary>
		/// Disabled is the first member, so it is the zero value. Any ElementState field without an
		/// initializer therefore starts as Disabled.
		/// </summary>
		protected enum ElementState
		{
			Disabled,
			Enabled,
			Contextual
		}

		/// <summary>
		/// These fields are serialized by Unity. Every element has its own matching public XEnabled
		/// method further down.
		/// </summary>
		[SerializeField]
		protected ElementState buildingBarElementState;

		[SerializeField]
		protected ElementState goalPanelElementState;

		[SerializeField]
		protected ElementState climatePanelElementState;

		[SerializeField]
		protected ElementState powerVisibilityElementState;

		[SerializeField]
		protected ElementState earlyRecyclingPanelElementState;

		[SerializeField]
		protected ElementState utilitiesPanelElementState;

		[SerializeField]
		protected ElementState tutorialPanelsElementState;

		[SerializeField]
		protected ElementState skipTutorialButtonElementState;

		[SerializeField]
		protected ElementState infoPanelElementState;

		[SerializeField]
		protected ElementState touchControlsElementState;

		[SerializeField]
		protected ElementState pauseMenuElementState;

		[SerializeField]
		protected ElementState difficultySelectPanelElementState;

		[SerializeField]
		protected ElementState seedbankUiElementState;

		[SerializeField]
		protected ElementState handbookElementState;

		[SerializeField]
		protected ElementState screenshotModeElementState;

		[SerializeField]
		protected ElementState debugMenuElementState;

		/// <summary>
		/// Camera and main lighting are the only elements that start Enabled. A mode has to set
		/// them to Disabled explicitly to turn them off, as the cutscene mode does.
		/// </summary>
		[SerializeField]
		protected ElementState cameraElementState = ElementState.Enabled;

		[SerializeField]
		protected ElementState mainLightingElementState = ElementState.Enabled;

		[SerializeField]
		protected ElementState uiMarkupElementState;

		[SerializeField]
		protected ElementState animalDockElementState;

		[SerializeField]
		protected ElementState notificationElementState;
		
		/// <summary>
		/// Tier completion messages are shown unless a mode turns them off. The other two flags
		/// default to false.
		/// </summary>
		public bool showTierCompletionMessages = true;
		public bool restrictPlacementToCenter;
		public bool disableCameraControls;

		/// <summary>
		/// Both flags start false, so placement and selection are allowed until
		/// SetBuildingPlacementState is called.
		/// </summary>
		private bool _disableBuildingPlacement;
		private bool _disableBuildingSelection;
		
		public bool DisableBuildingPlacement => _disableBuildingPlacement;
		public bool DisableBuildingSelection => _disableBuildingSelection;

		/// <summary>
		/// Defaults to false. The cutscene and difficulty select modes override it to true.
		/// </summary>
		public virtual bool ControlCameraCenterPoint => false;

		/// <summary>
		/// Defaults to true. TouchPlaceBuildingInteractionMode overrides it to false.
		/// </summary>
		public virtual bool HideHoverPopup => true;

		/// <summary>
		/// The arguments describe what is allowed, but they are stored inverted as disable flags.
		/// selectionEnabled defaults to true, so SetBuildingPlacementState(false) blocks placement
		/// but keeps selection, while SetBuildingPlacementState(false, false) blocks both.
		/// </summary>
		public void SetBuildingPlacementState(bool placementEnabled, bool selectionEnabled = true)
		{
			_disableBuildingPlacement = !placementEnabled;
			_disableBuildingSelection = !selectionEnabled;
		}

		/// <summary>
		/// Each hook is called only when its element's state is Contextual. Here in the base class,
		/// that call throws NotImplementedException.
		/// </summary>
		protected virtual bool ShouldEnableBuildingBarContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableGoalPanelContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableClimatePanelContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnablePowersPanelContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableEarlyRecyclingPanelContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableUtilitiesPanelContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableTutorialPanelContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableSkipTutorialButtonContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableInfoPanelContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableTouchControlsContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnablePauseMenuContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableDifficultySelectPanelContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableSeedbankUiContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableHandbookContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableCameraContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableScreenshotModePanelContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableDebugMenuContextual()
		{
			throw new NotImplementedException();
		}
		protected virtual bool ShouldEnableMainLightingContextual()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableUiMarkupContextual()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The animal dock and notifications hooks have no "Contextual" suffix, but they play the
		/// same role for animalDockElementState and notificationElementState.
		/// </summary>
		protected virtual bool ShouldEnableAnimalDock()
		{
			throw new NotImplementedException();
		}

		protected virtual bool ShouldEnableNotifications()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Every XEnabled method below follows this pattern. Contextual defers to the hook, which
		/// runs again on every call, so the answer can change while the mode stays active.
		/// Otherwise, Enabled gives true and Disabled gives false.
		/// </summary>
		public bool BuildingBarEnabled()
		{
			if(buildingBarElementState == ElementState.Contextual)
			{
				return ShouldEnableBuildingBarContextual();
			}

			return buildingBarElementState == ElementState.Enabled;
		}

		public bool GoalPanelEnabled()
		{
			if(goalPanelElementState == ElementState.Contextual)
			{
				return ShouldEnableGoalPanelContextual();
			}

			return goalPanelElementState == ElementState.Enabled;
		}
		
		public bool ClimatePanelEnabled()
		{
			if(climatePanelElementState == ElementState.Contextual)
			{
				return ShouldEnableClimatePanelContextual();
			}

			return climatePanelElementState == ElementState.Enabled;
		}

		/// <summary>
		/// Reads powerVisibilityElementState, not a field named after the powers panel.
		/// </summary>
		public bool PowersPanelEnabled()
		{
			if(powerVisibilityElementState == ElementState.Contextual)
			{
				return ShouldEnablePowersPanelContextual();
			}

			return powerVisibilityElementState == ElementState.Enabled;
		}

		public bool EarlyRecyclingPanelEnabled()
		{
			if(earlyRecyclingPanelElementState == ElementState.Contextual)
			{
				return ShouldEnableEarlyRecyclingPanelContextual();
			}

			return earlyRecyclingPanelElementState == ElementState.Enabled;
		}
		
		public bool UtilitiesPanelEnabled()
		{
			if(utilitiesPanelElementState == ElementState.Contextual)
			{
				return ShouldEnableUtilitiesPanelContextual();
			}

			return utilitiesPanelElementState == ElementState.Enabled;
		}

		public bool TutorialPanelEnabled()
		{
			if(tutorialPanelsElementState == ElementState.Contextual)
			{
				return ShouldEnableTutorialPanelContextual();
			}

			return tutorialPanelsElementState == ElementState.Enabled;
		}

		public bool SkipTutorialButtonEnabled()
		{
			if(skipTutorialButtonElementState == ElementState.Contextual)
			{
				return ShouldEnableSkipTutorialButtonContextual();
			}

			return skipTutorialButtonElementState == ElementState.Enabled;
		}

		/// <summary>
		/// Reads infoPanelElementState and its hook, despite the "Touch" prefix in the method name.
		/// </summary>
		public bool TouchInfoPanelEnabled()
		{
			if(infoPanelElementState == ElementState.Contextual)
			{
				return ShouldEnableInfoPanelContextual();
			}

			return infoPanelElementState == ElementState.Enabled;
		}

		public bool TouchControlsEnabled()
		{
			if(touchControlsElementState == ElementState.Contextual)
			{
				return ShouldEnableTouchControlsContextual();
			}

			return touchControlsElementState == ElementState.Enabled;
		}

		public bool PauseMenuEnabled()
		{
			if(pauseMenuElementState == ElementState.Contextual)
			{
				return ShouldEnablePauseMenuContextual();
			}

			return pauseMenuElementState == ElementState.Enabled;
		}

		/// <summary>
		/// Reads difficultySelectPanelElementState.
		/// </summary>
		public bool DifficultySelectMenuEnabled()
		{
			if(difficultySelectPanelElementState == ElementState.Contextual)
			{
				return ShouldEnableDifficultySelectPanelContextual();
			}

			return difficultySelectPanelElementState == ElementState.Enabled;
		}

		public bool SeedbankUiEnabled()
		{
			if(seedbankUiElementState == ElementState.Contextual)
			{
				return ShouldEnableSeedbankUiContextual();
			}

			return seedbankUiElementState == ElementState.Enabled;
		}

		public bool HandbookEnabled()
		{
			if(handbookElementState == ElementState.Contextual)
			{
				return ShouldEnableHandbookContextual();
			}

			return handbookElementState == ElementState.Enabled;
		}

		public bool CameraEnabled()
		{
			if(cameraElementState == ElementState.Contextual)
			{
				return ShouldEnableCameraContextual();
			}

			return cameraElementState == ElementState.Enabled;
		}

		/// <summary>
		/// Reads screenshotModeElementState.
		/// </summary>
		public bool ScreenshotModePanelEnabled()
		{
			if(screenshotModeElementState == ElementState.Contextual)
			{
				return ShouldEnableScreenshotModePanelContextual();
			}

			return screenshotModeElementState == ElementState.Enabled;
		}

		public bool DebugMenuEnabled()
		{
			if(debugMenuElementState == ElementState.Contextual)
			{
				return ShouldEnableDebugMenuContextual();
			}

			return debugMenuElementState == ElementState.Enabled;
		}

		public bool MainLightingEnabled()
		{
			if(mainLightingElementState == ElementState.Contextual)
			{
				return ShouldEnableMainLightingContextual();
			}

			return mainLightingElementState == ElementState.Enabled;
		}

		public bool UiMarkupEnabled()
		{
			if(uiMarkupElementState == ElementState.Contextual)
			{
				return ShouldEnableUiMarkupContextual();
			}

			return uiMarkupElementState == ElementState.Enabled;
		}

		public bool AnimalDockEnabled()
		{
			if(animalDockElementState == ElementState.Contextual)
			{
				return ShouldEnableAnimalDock();
			}

			return animalDockElementState == ElementState.Enabled;
		}
		
		public bool NotificationsEnabled()
		{
			if(notificationElementState == ElementState.Contextual)
			{
				return ShouldEnableNotifications();
			}

			return notificationElementState == ElementState.Enabled;
		}
	}
}
