/*
 * Reads and writes the player options: graphics, camera and five audio mixer volumes. Stored
 * values live in PlayerPrefs. Start loads them and applies them to the engine and mixer. Show
 * copies them into _startingSettings and into the controls. PressApplyButton reads the controls
 * back into an OptionsSettings, changes the screen only if the resolution or fullscreen choice
 * changed, and then applies and stores everything. The volume slider handlers change the mixer
 * live without saving, and PressCancelButton reapplies _startingSettings, which puts the mixer
 * back.
 */
using System;
using BitCode;
using Global;
using Lib.Debug;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Utils;
using TMPro;
using Utils.UiAnimation;
using View.Effects;

namespace Menus
{
    public class OptionsMenu : MonoSingleton<OptionsMenu>
    {
        // Graphics
        [SerializeField] Toggle edgePanningToggle;
        [SerializeField] Slider maxZoomSlider;
        [SerializeField] TextMeshProUGUI currentResolutionText;
        /// <summary>
        /// Screen resolutions from SettingsHandler. UpdateCurrentResolutionValue refreshes them; it
        /// runs from Awake, Start, Show and every CreateSettingsFromPlayerPrefs call.
        /// </summary>
        Resolution[] _resolutions;
        /// <summary>
        /// Index into _resolutions that the menu shows and that Apply stores under "Resolution". It
        /// is -1 when the list is empty, and GetResolution then falls back to
        /// Screen.currentResolution.
        /// </summary>
        private int _currentResolutionIndex;
        [SerializeField] Button resolutionIncrease;
        [SerializeField] Button resolutionDecrease;
        [SerializeField] Toggle fullscreenToggle;
        [SerializeField] Toggle vsyncToggle;
        [SerializeField] Slider lodDistance;
        [SerializeField] Toggle forceLinearRenderTextures;

        // Audio
        [SerializeField] Slider masterVolume;
        [SerializeField] Slider ambienceVolume;
        [SerializeField] Slider effectsVolume;
        [SerializeField] Slider musicVolume;
        [SerializeField] Slider thunderVolume;
        [SerializeField] AudioMixer mixer;

        // Buttons
        [SerializeField] Button applyButton;
        [SerializeField] Button cancelButton;

        // Canvas Animation
        [SerializeField] UiTweener uiTweener;

        // Mixer variables
        private const string MasterVolume = "MasterVolume";
        private const string AmbienceVolume = "AmbienceVolume";
        private const string EffectsVolume = "SFXVolume";
        private const string MusicVolume = "MusicVolume";
        private const string ThunderVolume = "ThunderVolume"; 


        /// <summary>
        /// One full snapshot of every option, used as the single shape passed between PlayerPrefs,
        /// the UI controls and ApplySettings.
        /// </summary>
        private struct OptionsSettings
        {
            public bool edgePanning;
            /// <summary>
            /// Stored, but this menu has no control for it; CreateSettingsFromUi always supplies
            /// false.
            /// </summary>
            public bool alwaysShowTutorial;
            public float maxZoom;
            /// <summary>
            /// Index into _resolutions, not a width or height.
            /// </summary>
            public int resolution;
            public bool fullscreen;
            public bool vsync;
            public float lodDistance;
            public bool forceLinearRenderTextures;
            
            public float masterVolume;
            public float ambienceVolume;
            public float effectsVolume;
            public float musicVolume;
            public float thunderVolume;

            public OptionsSettings(bool edgePanning, bool alwaysShowTutorial, float maxZoom, int resolution, bool fullscreen, bool vsync, 
                float lodDistance, bool forceLinearRenderTextures, float masterVolume, float ambienceVolume, float effectsVolume, float musicVolume, float thunderVolume)
            {
                this.edgePanning = edgePanning;
                this.alwaysShowTutorial = alwaysShowTutorial;
                this.maxZoom = maxZoom;
                this.resolution = resolution;
                this.fullscreen = fullscreen;
                this.vsync = vsync;
                this.lodDistance = lodDistance;
                this.forceLinearRenderTextures = forceLinearRenderTextures;
                
                this.masterVolume = masterVolume;
                this.ambienceVolume = ambienceVolume;
                this.effectsVolume = effectsVolume;
                this.musicVolume = musicVolume;
                this.thunderVolume = thunderVolume;
            }
        }
        
