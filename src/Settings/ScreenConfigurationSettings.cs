/*
 * Drives three dropdowns for screen size, refresh rate and fullscreen mode, each backed by a
 * dictionary from option index to value. Init fills them from Screen.resolutions and the current
 * screen, and picking a size refills the refresh rates with those that size supports. Load selects
 * the values stored in PlayerPrefs. ShowResolutionChangedConfirmation applies the selection to the
 * screen at once and, if it differs from PlayerPrefs, opens a dialog whose callbacks either store
 * the new values or restore the stored ones. A language change, subscribed in Awake and removed in
 * OnDestroy, refreshes fonts and the localized fullscreen labels.
 */
using System;
using System.Collections.Generic;
using Controller;
using Framework;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using Utils;
using View.Effects;
using View.Handlers;
namespace Settings {
    public class ScreenConfigurationSettings : SettingsUIWidget {
        [SerializeField] private TMP_Dropdown resolutionDropdown;
        [SerializeField] private TMP_Dropdown refreshRateDropdown;
        [SerializeField] private TMP_Dropdown fullscreenOptionsDropdown;
        
        [Serializable]
        public struct ResolutionWH {
            public int width;
            public int height;

            public override string ToString() {
                return $"{width}x{height}";
            }

            /// <summary>
            /// The List.Contains call in PopulateResolutions reaches this through the
            /// Equals(object) override below.
            /// </summary>
            public bool Equals(ResolutionWH other) {
                return width == other.width && height == other.height;
            }

            public override bool Equals(object obj) {
                return obj is ResolutionWH other && Equals(other);
            }

            public override int GetHashCode() {
                // unchecked lets width * 397 wrap instead of throwing in a checked context. Equal
                // sizes always give equal hashes, as Equals requires.
                unchecked {
                    return (width * 397) ^ height;
                }
            }
        }

        /// <summary>
        /// Keys are dropdown option indexes, and each map is rebuilt every time its dropdown is
        /// filled.
        /// </summary>
        private Dictionary<int, ResolutionWH> _resolutionLookup;
        private Dictionary<int, int> _refreshRateLookup;
        private Dictionary<int, FullScreenMode> _fullscreenLookup;
        
        private StringsController _stringsController;

        private void Awake() {
            _stringsController = StringsController.Instance;
            _stringsController.LanguageChanged += OnLanguageChanged;
        }

        public void Init() {
            // Refresh rates are first filled for the current window size, not the saved one. The
            // fullscreen list does not depend on the other two.
            PopulateResolutions();
            PopulateRefreshRates(Screen.width, Screen.height);
            PopulateFullscreenDropdown();
        }

        private void PopulateResolutions() {
            _resolutionLookup = new Dictionary<int, ResolutionWH>();
            var options = new List<string>();
            var resolutions = new List<ResolutionWH>();
            // Distinct sizes keep the order in which they are first seen, and a size's position in
            // this list becomes its option index.
            foreach (var resolution in Screen.resolutions) {
                var res = new ResolutionWH() {
                    width = resolution.width,
                    height = resolution.height
                };
                if (!resolutions.Contains(res)) {
                    resolutions.Add(res);
                }
            }
            for (var index = 0; index < resolutions.Count; index++) {
                var resolution = resolutions[index];
                string option = resolution.ToString();
                options.Add(option);
                _resolutionLookup.Add(index, resolution);
            }
            resolutionDropdown.ClearOptions();
            resolutionDropdown.AddOptions(options);
            // The listener ignores its argument and reads the dropdown value instead. It then
            // refills the refresh rates for that size, which also reselects the monitor's current
            // rate when the size offers it.
            resolutionDropdown.onValueChanged.AddListener(i => {
                var res = resolutionDropdown.value;
                PopulateRefreshRates(
                    _resolutionLookup[res].width,
                    _resolutionLookup[res].height);
            });
            // Selects the current window size without notifying, so the listener above does not
            // fire during setup.
            SetResolutionDropdownIndex(Screen.width, Screen.height);
        }

        private void SetResolutionDropdownIndex(int width, int height) {
            var searchFor = new ResolutionWH() {
                width = width,
                height = height
            };
            int ddIndex = -1;
            DebugUtils.LogCollection(_resolutionLookup);
            // Scans every option. Sizes are unique, so at most one matches.
            for (var index = 0; index < resolutionDropdown.options.Count; index++) {
                var valById = _resolutionLookup[index];
                if (valById.Equals(searchFor)) {
                    ddIndex = index;
                }
            }
            // An unknown size logs an error and falls back to the last entry. For example,
            // 1280x720 missing from three entries selects index 2.
            if (ddIndex < 0) {
                Debug.LogError(
                    $"Tried to set resolution to {searchFor} which is not in the dropdown in {resolutionDropdown.options.Count} entries");
                ddIndex = _resolutionLookup.Count - 1;
            }

            resolutionDropdown.SetValueWithoutNotify(ddIndex);
        }

