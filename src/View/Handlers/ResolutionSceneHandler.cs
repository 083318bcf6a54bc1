/*
 * Fills a resolution dropdown with the screen's supported resolutions when the scene starts, then
 * restores the saved resolution index and fullscreen flag from PlayerPrefs. The fullscreen toggle
 * handler stores the toggle's state before calling SetResolution.
 */
using System.Collections.Generic;
using View.Handlers;
using Controller;
using Data;
using Framework;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Resolution = UnityEngine.Resolution;

namespace View.Handlers {
    public class ResolutionSceneHandler : MonoSingleton<ResolutionSceneHandler> {
        private const string ResolutionPrefKey = "resolution";
        private const string FullscreenPrefKey = "fullscreen";
        [SerializeField] private TMP_Dropdown resolutionDropDown;
        [SerializeField] Toggle fullscreenToggle;
        private Resolution[] _resolutions;

        void Start() {
            _resolutions = Screen.resolutions;
            resolutionDropDown.options = new List<TMP_Dropdown.OptionData>();
            var index = 0;
            for (var i = 0; i < _resolutions.Length; i++) {
                var res = _resolutions[i];
                // When several entries equal the current resolution the last one wins; with no
                // match, index stays 0.
                if (res.Equals(Screen.currentResolution)) {
                    index = i;
                }

                resolutionDropDown.options.Add(new TMP_Dropdown.OptionData(
                    res.width + "x" + res.height + " " + res.refreshRate + "Hz"
                ));
            }

            // A saved index takes precedence over the detected one; setting it without notify
            // avoids firing the dropdown's change callback.
            resolutionDropDown.SetValueWithoutNotify(PlayerPrefs.GetInt(ResolutionPrefKey, index));
            // Fullscreen defaults to on when no preference is stored.
            fullscreenToggle.isOn = PlayerPrefs.GetInt(FullscreenPrefKey, 1) == 1;
            SetResolution();
        }

        public void SetResolution() {
        }

        public void ToggleFullscreen() {
            PlayerPrefs.SetInt(FullscreenPrefKey, fullscreenToggle.isOn ? 1 : 0);
            SetResolution();
        }

        public void PressPlay() {
        }
    }
}