        /// <summary>
        /// Settings read from PlayerPrefs when the menu was last shown. Cancel reapplies them, and
        /// Apply compares fullscreen against them.
        /// </summary>
        private OptionsSettings _startingSettings;
        /// <summary>
        /// Set by the resolution arrow buttons. It forces Screen.SetResolution on Apply and lets
        /// ApplySettings notify ShaderHelper. It is cleared by Show, or by ApplySettings only when
        /// a ShaderHelper instance exists.
        /// </summary>
        private bool _resolutionIsDirty;

        public override void Awake()
        {
            base.Awake();
            
            // Get resolutions from screen handler
            UpdateCurrentResolutionValue();
        }


        /// <summary>
        /// Applies saved settings at start-up, so the mixer, vsync, LOD bias and edge panning match
        /// PlayerPrefs before the menu is ever opened. This also writes back defaults for any
        /// missing keys. The screen size is left as it is.
        /// </summary>
        private void Start()
        {
            UpdateCurrentResolutionValue();
            
            ApplySettings(CreateSettingsFromPlayerPrefs());
            
            //Ensure that this is actually getting into the output log
            Debug.Log(("Cursor lock state is now set to: " + Cursor.lockState).Magenta());
        }

        public void Show()
        {
            // Refreshes the list first. _currentResolutionIndex is then overwritten with the
            // stored choice two lines below.
            UpdateCurrentResolutionValue();
            uiTweener.Show();
            _startingSettings = CreateSettingsFromPlayerPrefs();
            
            _currentResolutionIndex = _startingSettings.resolution;
            // A new visit starts clean, so only arrow presses made during this visit resize the
            // screen.
            _resolutionIsDirty = false;
            ApplySettingsToVisuals(_startingSettings);
        }

        public void Hide()
        {
            uiTweener.Hide();
        }

        /// <summary>
        /// Picks the index of Screen.currentResolution in the freshly fetched list, defaulting to
        /// the last entry. Example with four resolutions: a match at index 2 gives 2, and no match
        /// gives 3. A match at index 0 is also turned into 3 by the final check. A stored
        /// "Resolution" of 0 is deleted, so CreateSettingsFromPlayerPrefs falls back to this
        /// computed index instead.
        /// </summary>
        private void UpdateCurrentResolutionValue()
        {
            // Get resolutions from screen handler
            _resolutions = BitCode.Singleton<SettingsHandler>.Instance.GetScreenResolutions();

            // Get the index of the current resolution
            _currentResolutionIndex = _resolutions.Length - 1;
            // Set default resolution value
            
            if (PlayerPrefs.HasKey("Resolution") && PlayerPrefs.GetInt("Resolution") == 0)
            {
                PlayerPrefs.DeleteKey("Resolution");
            }

            for (int i = 0; i < _resolutions.Length; i++)
            {
                Resolution resolution = _resolutions[i];
                if (resolution.Equals(Screen.currentResolution))
                {
                    _currentResolutionIndex = i;
                    break;
                }
            }

            // Sometimes the value will be set to 0, and by default it will be the maximum size resolution.
            if (_currentResolutionIndex == 0)
            {
                _currentResolutionIndex = _resolutions.Length - 1;
            }
        }
        

        /// <summary>
        /// Apply the settings, and store the parameters in PlayerPrefs to keep them saved after the application is closed.
        /// </summary>
        public void PressApplyButton()
        {
            var settings = CreateSettingsFromUi();
            // The screen changes only here, when the resolution arrows or the fullscreen toggle
            // were used; start-up and Cancel leave the screen as it is.
            if (_resolutionIsDirty || settings.fullscreen != _startingSettings.fullscreen)
            {
                // For an index outside the list, GetResolution returns Screen.currentResolution.
                var selectedResolution = GetResolution(settings.resolution);
                Screen.SetResolution(selectedResolution.width, selectedResolution.height, settings.fullscreen);
            }

            // ApplySettings runs after SetResolution, so its ShaderHelper notification still sees
            // the dirty flag set by the arrows.
            ApplySettings(settings);
            Hide();
            //Ensure that this is actually getting into the output log
            Debug.Log(("Cursor lock state is now set to: " + Cursor.lockState).Magenta());
        }

