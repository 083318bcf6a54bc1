/*
 * Shows and rebinds one keyboard key stored in the player profile's settings state. Clicking the
 * button marks a remap as in progress, registers this widget with SettingsHandler as the one being
 * rebound, and opens a dialog that can be cancelled. AssignKey then turns a control name into a
 * Key, closes the dialog and stores the key through SetValue. SetValue writes the profile at once,
 * which is why TriggerSave does nothing.
 */
using System;
using View.UiHelpers.Panels;
using System.Text.RegularExpressions;
using BitCode;
using Framework;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using View.Handlers;
namespace Settings {
    public class KeyMapSetting : SettingsUIWidget {
        [SerializeField]
        private Button settingsButton;
        [SerializeField]
        private TextMeshProUGUI keySetting;

        private FlexibleTextDialog _rebindMessage;
        
        public FlexibleTextDialog RebindMessage => _rebindMessage;

        public override void InitSetting(
            SettingsInstance setting) {
            base.InitSetting(setting);
            // The label is set to the raw localization key held by the setting, after the base
            // class has set up its string lookup.
            settingsLabel.text = settingsInstance.LocalizedSettingNameKey;
            var keySetting = Utils.MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState
                .GetKeySetting(settingsInstance.Key);
            // Key.None shows as empty text. Any other key shows the current keyboard's display
            // name for it.
            this.keySetting.text = keySetting == Key.None
                ? string.Empty
                : Keyboard.current[keySetting].displayName;
            settingsButton.onClick.AddListener(
                () => {
                    ControlsHandler.IsRemappingControl = true;
                    Singleton<SettingsHandler>
                        .Instance.keyCurrentlyRebinding = this;
                    _rebindMessage = Utils.MonoSingleton<View.Handlers.MessageHandler>.Instance.ShowMenuMessage(
                            "Ui.MenuContent.KeyRebindTitle",
                            "Ui.MenuContent.KetRebindBody",
                            Utils.MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(
                                settingsInstance
                                    .LocalizedSettingNameKey))
                        .AddButton("Ui.Basics.Cancel",
                            (dialog) => { dialog.PressCloseButton(); })
                        .AddFullscreenRaycastBlocker();
                });
        }

        public override void SetValue(Key newKey) {
            base.SetValue(newKey);
            Utils.MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState.SetKeySetting(
                settingsInstance.Key,
                newKey);
            // Clearing to Key.None empties the text and skips the MakeClashingKeysNull call that a
            // real key triggers.
            if (newKey == Key.None) {
                keySetting.text = string.Empty;
            }
            else {
                keySetting.text = Keyboard.current[newKey].displayName;
                Singleton<SettingsHandler>.Instance
                    .MakeClashingKeysNull(this);
            }
        }

        public void ResetToDefault() {
            // Going through SetValue means a reset also stores the default in the profile and runs
            // the same clash call as a manual rebind.
            SetValue(Utils.MonoSingleton<Global.CampaignStateManager>.Instance.PlayerProfileState.settingsState
                .GetDefaultKeySetting(
                    settingsInstance.Key));
        }

        public override void TriggerSave() { }

        public bool AssignKey(string newControl) {
            // Bare digit strings are prefixed so they parse as Key names. "5" becomes "Digit5" and
            // parses. "12" becomes "Digit12", which does not parse, so false is returned and the
            // dialog stays open.
            var rx = new Regex("^[0-9]+$");
            if (rx.IsMatch(newControl)) {
                newControl = "Digit" + newControl;
            }
            // The parse ignores case, so "space" and "Space" give the same Key.
            if (Enum.TryParse(newControl, true, out Key key)) {
                if (_rebindMessage) {
                    _rebindMessage.PressCloseButton();

                    // The remap flag stays set for 0.1 seconds after the dialog closes rather than
                    // being cleared at once.
                    CoroutineUtils.AfterSecondsRoutine(
                        0.1f, () => {
                            ControlsHandler.IsRemappingControl = false;
                        });
                }

                Debug.Log(key);
                // Escape closes the dialog and is reported as handled, but the existing binding is
                // left unchanged.
                if (key == Key.Escape) {
                    return true;
                } // error stop out, don't allow to be changed

                SetValue(key);
                return true;
            }
            return false;
        }
    }
}
