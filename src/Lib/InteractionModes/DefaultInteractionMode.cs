/*
 * Defines the normal play mode, which shows most gameplay panels. The climate panel alone is
 * Contextual, so it is shown only once the research centre exists on the TemperateRiver mission.
 */
using Controller;
using Model;
using Utils;

namespace Lib.InteractionModes {
	[System.Serializable]
	public class DefaultInteractionMode : InteractionMode
	{
		public DefaultInteractionMode()
		{
			buildingBarElementState = ElementState.Enabled;
			powerVisibilityElementState = ElementState.Enabled;
			goalPanelElementState = ElementState.Enabled;
			// Contextual makes ClimatePanelEnabled call the override below each time it is asked,
			// instead of returning a fixed value.
			climatePanelElementState = ElementState.Contextual;
			utilitiesPanelElementState = ElementState.Enabled;
			uiMarkupElementState = ElementState.Enabled;
			animalDockElementState = ElementState.Enabled;
			notificationElementState = ElementState.Enabled;
		}
		
		/// <summary>
		/// This returns false only when the mission is TemperateRiver and no research centre has
		/// been placed yet. For example, on TemperateRiver before placement the result is false ||
		/// false, which is false. After placement, or on any other mission, it is true.
		/// </summary>
		protected override bool ShouldEnableClimatePanelContextual()
		{
			return MonoSingleton<GameController>.Instance.Mission != Mission.TemperateRiver || MonoSingleton<GameController>.Instance.GameState.hasResearchCenterBeenPlaced;
		}
		
	}
}