        public void PressCancelButton()
        {
            // Restores the mixer levels changed live by the sliders and rewrites PlayerPrefs with
            // the values read at Show. The screen is not resized.
            ApplySettings(_startingSettings);
            Hide();
            //Ensure that this is actually getting into the output log
            Debug.Log(("Cursor lock state is now set to: " + Cursor.lockState).Magenta());

        }

        /// <summary>
        /// Wraps around: with four resolutions, index 3 goes to 0. Only the text changes here; the
        /// screen changes on Apply.
        /// </summary>
        public void PressIncreaseResolution()
        {
            _currentResolutionIndex++;
            if (_currentResolutionIndex >= _resolutions.Length)
            {
                _currentResolutionIndex = 0;
            }

            _resolutionIsDirty = true;
            
            UpdateResolutionText();
        }

        /// <summary>
        /// Wraps the other way: index 0 goes to the last entry, which is 3 of four.
        /// </summary>
        public void PressDecreaseResolution()
        {
            _currentResolutionIndex--;
            
            if (_currentResolutionIndex < 0)
            {
                _currentResolutionIndex = _resolutions.Length - 1;
            }

            _resolutionIsDirty = true;
            
            UpdateResolutionText();
        }
        
        private void UpdateResolutionText()
        {
            currentResolutionText.text = _resolutions[_currentResolutionIndex].ToString();
        }

        /// <summary>
        /// Works from PlayerPrefs rather than the controls. It stores and applies the saved options
        /// with edge panning off, without touching the menu's controls or _startingSettings.
        /// </summary>
        public void TurnOffEdgePanning()
        {
            var settings = CreateSettingsFromPlayerPrefs();
            settings.edgePanning = false;
            ApplySettings(settings);
        }

        /// <summary>
        /// The five slider handlers below set the mixer live for preview only. Nothing is saved
        /// until Apply, and Cancel undoes them.
        /// </summary>
        public void ChangeMasterVolumeSlider()
        {
            mixer.SetFloat(MasterVolume, AudioUtils.SliderToMixer(masterVolume.value));
        }
        public void ChangeAmbienceVolumeSlider()
        {
            mixer.SetFloat(AmbienceVolume, AudioUtils.SliderToMixer(ambienceVolume.value));
        }
        public void ChangeEffectsVolumeSlider()
        {
            mixer.SetFloat(EffectsVolume, AudioUtils.SliderToMixer(effectsVolume.value));
        }
        public void ChangeMusicVolumeSlider()
        {
            mixer.SetFloat(MusicVolume, AudioUtils.SliderToMixer(musicVolume.value));
        }
        
        public void ChangeThunderVolumeSlider()
        {
            mixer.SetFloat(ThunderVolume, AudioUtils.SliderToMixer(thunderVolume.value));
        }

        /// <summary>
        /// Sets the ambience to zero so that when turning off the volume, it will sound like the game is muted.
        /// This is necessary since we have snapshots to transition between gameplay and pause menu.
        /// </summary>
        public void SetAmbienceVolumeToZero()
        {
            mixer.SetFloat(AmbienceVolume, -80f);
        }
        /// <summary>
        /// Sets the effects to zero so that when turning off the volume, it will sound like the game is muted.
        /// This is necessary since we have snapshots to transition between gameplay and pause menu.
        /// The SFX for the ambience are calculated in the effects volume as well.
        /// </summary>
        public void SetEffectsVolumeToZero()
        {
            mixer.SetFloat(EffectsVolume, -80f);
        }

