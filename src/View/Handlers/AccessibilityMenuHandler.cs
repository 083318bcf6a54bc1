/*
 * Backs a settings menu of three toggles and several debug actions. Each toggle reads a boolean
 * from the player profile's settings state, with false as the default, writes the inverse, then
 * reads it back to set its tick object. OnEnable refreshes all three ticks from the stored values
 * each time the menu is enabled. The other buttons forward to debug utilities, and the back button
 * hides the pause menu and switches to the default interaction mode.
 */
using UnityEngine;
using Utils;

namespace View.Handlers
{
    public class AccessibilityMenuHandler : MonoBehaviour
    {
        [SerializeField] private GameObject consoleEnabledTick;
        [SerializeField] private GameObject siloChainingTick;
        [SerializeField] private GameObject monorailSiloTick;

        private void OnEnable()
        {
            // With a default of false, a setting that was never stored shows as unticked.
            consoleEnabledTick.SetActive( MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("CheatsEnabled", false));
            siloChainingTick.SetActive( MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("RecyclingSiloChaining", false));
            monorailSiloTick.SetActive( MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("RecyclingSiloMonorailRecycling", false));
        }

        public void ToggleDevConsole()
        {
            var savedConsoleValue = MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("CheatsEnabled", false);
            // The stored value, not the tick's current state, decides which way the toggle flips.
            MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.SetBoolSetting("CheatsEnabled", !savedConsoleValue);

            // Reading back after the write keeps the tick matched to what the settings state now
            // holds.
            consoleEnabledTick.SetActive( MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("CheatsEnabled", false));

        }
        
        public void ToggleSiloChaining()
        {
            // This uses the same read, invert and read-back sequence as ToggleDevConsole, under
            // the RecyclingSiloChaining key.
            var savedSiloChainingValue = MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("RecyclingSiloChaining", false);
            MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.SetBoolSetting("RecyclingSiloChaining", !savedSiloChainingValue);

            siloChainingTick.SetActive( MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("RecyclingSiloChaining", false));

        }
        
        public void ToggleSiloMonorailRecycling()
        {
            // This uses the same sequence again, under the RecyclingSiloMonorailRecycling key.
            var savedMonorailSiloValue = MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("RecyclingSiloMonorailRecycling", false);
            MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.SetBoolSetting("RecyclingSiloMonorailRecycling", !savedMonorailSiloValue);

            monorailSiloTick.SetActive( MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetBoolSetting("RecyclingSiloMonorailRecycling", false));

        }

        /// <summary>
        /// These buttons call the debug utilities directly with no arguments, except GiveCurrency,
        /// which passes a fixed 1000.
        /// </summary>
        public void RecycleAllBuildings()
        {
            Lib.Debug.DebugUtils.RecycleAll();
        }

        public void EndLevel()
        {
            Lib.Debug.DebugUtils.WinLevel();
        }
        
        public void GiveCurrency()
        {
            Lib.Debug.DebugUtils.ChangeMoney(1000);
        }

        public void UnlockAllBuildings()
        {
            Lib.Debug.DebugUtils.UnlockAllBuildings();
        }

        public void PressBackButton()
        {
            Menus.PauseMenu.Instance.Hide();
            Controller.GameController.Instance.ChangeInteractionMode<Lib.InteractionModes.DefaultInteractionMode>();
        }
        }
}
