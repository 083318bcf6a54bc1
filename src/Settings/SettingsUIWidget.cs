/*
 * The base component for one setting row. It holds the SettingsInstance, sets the row's label
 * through a StringLookup, and records the original colors of its images and texts so they can be
 * greyed out and restored. Subclasses override the no-op SetValue overloads, SetInteractable,
 * TriggerSave and Enabled for their own value types.
 */
using System.Collections.Generic;
using BitCode;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using View.Handlers;

namespace Settings {
    public class SettingsUIWidget : MonoBehaviour {
        /// <summary>
        /// A save callback type whose parameters are contravariant, so a handler written for a more
        /// general key or value type also fits.
        /// </summary>
        public delegate void SaveSetting<in TKey, in TVal>(TKey key, TVal val);
        [SerializeField]
        protected TextMeshProUGUI settingsLabel;
        protected SettingsInstance settingsInstance;
        public SettingsInstance SettingsInstance => settingsInstance;
        protected Dictionary<Image, Color> originalImageColors;
        protected Dictionary<TextMeshProUGUI, Color> originalTextColors;
        private StringLookup stringLookup;

        public virtual void InitSetting(
            SettingsInstance setting) {
            settingsInstance = setting;
            // The lookup is cached after the first call, so a later InitSetting reuses it.
            if (stringLookup == null) {
                stringLookup = gameObject.GetComponentInChildren<StringLookup>();
            }

            if (settingsLabel == null) {
                // When no label is assigned, the first RTL text under the cached lookup is used.
                settingsLabel = stringLookup.GetComponentInChildren<RTLTextMeshPro>();
            }

            if (settingsLabel != null) {
                // The check is made on Key, but the text shown comes from LocalizedSettingNameKey.
                // A blank or whitespace Key shows "MISSING KEY" instead.
                if (!string.IsNullOrWhiteSpace(settingsInstance.Key)) {
                    // The lookup is replaced by the one on the label itself, and the label field
                    // is then pointed at that lookup's text component.
                    stringLookup = settingsLabel.GetComponent<StringLookup>();
                    if (stringLookup != null) {
                        stringLookup.UpdateKeyAndRefresh(
                            settingsInstance.LocalizedSettingNameKey);
                        settingsLabel = stringLookup.text;
                    }
                    else {
                        Debug.LogError(
                            "SettingsUIWidget: No StringLookup on TMP object");
                    }
                }
                else {
                    Debug.LogError("Key: Missing localization key");
                    settingsLabel.text = "MISSING KEY";
                }
            }
            else {
                Debug.LogError(
                    "SettingsUIWidget: Missing reference to settings label TMP object");
            }
            // Colors are captured last, after the label has been set up.
            RefreshColorDictionary();
        }
        
        protected void RefreshColorDictionary() {
            // Both maps are replaced, not merged, so only the objects present now are captured.
            // GetComponentsInChildren here skips inactive objects.
            originalImageColors = new Dictionary<Image, Color>();
            originalTextColors = new Dictionary<TextMeshProUGUI, Color>();
            var images = GetComponentsInChildren<Image>();
            foreach (var image in images) {
                originalImageColors[image] = image.color;
            }
            var texts = GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var text in texts) {
                originalTextColors[text] = text.color;
            }
        }
        protected void SetColorState(bool interactable) {
            // Every image and text found here must already be in the maps from
            // RefreshColorDictionary, because the indexer is used to read their colors back.
            var images = GetComponentsInChildren<Image>();
            foreach (var image in images) {
                // sorry, this is the only way to not color the checkbox white
                if (!image.sprite.name.ToLower().Contains("check") &&
                    !image.sprite.name.ToLower().Contains("tick") &&
                    !image.sprite.name.ToLower().Contains("outline")) {
                    // Images whose sprite name contains "check", "tick" or "outline" in any letter
                    // case keep their current color. All other images go grey or return to their
                    // captured color.
                    image.color = interactable ? originalImageColors[image] : Color.grey;   
                }
            }

            var texts = GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var text in texts) {
                // All texts are recolored, with no exclusions.
                text.color = interactable ? originalTextColors[text] : Color.grey;
            }
        }

        public virtual void SetInteractable(bool val) {}
        public virtual void SetValue(bool value) {}
        public virtual void SetValue(float value) {}
        public virtual void SetValue(int resolutionIndex) {}
        public virtual void SetValue(Key key) {}
        public virtual void TriggerSave() { }

        public virtual void Enabled() {}

        protected void ShowRestartMissionOnChangeMessage() {
            // Nothing is shown while SettingsHandler reports SettingUp, so values applied during
            // setup do not raise the notice.
            if (Singleton<SettingsHandler>.Instance.SettingUp) {
                return;
            }
            MonoSingleton<MessageHandler>.Instance.ShowMenuMessage("Ui.MenuContent.NoticeTitle",
                    "Ui.MenuContent.RestartMissionOnChange")
                .AddButton("Ui.Basics.Ok", (dialog) => { dialog.PressCloseButton(); })
                .AddFullscreenRaycastBlocker();
        }
    }
}