        private void PopulateRefreshRates(int width, int height) {
            _refreshRateLookup = new Dictionary<int, int>();
            var rrs = new List<int>();
            var options = new List<string>();
            int optionIndex = 0;
            // Each distinct rate for the given size gets the next option index. A size listed at
            // 60, 60 and 144 Hz gives the options "60Hz" and "144Hz" at indexes 0 and 1.
            for (int i = 0; i < Screen.resolutions.Length; i++) {
                var resolution = Screen.resolutions[i];
                if (resolution.width == width
                    && resolution.height == height
                    && !rrs.Contains(resolution.refreshRate)) {
                    rrs.Add(resolution.refreshRate);
                    var option = $"{resolution.refreshRate}Hz";
                    options.Add(option);
                    _refreshRateLookup.Add(optionIndex, resolution.refreshRate);
                    optionIndex++;
                }
            }
            refreshRateDropdown.ClearOptions();
            refreshRateDropdown.AddOptions(options);
            
            // The monitor's current rate is reselected. If the new size lacks it, the fallback
            // below picks the last option.
            SetRefreshRateDropdownIndex(Screen.currentResolution.refreshRate);
        }

        private void SetRefreshRateDropdownIndex(int refreshRate) {
            DebugUtils.LogCollection(_refreshRateLookup);
            int ddIndex = -1;
            for (int i = 0; i < refreshRateDropdown.options.Count; i++) {
                var val = _refreshRateLookup[i];
                if (val.Equals(refreshRate)) {
                    ddIndex = i;
                }
            }
            if (ddIndex < 0) {
                Debug.LogError(
                    $"Tried to set refresh rate to {refreshRate} which is not in the dropdown");
                // A missing rate logs an error and picks the last option.
                ddIndex = _refreshRateLookup.Count - 1;
            }

            refreshRateDropdown.SetValueWithoutNotify(ddIndex);
        }

        private void PopulateFullscreenDropdown() {
            _fullscreenLookup = new Dictionary<int, FullScreenMode>();
            // The order is fixed. Each mode's enum name forms its label key, so Windowed reads
            // "Ui.MenuContent.Windowed".
            var list = new List<FullScreenMode> {
                FullScreenMode.ExclusiveFullScreen,
                FullScreenMode.FullScreenWindow,
                FullScreenMode.Windowed
            };
            var options = new List<string>();
            for (var index = 0; index < list.Count; index++) {
                FullScreenMode mode = list[index];
                var option = StringsController.Instance.GetStringOrDefault(
                    $"Ui.MenuContent.{mode}");
                options.Add(option);
                _fullscreenLookup.Add(index, mode);
            }
            fullscreenOptionsDropdown.ClearOptions();
            fullscreenOptionsDropdown.AddOptions(options);
            SetFullscreenDropdownIndex(Screen.fullScreenMode);
        }

        private void SetFullscreenDropdownIndex(
            FullScreenMode fullScreenMode) {
            int ddIndex = -1;
            for (int i = 0; i < fullscreenOptionsDropdown.options.Count; i++) {
                var val = _fullscreenLookup[i];
                if (val.Equals(fullScreenMode)) {
                    ddIndex = i;
                }
            }
            // A mode outside the list, such as MaximizedWindow, logs an error and selects the last
            // option, Windowed.
            if (ddIndex < 0) {
                Debug.LogError(
                    $"Tried to set fullscreen mode to {fullScreenMode} which is not in the dropdown");
                ddIndex = _fullscreenLookup.Count - 1;
            }

            fullscreenOptionsDropdown.SetValueWithoutNotify(ddIndex);
        }

        public void Load() {
            // Defaults come from the last entry of Screen.resolutions and from FullScreenWindow.
            // They match the defaults used for the comparison in
            // ShowResolutionChangedConfirmation.
            var resolution = Screen.resolutions[^1];
            var width = PlayerPrefs.GetInt("ScreenWidth",
                resolution.width);
            var height = PlayerPrefs.GetInt("ScreenHeight",
                resolution.height);
            var refreshRate = PlayerPrefs.GetInt("ScreenRefreshRate",
                resolution.refreshRate);
            var fullScreenMode = (FullScreenMode)PlayerPrefs.GetInt(
                "ScreenFullscreenMode",
                (int)FullScreenMode.FullScreenWindow);
            // Only the dropdown selections change, and no listener is notified. The screen is not
            // touched, and the refresh list is not refilled for the loaded size.
            SetResolutionDropdownIndex(width, height);
            SetRefreshRateDropdownIndex(refreshRate);
            SetFullscreenDropdownIndex(fullScreenMode);
        }