        /// <summary>
        /// Stores every option in PlayerPrefs and pushes it to the running game: camera edge
        /// panning, a vsync count of 1 or 0, LOD bias, and each mixer volume converted with
        /// AudioUtils.SliderToMixer. MaxZoom, Resolution, Fullscreen and ForceLinearRenderTextures
        /// are only stored here. It ends by letting CameraController reset the cursor lock state.
        /// </summary>
        private void ApplySettings(OptionsSettings optionsSettings)
        {
            PlayerPrefs.SetInt("EdgePanningEnabled", BoolToInt(optionsSettings.edgePanning));
            CameraController.AllowEdgePanning(optionsSettings.edgePanning);
            Debug.Log(("Cursor lock state is now set to: " + Cursor.lockState).Magenta());
            PlayerPrefs.SetInt("AlwaysShowTutorialOnNewGame", BoolToInt(optionsSettings.alwaysShowTutorial));
            
            PlayerPrefs.SetFloat("MaxZoom", optionsSettings.maxZoom);

            // Store screen resolution; PressApplyButton changes the screen itself.
            PlayerPrefs.SetInt("Resolution", optionsSettings.resolution);
            PlayerPrefs.SetInt("Fullscreen", BoolToInt(optionsSettings.fullscreen));

            // Toggle VSYNC
            PlayerPrefs.SetInt("Vsync", BoolToInt(optionsSettings.vsync));
            QualitySettings.vSyncCount = BoolToInt(optionsSettings.vsync);

            // Toggle LOD
            PlayerPrefs.SetFloat("LodDistance", optionsSettings.lodDistance);
            QualitySettings.lodBias = optionsSettings.lodDistance;
            
            PlayerPrefs.SetInt("ForceLinearRenderTextures", BoolToInt(optionsSettings.forceLinearRenderTextures));
            
            // Master Volume
            PlayerPrefs.SetFloat(MasterVolume, optionsSettings.masterVolume);
            mixer.SetFloat(MasterVolume, AudioUtils.SliderToMixer(optionsSettings.masterVolume));

            // Ambience Volume
            PlayerPrefs.SetFloat(AmbienceVolume, optionsSettings.ambienceVolume);
            mixer.SetFloat(AmbienceVolume, AudioUtils.SliderToMixer(optionsSettings.ambienceVolume));
            
            
            // Effects Volume
            PlayerPrefs.SetFloat(EffectsVolume, optionsSettings.effectsVolume);
            mixer.SetFloat(EffectsVolume, AudioUtils.SliderToMixer(optionsSettings.effectsVolume));
            
            // Music Volume
            PlayerPrefs.SetFloat(MusicVolume, optionsSettings.musicVolume);
            // Music can be muted by footage capture mode debug setting
            var footageCaptureMusicMuteEnabled = MonoSingleton<DebugUtils>.Instance != null && DebugUtils.FootageCaptureEnabled();
            mixer.SetFloat(MusicVolume, footageCaptureMusicMuteEnabled ? -80f : AudioUtils.SliderToMixer(optionsSettings.musicVolume));
            
            // Thunder Volume
            PlayerPrefs.SetFloat(ThunderVolume, optionsSettings.thunderVolume);
            mixer.SetFloat(ThunderVolume, AudioUtils.SliderToMixer(optionsSettings.thunderVolume));

            
            // The flag stays set when no ShaderHelper exists, so a later apply in the same visit
            // still sends the notification.
            if (_resolutionIsDirty)
            {
                if (MonoSingleton<ShaderHelper>.Instance)
                {
                    MonoSingleton<ShaderHelper>.Instance.OnScreenChange();
                    _resolutionIsDirty = false;
                }
            }

            CameraController.SetDefaultCursorLockState();
        }

        private Resolution GetResolution()
        {
            return GetResolution(_currentResolutionIndex);
        }

        /// <summary>
        /// Any index outside the list, including -1 from an empty list, yields the screen's current
        /// resolution.
        /// </summary>
        private Resolution GetResolution(int index)
        {
            if (index < 0 || index >= _resolutions.Length) return Screen.currentResolution;
            return _resolutions[index];
        }

