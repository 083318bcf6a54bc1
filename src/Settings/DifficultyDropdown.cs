/*
 * Fills a dropdown with the names of the difficulty preset assets and, when a preset is chosen,
 * pushes its values into the SettingsUIWidgets under this object's parent. Init builds the options
 * and wires two listeners. SetValue applies the chosen preset, and DropdownChanged records in the
 * player profile that a difficulty was picked. Save and Load move the selected index to and from
 * the profile's difficulty state, and Load applies the preset without firing either listener.
 */
using System.Collections.Generic;
using Controller;
using Settings.Difficulty;
using TMPro;
using UnityEngine;
using Utils;

namespace Settings {
    public class DifficultyDropdown : MonoSingleton<DifficultyDropdown> {
        [SerializeField]
        public List<DifficultySettingsObject> difficultyPresets;
        [SerializeField]
        private TMP_Dropdown settingsDropdown;
        [SerializeField]
        private StringLookup labelText;
        public override void Awake() {
            base.Awake();
            _ = Instance;
        }
        public void Init() {
            SetUpDropdownValues();
            settingsDropdown.onValueChanged.AddListener(SetValue);
            settingsDropdown.onValueChanged.AddListener(DropdownChanged);
        }
        private void SetUpDropdownValues() {
            labelText.UpdateKeyAndRefresh(
                "Ui.MenuContent.DifficultySettings.DifficultyPresetDropdown");
            var labels = new List<string>();
            // Option positions match list positions, so a dropdown value is used directly as an
            // index into difficultyPresets by SetValue and GetCurrentPreset.
            foreach (var preset in difficultyPresets) {
                labels.Add(preset.Name);
            }
            settingsDropdown.ClearOptions();
            settingsDropdown.AddOptions(labels);
            MonoSingleton<StringsController>.Instance.SetUpDropDownFont(settingsDropdown);
        }
        public void Save() {
            Global.CampaignStateManager.Instance
                .PlayerProfileState.difficultyState.presetIndex =
                settingsDropdown.value;
        }
        public void Load() {
            SetUpDropdownValues();
            var presetIndex = Global.CampaignStateManager.Instance
                .PlayerProfileState.difficultyState.presetIndex;
            // Any negative stored index is replaced by preset 1, which needs at least two presets
            // in the list.
            if (presetIndex < 0) {
                presetIndex = 1;
            }
            // Setting the value without notify skips both listeners, so loading never sets
            // hasSelectedDifficulty. SetValue is then called directly to apply the preset to the
            // widgets.
            settingsDropdown.SetValueWithoutNotify(presetIndex);
            SetValue(presetIndex);
        }
        public void SetValue(int value) {
            UpdateFields(difficultyPresets[value]);
        }
        private void DropdownChanged(int value) {
            print("Saving difficulty state".Bold().Cyan());
            Global.CampaignStateManager.Instance
                .PlayerProfileState.difficultyState.hasSelectedDifficulty =
                true;
        }
        public string GetCurrentPreset() {
            // Reads the dropdown's current value, so it reflects a selection even before Save has
            // stored it.
            return difficultyPresets[settingsDropdown.value]
                .localizedNameKey;
        }
        private void UpdateFields(
            DifficultySettingsObject dso) {
            // A preset whose name key contains "custom" in any letter case unlocks every widget,
            // inactive ones included, and leaves their current values alone.
            if (dso.localizedNameKey.ToLower().Contains("custom")) {
                foreach (var widget in transform.parent
                             .GetComponentsInChildren<SettingsUIWidget>(true)) {
                    widget.SetInteractable(true);
                }
            }
            else {
                foreach (var widget in transform.parent
                             .GetComponentsInChildren<SettingsUIWidget>(true)) {
                    // Only widgets whose setting key appears in the preset are changed and locked.
                    // The inner loop stops at the first match, and widgets with no match keep both
                    // their value and their interactable state.
                    foreach (var n in dso.difficultySettings) {
                        if (widget.SettingsInstance.Key.Equals(n.Key)) {
                            switch (widget.SettingsInstance.Type) {
                                case SettingsType.Toggle:
                                    // A toggle is on only when the preset's on field is exactly 1.
                                    // A type that matches neither case keeps its value but is
                                    // still locked below.
                                    widget.SetValue(n.on == 1);
                                    break;
                                case SettingsType.Slider:
                                    widget.SetValue(n.defaultSliderValue);
                                    break;
                            }
                            widget.SetInteractable(false);
                            break;
                        }
                    }
                }
            }
        }
    }
}