        public void ShowResolutionChangedConfirmation() {
            var selectedResolution = new ResolutionWH() {
                width = Screen.width,
                height = Screen.height
            };
            // Each dropdown value is mapped through its lookup. A value with no entry falls back
            // to the current screen's value.
            if (_resolutionLookup.TryGetValue(resolutionDropdown.value,
                    out var resolution)) {
                selectedResolution = resolution;
            }
            var width = selectedResolution.width;
            var height = selectedResolution.height;
            var selectedRefreshRate = Screen.currentResolution.refreshRate;
            if (_refreshRateLookup.TryGetValue(refreshRateDropdown.value,
                    out var lookupRefreshRate)) {
                selectedRefreshRate = lookupRefreshRate;
            }
            var refreshRate = selectedRefreshRate;
            var selectedFullscreenMode = Screen.fullScreenMode;
            if (_fullscreenLookup.TryGetValue(fullscreenOptionsDropdown.value,
                    out var mode)) {
                selectedFullscreenMode = mode;
            }
            // The selection is applied to the screen before the stored values are compared, so the
            // user sees the new mode while the dialog is open.
            var fullScreenMode = selectedFullscreenMode;
            // apply settings to actual screen
            SetActualScreenToSettings(width,
                height, refreshRate, fullScreenMode);
            
            // get stored settings
            var resolution0 = Screen.resolutions[^1];
            // Uses the same keys and defaults as Load. A first run therefore compares against the
            // last listed resolution in FullScreenWindow mode.
            var savedWidth = PlayerPrefs.GetInt("ScreenWidth",
                resolution0.width);
            var savedHeight = PlayerPrefs.GetInt("ScreenHeight",
                resolution0.height);
            var savedRR = PlayerPrefs.GetInt("ScreenRefreshRate",
                resolution0.refreshRate);
            var savedFsm = (FullScreenMode)PlayerPrefs.GetInt(
                "ScreenFullscreenMode",
                (int)FullScreenMode.FullScreenWindow);

            // When nothing differs, no dialog opens and nothing is written, because PlayerPrefs
            // already holds these values.
            if (savedWidth != width || savedHeight != height
                                    || savedRR != refreshRate
                                    || savedFsm != fullScreenMode) {
                // The dialog gets 10f. The first callback stores the four applied values. The
                // second puts the stored values back on the dropdowns and the screen. Both
                // callbacks capture the locals computed above.
                MessageHandler.Instance.ConfirmResolutionDialog(10f, 
                    () => {
                        PlayerPrefs.SetInt("ScreenWidth", width);
                        PlayerPrefs.SetInt("ScreenHeight", height);
                        PlayerPrefs.SetInt("ScreenRefreshRate", refreshRate);
                        PlayerPrefs.SetInt("ScreenFullscreenMode",
                            (int)fullScreenMode);
                    }, () => {
                        // revert to saved setting
                        SetResolutionDropdownIndex(savedWidth, savedHeight);
                        SetRefreshRateDropdownIndex(savedRR);
                        SetFullscreenDropdownIndex(savedFsm);
                        SetActualScreenToSettings(
                            savedWidth,
                            savedHeight, savedRR,
                            savedFsm);
                    });
            }
        }

        private void SetActualScreenToSettings(int width,
            int height, int refreshRate,
            FullScreenMode fullScreenMode) {
            // Unity's overload that takes width, height, fullscreen mode and refresh rate.
            Screen.SetResolution(width,
                height,
                fullScreenMode, refreshRate);
            // After the resolution call, the canvases are rebuilt, the shader helper is told about
            // the change only if it exists, and the cursor lock state is reset.
            Canvas.ForceUpdateCanvases();
            if (ShaderHelper.InstanceExists()) {
                ShaderHelper.Instance.OnScreenChange();
            }

            CameraController.SetDefaultCursorLockState();
        }

        private void OnLanguageChanged(AvailableLanguages newLanguage) {
            // Refreshes fonts on the active text children, then rebuilds the fullscreen labels in
            // the new language. That rebuild also reselects the screen's actual mode, dropping any
            // choice in that dropdown that was not yet applied.
            var textComponents = GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var component in textComponents) {
                _stringsController.SetUpFont(component, true);
            }
            PopulateFullscreenDropdown();
        }

        private void OnDestroy() {
            // Removes the handler added in Awake, so the strings controller no longer calls into a
            // destroyed widget.
            _stringsController.LanguageChanged -= OnLanguageChanged;
        }
    }
}