        /// <summary>
        /// Pushes a snapshot into the controls. The resolution text comes from
        /// _currentResolutionIndex, so the caller must set that first, as Show does.
        /// </summary>
        private void ApplySettingsToVisuals(OptionsSettings optionsSettings)
        {
            edgePanningToggle.isOn = optionsSettings.edgePanning;
            maxZoomSlider.value = optionsSettings.maxZoom;
            
            fullscreenToggle.isOn = optionsSettings.fullscreen;
            vsyncToggle.isOn = optionsSettings.vsync;
            lodDistance.value = optionsSettings.lodDistance;
            forceLinearRenderTextures.isOn = optionsSettings.forceLinearRenderTextures;

            masterVolume.value = optionsSettings.masterVolume;
            ambienceVolume.value = optionsSettings.ambienceVolume;
            effectsVolume.value = optionsSettings.effectsVolume;
            musicVolume.value = optionsSettings.musicVolume;
            thunderVolume.value = optionsSettings.thunderVolume;

            currentResolutionText.text = GetResolution().ToString();
        }

        /// <summary>
        /// Reads the toggle, so it reflects unapplied changes while the menu is open.
        /// </summary>
        public bool EdgePanningEnabled => edgePanningToggle.isOn;

        /// <summary>
        /// Builds settings from PlayerPrefs, with defaults for missing keys. Edge panning,
        /// fullscreen and vsync default to on; the tutorial and linear textures default to off. Max
        /// zoom defaults to 0, LOD to 2, and resolution to the index found for the current screen.
        /// Volume defaults follow the mixer's current level, so -20 dB becomes 10^(-20/20) = 0.1.
        /// </summary>
        private OptionsSettings CreateSettingsFromPlayerPrefs()
        {
            // GetFloat returns the mixer parameter in dB, while saved values are slider values, so
            // the defaults are turned back into slider values (0 dB gives 1).
            mixer.GetFloat(MasterVolume,  out var musterVolume);
            mixer.GetFloat(AmbienceVolume,  out var ambienceVolume);
            mixer.GetFloat(EffectsVolume,  out var effectsVolume);
            mixer.GetFloat(MusicVolume,  out var musicVolume);
            mixer.GetFloat(ThunderVolume,  out var thunderVolume);
            // This also resets _currentResolutionIndex, so a caller that keeps a chosen index must
            // set it again afterwards, as Show does.
            UpdateCurrentResolutionValue();
            return new OptionsSettings(
                IntToBool(PlayerPrefs.GetInt("EdgePanningEnabled", 1)),
                IntToBool(PlayerPrefs.GetInt("AlwaysShowTutorialOnNewGame", 0)),
                PlayerPrefs.GetFloat("MaxZoom", 0f),
                PlayerPrefs.GetInt("Resolution", _currentResolutionIndex),
                IntToBool(PlayerPrefs.GetInt("Fullscreen", 1)),
                IntToBool(PlayerPrefs.GetInt("Vsync", 1)),
                PlayerPrefs.GetFloat("LodDistance", 2f),
                IntToBool(PlayerPrefs.GetInt("ForceLinearRenderTextures", 0)), 
                PlayerPrefs.GetFloat(MasterVolume, Mathf.Pow(10, musterVolume / 20)),
                PlayerPrefs.GetFloat(AmbienceVolume, Mathf.Pow(10, ambienceVolume / 20)),
                PlayerPrefs.GetFloat(EffectsVolume, Mathf.Pow(10, effectsVolume / 20)),
                PlayerPrefs.GetFloat(MusicVolume, Mathf.Pow(10, musicVolume / 20)),
                PlayerPrefs.GetFloat(ThunderVolume, Mathf.Pow(10, thunderVolume / 20))
                );
        }

        /// <summary>
        /// Reads the controls. The resolution comes from the arrow-driven index rather than from
        /// any control.
        /// </summary>
        private OptionsSettings CreateSettingsFromUi()
        {
            return new OptionsSettings(
                edgePanningToggle.isOn, 
                false,
                maxZoomSlider.value,
                _currentResolutionIndex, 
                fullscreenToggle.isOn,
                vsyncToggle.isOn, 
                lodDistance.value, 
                forceLinearRenderTextures.isOn,
                masterVolume.value, 
                ambienceVolume.value, 
                effectsVolume.value, 
                musicVolume.value,
                thunderVolume.value
            );
        }

        

        private int BoolToInt(bool b)
        {
            return b ? 1 : 0;
        }

        /// <summary>
        /// Only 1 counts as true; any other stored integer reads as false.
        /// </summary>
        private bool IntToBool(int i)
        {
            return i == 1;
        }
    }
}
