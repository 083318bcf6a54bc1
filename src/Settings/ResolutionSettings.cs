/*
 * A carousel widget that steps through SettingsHandler's screen resolutions with left and right
 * buttons. It shows the current choice as "widthxheight" and reports it through the
 * SaveSettingResolutionIndex delegate. Button presses and InitSetting mark the widget dirty while
 * SetValue does not, and TriggerSave invokes the delegate only while dirty, then clears the flag.
 */
using System;
using BitCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Settings {
    public class ResolutionSettings : SettingsUIWidget {
        /// <summary>
        /// Receives the setting key together with the chosen resolution and its index. When it is
        /// null, TriggerSave sends nothing but still clears the dirty flag.
        /// </summary>
        public SaveSetting<string, ResolutionSettingSave> SaveSettingResolutionIndex;
        public Action<Resolution> ResolutionChanged;
        [SerializeField]
        private TextMeshProUGUI carouselLabel;
        [SerializeField]
        private Button rightButton;
        [SerializeField]
        private Button leftButton;
        private Resolution resolution;
        private int resolutionIndex;
        private bool isDirty;
        public Resolution ResolutionSetting => resolution;
        public int ResolutionIndex => resolutionIndex;
        public override void InitSetting(SettingsInstance setting) {
            base.InitSetting(setting);
            // Shows entry 0 and, because dirty is left at false, marks the widget as needing a
            // save.
            SetResolutionAndLabel(0);
            CreateButtonListeners();
        }

        public override void SetValue(int resolutionIndex) {
            // The index is stored even when out of range, and in that case the shown resolution
            // stays as it was. Passing true keeps a restored value from marking the widget dirty.
            this.resolutionIndex = resolutionIndex;
            SetResolutionAndLabel(this.resolutionIndex, true);
        }

        private void CreateButtonListeners() {
            // Decrease on left button press
            if (leftButton != null) {
                leftButton.onClick.AddListener(DecreaseResolution);
            }
            else {
                Debug.LogError("[ResolutionSettings] Error: carousel button left is not assigned in inspector");
            }
                
            // Increase on right button press
            if (rightButton != null) {
                rightButton.onClick.AddListener(IncreaseResolution);
            }
            else {
                Debug.LogError("[ResolutionSettings] Error: carousel button right is not assigned in inspector");
            }
        }

        private void DecreaseResolution() {
            var resolutions = BitCode.Singleton<SettingsHandler>.Instance.GetScreenResolutions();
            // The C# remainder keeps the sign. From index 0 with 5 resolutions, (0 - 1) % 5 is -1,
            // which is then wrapped to 4.
            resolutionIndex = (resolutionIndex - 1) % resolutions.Length;
            if (resolutionIndex == -1) {
                resolutionIndex = resolutions.Length - 1;
            }
            SetResolutionAndLabel(resolutionIndex);
        }

        private void IncreaseResolution() {
            // Wraps forward: with 5 resolutions, index 4 becomes 5 % 5 = 0. The list is fetched on
            // every press, so a change in its length is picked up.
            resolutionIndex = (resolutionIndex + 1) %
                              BitCode.Singleton<SettingsHandler>.Instance
                                  .GetScreenResolutions().Length;
            SetResolutionAndLabel(resolutionIndex);
        }

        private void SetResolutionAndLabel(int resolutionIndex, bool dirty = false) {
            var resolutions = BitCode.Singleton<SettingsHandler>.Instance.GetScreenResolutions();
            // Indexes at or past the end are ignored, leaving the previous resolution and label in
            // place.
            if (resolutionIndex < resolutions.Length) {
                var res = resolutions[resolutionIndex];
                resolution = new Resolution {
                    width = res.width,
                    height = res.height,
                    refreshRate = res.refreshRate,
                };
                if (carouselLabel != null) {
                    carouselLabel.text = MakeLabel(resolution);
                }
                else {
                    Debug.LogError("[ResolutionSettings] Carousel label object is null");
                }
                // A false argument sets isDirty. A true one leaves isDirty unchanged and never
                // clears it.
                if (!dirty) {
                    isDirty = true;
                }
            }
        }

        private string MakeLabel(Resolution resolution) {
            return $"{resolution.width}x{resolution.height}";
        }

        public override void TriggerSave() {
            if (isDirty) {
                // The delegate receives the resolution and index held at save time, not the ones
                // held when the widget first became dirty.
                SaveSettingResolutionIndex?.Invoke(
                    settingsInstance.Key, new ResolutionSettingSave() {
                        SaveResolution = resolution,
                        SaveResolutionIndex = resolutionIndex
                    });
                isDirty = false;
            }
        }
    }
}
