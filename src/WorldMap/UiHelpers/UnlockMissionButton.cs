/*
 * Represents one prerequisite mission in the mission info popup's requirement list. Populate
 * colours it orange if that mission is already unlocked and grey otherwise. It makes the button
 * clickable only when the world map reports the mission as interactable. Clicking asks the planet
 * controller to select that mission.
 */
using Model;
using Utils;
using UnityEngine;
using UnityEngine.UI;
using View.UiHelpers;

namespace WorldMap.UiHelpers
{
    public class UnlockMissionButton : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private StringLookup labelStringLookup;
        [SerializeField] private Color buttonOrangeColour;
        [SerializeField] private Color buttonGreyColour;

        private Mission mission;
        private bool unlocked;

        public void Populate(Mission mission)
        {
            this.mission = mission;
            unlocked = MonoSingleton<Global.CampaignStateManager>
                .Instance.PlayerProfileState
                .metaProgressState
                .unlockedMissions.Contains(mission);

            // The label's font is set up before the text refreshes, but only if a FontLookup is on
            // the label.
            var fontLookup = labelStringLookup.GetComponent<FontLookup>();
            if (fontLookup != null)
            {
                fontLookup.InitBaseFontType();
            }
            
            labelStringLookup.UpdateKeyAndRefresh($"Mission.{mission.ToString()}.Name");

            button.GetComponent<Image>().color = unlocked ? buttonOrangeColour : buttonGreyColour;
            var wmMission = MonoSingleton<WorldMapSelectionHandler>.Instance.GetWorldMapMission(mission);
            // A mission the world map cannot find leaves the button disabled.
            button.interactable = wmMission?.isInteractable ?? false;
        }

        public void OnButtonClicked()
        {
            // Repeats the interactable check, so a disabled button does nothing even if this
            // handler is called directly.
            if (!button.interactable) { return; }
            var wmMission = MonoSingleton<WorldMapSelectionHandler>.Instance.GetWorldMapMission(mission);
            MonoSingleton<PlanetController>.Instance.SelectMission(wmMission);
        }
    }
}
