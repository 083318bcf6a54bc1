/*
 * Builds the tabbed settings menu from configured setting lists, loads each widget's value from
 * the player profile or PlayerPrefs, applies changes to the audio mixer, quality settings, camera
 * and difficulty state, and persists them. Awake records which volume channels the mixer exposes.
 * Start creates the widgets and tabs and then subscribes the save handlers; these look widgets up
 * by key in settingsDictionary, so InitAllSettings must run first. SetUpSettingsUIValues pushes
 * stored values onto the widgets and snapshots the mixer levels and UI scale, which Cancel later
 * restores. Accept saves every widget and then the player profile.
 */
using System;
using System.Collections.Generic;
using BitCode;
using Config;
using Febucci.UI.Core;
using Global;
using Lib.InteractionModes;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Utils.MonoBehaviourMethodExtensions;
using View;
using View.Handlers;
using Controller;
using Settings;
using Settings.Difficulty;
using RenmeVia;
using RenmeVia.Utils;
using UnityEngine.Serialization;
using View.UiHelpers;
using Menus;
using System.Linq;

/// <summary>
/// Scene singleton that owns every settings widget and routes its load, live-change and save
/// events. Other code reaches it through Singleton&lt;SettingsHandler&gt;.Instance.
/// </summary>
public class SettingsHandler : Singleton<SettingsHandler>
{
    /// <summary>
    /// Maps a setting key to the widget created for it. When two setting lists share a key, only
    /// the first widget is registered. Loading, saving and listener wiring all go through this map,
    /// so an unregistered widget is shown but never loaded or saved.
    /// </summary>
    private readonly Dictionary<string, SettingsUIWidget> settingsDictionary = new Dictionary<string, SettingsUIWidget>();
    /// <summary>
    /// Snapshot of the five mixer channels plus the UI scale under "UiScaling", refilled by
    /// CacheAudioMixerLevels. ResetAudioMixerLevels reads all six keys, so a snapshot must exist
    /// before Cancel is used.
    /// </summary>
    private readonly Dictionary<string, float> cachedAudioChannelLevels = new Dictionary<string, float>();
    /// <summary>
    /// Names of the volume channels the mixer actually exposes, filled in Awake.
    /// LoadSettingOntoWidget uses it to decide whether a slider's default comes from the mixer's
    /// current value.
    /// </summary>
    private readonly List<string> audioChannelNames = new List<string>();

    [SerializeField] private GameSettings gameSettings;
    [SerializeField] private DifficultySettingsObject defaultInEditorDifficultySettings;
    [SerializeField] private Transform generalSettingsPanel;
    [SerializeField] private Transform videoSettingsPanel;
    [SerializeField] private Transform audioSettingsPanel;
    /// <summary>
    /// FormerlySerializedAs keeps panel references that were serialized under the older field name.
    /// </summary>
    [FormerlySerializedAs("difficultySettingsPanel")] [SerializeField] private Transform gameplaySettingsPanel;
    [SerializeField] private Transform controlsSettingsPanel;
    [SerializeField] private Transform tabsPanel;
    [SerializeField] private Button tabButtonPrefab;
    [SerializeField] private Button openSourceButton;
    [SerializeField] private Sprite activeTabBorder;
    [SerializeField] private Sprite inactiveTabBorder;
    [SerializeField] private Button acceptButton;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Button resetToDefaultsButton;
    [SerializeField] private AudioMixer mixer;
    [SerializeField] private Utils.UiAnimation.UiTweener uiTweener;
    [SerializeField] private DifficultyDropdown difficultyDropdown;
    [SerializeField] private LanguageSelectionDropdown languageDropdown;
    [SerializeField] private ScreenConfigurationSettings screenConfigurationSettings;
    [SerializeField] private Button debugMenuButton;
    
    /// <summary>
    /// Resolution index and value chosen when the Resolution widget was loaded.
    /// ShowResolutionChangedDialog compares against them.
    /// </summary>
    private ResolutionSettingSave _cachedResolution;
    /// <summary>
    /// Fullscreen value as loaded from storage, kept for comparison with the widget's current
    /// value.
    /// </summary>
    private bool _cachedFullScreen;
    /// <summary>
    /// Panels that received at least one setting, in creation order. Tab buttons are created in the
    /// same order, so a tab's child index equals its panel's index here.
    /// </summary>
    private List<GameObject> _panels;
    private string MonoBehaviourName => "SettingsHandler";
    /// <summary>
    /// Invoked by HideUI after the tweener hides the menu, for Accept, Cancel and Hide alike.
    /// </summary>
    public Action HideMenu;

    private bool _initialized;

    /// <summary>
    /// Key-map widget waiting for the next pressed control. Update clears it once the widget
    /// accepts a key.
    /// </summary>
    [HideInInspector]
    public KeyMapSetting keyCurrentlyRebinding;

    public DifficultyDropdown DifficultyDropdown => difficultyDropdown;

    public Dictionary<string, SettingsUIWidget> SettingsUIWidgets => settingsDictionary;

    public bool IsHidden => uiTweener.IsHidden;
    /// <summary>
    /// True only while SetUpSettingsUIValues is pushing stored values onto widgets.
    /// </summary>
    public bool SettingUp { get; private set; }

    /// <summary>
    /// Fixed to Desktop, so the non-desktop branches below never run and ValidForPlatform filters
    /// against Desktop and Windows only.
    /// </summary>
    private SettingsPlatform currentPlatform => SettingsPlatform.Desktop;
    private SettingsPlatformDesktop currentPlatformDesktop => SettingsPlatformDesktop.Windows;

    /// <summary>
    /// If gameSettings is missing, this logs and returns before mixer channels are validated, which
    /// leaves audioChannelNames empty.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (gameSettings == null)
        {
            LogErrorMessage("SettingsHandler ERROR: Settings handler will not function. Missing gameSettings");
            return;
        }

        _initialized = false;

        // Needs the mixer assigned, because ValidateAudioMixerChannel calls GetFloat on it without
        // a null check.
        ValidateAudioMixerChannelNames();
    }

    /// <summary>
    /// Widgets are created before SetListeners, because SetListeners only subscribes keys already
    /// present in settingsDictionary. In the scene named MainMenu no values are loaded here;
    /// InitSettings or Show does that.
    /// </summary>
    void Start()
    {
        _initialized = true;
        
        InitAllSettings();

        SetListeners(true);

        if (SceneManager.GetActiveScene().name.Equals("MainMenu"))
        {
            debugMenuButton.gameObject.SetActive(false);
        }
        else
        {
            // Outside the main menu, stored values are loaded and then every widget is asked to
            // save, so the subscribed handlers run with those values.
            SetUpSettingsUIValues();
            SaveMenuSettingsToFile();
            debugMenuButton.gameObject.SetActive(true);
            // Moving the button to the last sibling places it after every generated widget in the
            // panel's layout.
            debugMenuButton.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// A new one-shot onAnyButtonPress callback is registered on each frame in which remapping is
    /// active and a target widget exists. The first callback whose key the widget accepts clears
    /// the target, so any callbacks still pending do nothing. If AssignKey returns false, the
    /// target is kept and the next press is tried.
    /// </summary>
    void Update()
    {
        // Key remapping
        if (!ControlsHandler.IsRemappingControl) return;

        if (keyCurrentlyRebinding == null) return;
        
        InputSystem.onAnyButtonPress.CallOnce(
            ctrl =>
            {
                // The target is checked again because the callback fires later, when the target
                // may already be cleared or destroyed.
                if (keyCurrentlyRebinding && keyCurrentlyRebinding.AssignKey(ctrl.name))
                    keyCurrentlyRebinding = null;
            });
    }

    /// <summary>
    /// Finds every other key-map widget whose stored key matches this widget's stored key and sets
    /// it to Key.None. Both keys are read from the profile's settingsState, not from the widgets,
    /// so the new binding must already be written there. For example, if this widget and another
    /// both read Key.Q, the other becomes Key.None. Entries that are not KeyMapSetting are skipped.
    /// </summary>
    public void MakeClashingKeysNull(KeyMapSetting ourSettingsInstance)
    {
        // Lazy query. It is evaluated by the foreach below and keeps only entries whose key is
        // listed in SettingsKeys.KeyStrings.
        var keys = settingsDictionary.Where(kvp => SettingsKeys.KeyStrings.Contains(kvp.Key));

        Key ourSetting = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetKeySetting(ourSettingsInstance.SettingsInstance.Key);
        foreach (var kvp in keys)
        {
            if (!kvp.Key.Equals(ourSettingsInstance.SettingsInstance.Key))
            {
                if (kvp.Value is KeyMapSetting km)
                {
                    var theirSetting = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetKeySetting(kvp.Value.SettingsInstance.Key);
                    if (theirSetting == ourSetting)
                    {
                        km.SetValue(Key.None);
                    }
                }
            }
        }
    }
    

    /// <summary>
    /// Public entry that applies the profile's language, loads every widget from storage and saves
    /// them back.
    /// </summary>
    public void InitSettings()
    {
        // Set language immediately based on the player profile. Must update ALL strings for this to work correctly.
        var language = RenmeVia.Utils.LanguageHelpers.GetLanguageFromLocale(CampaignStateManager.Instance.PlayerProfileState.languageRegion);
        StringsController.Instance.UpdateLanguageAndRefresh(language, false, true);
        
        SetUpSettingsUIValues();
        SaveMenuSettingsToFile();
    }

    /// <summary>
    /// Sets the five mixer channels to 0. cachedAudioChannelLevels is left unchanged.
    /// </summary>
    public void ResetCachedSettingsForNewProfile()
    {
        ClearCachedMixerValues();
    }

    /// <summary>
    /// Unsubscribes the same handlers Start subscribed, looking up the same keys in
    /// settingsDictionary.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        SetListeners(false);
    }
    
    /// <summary>
    /// The menu is shown before values are reloaded. Each opening therefore discards unsaved widget
    /// edits and takes a fresh mixer snapshot for Cancel.
    /// </summary>
    public void Show()
    {
        ShowUI();
        SetUpSettingsUIValues();
    }

    /// <summary>
    /// Panels are built in the order General, Gameplay, Video, Audio, Controls, which fixes tab
    /// order. A panel is built only when its reference is set, and is hidden when none of its
    /// settings pass the platform filter. The gameplay panel reads its list from
    /// defaultInEditorDifficultySettings rather than gameSettings.
    /// </summary>
    private void InitAllSettings()
    {
        _panels = new List<GameObject>();
        
        // General Settings
        if (!generalSettingsPanel.gameObject.IsNull(nameof(generalSettingsPanel), MonoBehaviourName))
        {
            var active = InitSetting(gameSettings.GeneralSettings, generalSettingsPanel);
            generalSettingsPanel.gameObject.SetActive(active);
            languageDropdown.Init();
            // Keeps the open-source button below the widgets just generated in the general panel.
            openSourceButton.GetComponent<RectTransform>().SetAsLastSibling();
        }

        // Difficulty Settings
        if (!gameplaySettingsPanel.gameObject.IsNull(nameof(gameplaySettingsPanel), MonoBehaviourName))
        {
            var active = InitSetting(defaultInEditorDifficultySettings.difficultySettings, gameplaySettingsPanel);
            gameplaySettingsPanel.gameObject.SetActive(active);
            difficultyDropdown.Init();
        }

        // Video Settings
        if (!videoSettingsPanel.gameObject.IsNull(nameof(videoSettingsPanel), MonoBehaviourName))
        {
            var active = InitSetting(gameSettings.VideoSettings, videoSettingsPanel);
            videoSettingsPanel.gameObject.SetActive(active);

            if (currentPlatform == SettingsPlatform.Desktop)
                screenConfigurationSettings.Init();
            else
                screenConfigurationSettings.gameObject.SetActive(false);
        }
        
        // Audio Settings
        if (!audioSettingsPanel.gameObject.IsNull(nameof(audioSettingsPanel), MonoBehaviourName))
        {
            var active = InitSetting(gameSettings.AudioSettings, audioSettingsPanel);
            audioSettingsPanel.gameObject.SetActive(active);
        }
        
        // Controls Settings
        if (!controlsSettingsPanel.gameObject.IsNull(nameof(controlsSettingsPanel), MonoBehaviourName))
        {
            var active = InitSetting(gameSettings.ControlsSettings, controlsSettingsPanel);
            controlsSettingsPanel.gameObject.SetActive(active);
        }

        // Selecting tab 0 hides every panel in _panels except the first, which leaves only the
        // first panel visible.
        if (tabsPanel.childCount > 0)
        {
            PressTabButton(0);
        }
    }
    
    /// <summary>
    /// Creates a widget for each setting that passes ValidForPlatform and returns whether any did.
    /// Only then is the panel added to _panels and given a tab. The tab's label key is
    /// "Ui.MenuContent." plus the panel's name, so a panel named Audio gets "Ui.MenuContent.Audio".
    /// </summary>
    private bool InitSetting(List<SettingsInstance> settings, Transform uiRoot)
    {
        bool active = false;
        foreach (var settingsInstance in settings)
        {
            if (!ValidForPlatform(settingsInstance.platform, settingsInstance.platformDesktop)) 
                continue;
            
            active = true;
            var uiPrefab = GetSettingsWidget(settingsInstance.Type);
            var widget = MakeNewSetting(settingsInstance, uiPrefab, uiRoot);
            // A duplicate key still gets a widget instantiated in the panel, but that widget is
            // not registered and so is never loaded, saved or wired.
            if (!settingsDictionary.ContainsKey(settingsInstance.Key))
                settingsDictionary.Add(settingsInstance.Key, widget);
        }

        if (active)
        {
            _panels.Add(uiRoot.gameObject);
            var tab = Instantiate(tabButtonPrefab, tabsPanel);
            // The index is looked up when the tab is clicked, using the panel object captured for
            // this tab.
            tab.onClick.AddListener(() => PressTabButton(_panels.IndexOf(uiRoot.gameObject)));
            tab.GetComponentInChildren<TextMeshProUGUI>().gameObject.GetComponent<StringLookup>()
                .UpdateKeyAndRefresh("Ui.MenuContent." + uiRoot.name);
        }
        
        return active;
    }

    /// <summary>
    /// Two checks must both pass. On desktop, the desktop flags must include Windows. Then the
    /// platform must be All or include Desktop. For example, a setting marked Desktop whose desktop
    /// flags lack Windows is rejected by the first check.
    /// </summary>
    private bool ValidForPlatform(SettingsPlatform settingPlatform, SettingsPlatformDesktop settingsPlatformDesktop)
    {
        if (currentPlatform == SettingsPlatform.Desktop)
        {
            if (!settingsPlatformDesktop.HasFlag(currentPlatformDesktop))
            {
                return false;
            }
        }

        return settingPlatform == SettingsPlatform.All || (settingPlatform).HasFlag(currentPlatform);
    }
    
    /// <summary>
    /// An unhandled SettingsType throws, which aborts InitAllSettings partway through.
    /// </summary>
    private SettingsUIWidget GetSettingsWidget(SettingsType settingsType)
    {
        return settingsType switch
        {
            SettingsType.Toggle => gameSettings.toggleSettingPrefab,
            SettingsType.Slider => gameSettings.sliderSettingPrefab,
            SettingsType.Resolution => gameSettings.resolutionSettingPrefab,
            SettingsType.KeyMap => gameSettings.keyMapSettingPrefab,
            _ => throw new NotImplementedException(
                    $"{settingsType} not a implemented for type {nameof(SettingsType)}")
        };
    }
    
    /// <summary>
    /// Widgets are parented to the panel in list order, so the order of the setting list is the
    /// on-screen order.
    /// </summary>
    private SettingsUIWidget MakeNewSetting(SettingsInstance settingsInstance, SettingsUIWidget uiPrefab,Transform panel)
    {
        var settingsUIWidget = Instantiate(uiPrefab, panel);
        settingsUIWidget.InitSetting(settingsInstance);
        return settingsUIWidget;
    }
    
    /// <summary>
    /// Widgets lacking a SettingsInstance are logged and skipped. The dropdowns and screen
    /// configuration load after the widgets.
    /// </summary>
    public void SetUpSettingsUIValues()
    {
        SettingUp = true;
        
        // Load settings
        foreach (var settingsUIWidget in settingsDictionary.Values)
        {
            if (settingsUIWidget.SettingsInstance == null)
            {
                LogErrorMessage("SettingsHandler Unable to set UI values for widget, SettingsInstance is missing.");
                continue;
            }

            LoadSettingOntoWidget(settingsUIWidget);
        }
        
        difficultyDropdown.Load();
        languageDropdown.Load();
        
        if (currentPlatform == SettingsPlatform.Desktop)
            screenConfigurationSettings.Load();
        
        // Cache mixer levels
        CacheAudioMixerLevels();

        SettingUp = false;
    }

    /// <summary>
    /// Picks where a widget's value comes from. Difficulty keys read the profile's difficultyState
    /// directly. Other toggles and sliders read PlayerPrefs when SettingsKeys.UsePlayerPrefs allows
    /// it, otherwise the profile's settingsState, each with a fallback default. Resolution derives
    /// from the current screen size, and key maps read settingsState. Any other type throws.
    /// </summary>
    private void LoadSettingOntoWidget(SettingsUIWidget settingsUIWidget)
    {
        var settingsInstance = settingsUIWidget.SettingsInstance;
        switch (settingsInstance.Type)
        {
            case SettingsType.Toggle:
            {
                // These five toggles bypass both PlayerPrefs and settingsState and mirror
                // difficultyState fields.
                if (settingsInstance.Key.Equals("EnableRecyclingModeOnDefeat"))
                {
                    settingsUIWidget.SetValue(CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableRecyclingModeOnDefeat);
                    break;
                }

                if (settingsInstance.Key.Equals("EnableBuildingUnlocks"))
                {
                    settingsUIWidget.SetValue(CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableBuildingUnlocks);
                    break;
                }

                if (settingsInstance.Key.Equals("EnableTutorials"))
                {
                    settingsUIWidget.SetValue(CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableTutorials);
                    break;
                }
                
                if (settingsInstance.Key.Equals("EnableZenMode"))
                {
                    settingsUIWidget.SetValue(CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableZenMode);
                    break;
                }
                
                if (settingsInstance.Key.Equals("EnableHints"))
                {
                    settingsUIWidget.SetValue(CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableHints);
                    break;
                }
                
                bool value;
                
                if (SettingsKeys.UsePlayerPrefs(settingsInstance.Key))
                {
                    // Only a stored 1 reads as true. A stored 2 reads as false, while the
                    // settingsState path would turn a default of 2 into true via
                    // Convert.ToBoolean.
                    value = IntToBool(PlayerPrefs.GetInt(settingsInstance.Key, settingsInstance.defaultValue));
                }
                else
                {
                    value = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetBoolSetting(settingsInstance.Key, Convert.ToBoolean(settingsInstance.defaultValue));
                }
                
                // Records the loaded fullscreen state for later comparison with the widget.
                if (settingsInstance.Key.Equals("Fullscreen"))
                    _cachedFullScreen = value;
                
                settingsUIWidget.SetValue(value);
                break;
            }
            case SettingsType.Slider:
            {
                if (settingsInstance.Key.Equals("StartingCurrency"))
                {
                    // startingCurrency is cast to float for the slider; OnSaveSliderFloat rounds
                    // it back to an int.
                    settingsUIWidget.SetValue((float)CampaignStateManager.Instance.PlayerProfileState.difficultyState.startingCurrency);
                    break;
                }

                if (settingsInstance.Key.Equals("BuildingCostMultiplier"))
                {
                    settingsUIWidget.SetValue(CampaignStateManager.Instance.PlayerProfileState.difficultyState.buildingCostMultiplier);
                    break;
                }
                
                if (settingsInstance.Key.Equals("AnimalHappinessGoalMultiplier"))
                {
                    settingsUIWidget.SetValue(CampaignStateManager.Instance.PlayerProfileState.difficultyState.animalHappinessGoalMultiplier);
                    break;
                }
                
                if (settingsInstance.Key.Equals("AnimalNeedsMultiplier"))
                {
                    settingsUIWidget.SetValue(CampaignStateManager.Instance.PlayerProfileState.difficultyState.animalNeedsMultiplier);
                    break;
                }

                // For a mixer channel, the fallback default is the mixer's current value. If the
                // channel is not in audioChannelNames, the fallback is the instance's
                // defaultSliderValue.
                float hasMixerVolume = 0;
                bool isMixerSetting = audioChannelNames != null && audioChannelNames.Contains(settingsInstance.Key);
                
                // Channels in audioChannelNames passed GetFloat in Awake, so this read is expected
                // to succeed. The return value is ignored.
                if (isMixerSetting) mixer.GetFloat(settingsInstance.Key, out hasMixerVolume);
                
                float sliderValue;
                
                if (SettingsKeys.UsePlayerPrefs(settingsInstance.Key))
                {
                    sliderValue = PlayerPrefs.GetFloat(settingsInstance.Key, isMixerSetting ? hasMixerVolume : settingsInstance.defaultSliderValue);
                }
                else
                {
                    sliderValue = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetFloatSetting(settingsInstance.Key, isMixerSetting ? hasMixerVolume : settingsInstance.defaultSliderValue);
                }
                
                // Any value of zero or below becomes 1. For example, a mixer channel at -20 with
                // nothing stored falls back to -20 and the slider shows 1.
                if (sliderValue <= 0)
                    sliderValue = 1;

                settingsUIWidget.SetValue(sliderValue);
                break;
            }
            case SettingsType.Resolution:
            {
                UpdateInitialResolution(settingsUIWidget);
                break;
            }
            case SettingsType.KeyMap:
            {
                // The inner break only leaves the foreach. A key not listed in KeyStrings leaves
                // the widget unchanged.
                foreach (var keyString in SettingsKeys.KeyStrings)
                {
                    if (settingsInstance.Key.Equals(keyString))
                    {
                        settingsUIWidget.SetValue(CampaignStateManager.Instance.PlayerProfileState.settingsState.GetKeySetting(keyString));
                        break;
                    }
                }

                break;
            }
            default:
                throw new NotImplementedException($"{settingsInstance.Type} not a implemented for type {nameof(SettingsType)}");
        }
    }

    /// <summary>
    /// Restyles every child of tabsPanel: normal colour, border sprite and image colour, with
    /// selected values only for the child at tabIndex. Each child must have a Button whose
    /// targetGraphic is an Image, and child order must match _panels order.
    /// </summary>
    private void PressTabButton(int tabIndex)
    {
        for (int i = 0; i < tabsPanel.childCount; ++i)
        {
            Button tabButton = tabsPanel.GetChild(i).GetComponent<Button>();
            ColorBlock cb = tabButton.colors;
            cb.normalColor = i == tabIndex ? ColorHandler.Instance.tabSelectedBorderColor : ColorHandler.Instance.tabDefaultBorderColor;
            tabButton.colors = cb;
            ((Image)tabButton.targetGraphic).sprite = i == tabIndex ? activeTabBorder : inactiveTabBorder;
            tabButton.GetComponent<Image>().color = i == tabIndex ? ColorHandler.Instance.tabSelectedColor : ColorHandler.Instance.tabDefaultColor;
        }
        
        EnableCorrectPanelForTab(tabIndex);
    }
    
    /// <summary>
    /// Activates only the panel at tabIndex and calls Enabled on each direct child that is a
    /// settings widget. Widgets nested deeper are not reached.
    /// </summary>
    private void EnableCorrectPanelForTab(int tabIndex)
    {
        foreach (var panel in _panels)
        {
            if (tabIndex == _panels.IndexOf(panel))
            {
                panel.SetActive(true);
                bool hasKeyMapSetting = false;
                foreach (Transform child in panel.transform)
                {
                    if (child.TryGetComponent(out SettingsUIWidget widget))
                    {
                        widget.Enabled();
                        if (widget is KeyMapSetting)
                        {
                            hasKeyMapSetting = true;
                        }
                    }
                }
                // Reset to defaults only concerns key bindings, so it is visible only when the
                // active panel holds a KeyMapSetting.
                resetToDefaultsButton.gameObject.SetActive(hasKeyMapSetting);
            }
            else
            {
                panel.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Logs and returns when no mixer is assigned. Otherwise the snapshot is rebuilt from the mixer
    /// and UiScaler.
    /// </summary>
    private void CacheAudioMixerLevels()
    {
        if (mixer == null)
        {
            LogErrorMessage("SettingsHandler Unable to cache audio mixer levels. mixer is null");
            return;
        }

        // Clear is required because Dictionary.Add throws on an existing key and this runs on
        // every SetUpSettingsUIValues.
        cachedAudioChannelLevels.Clear();
        
        mixer.GetFloat("MasterVolume", out var cachedMaster);
        mixer.GetFloat("AmbienceVolume", out var cachedAmbience);
        mixer.GetFloat("SFXVolume", out var cachedEffects);
        mixer.GetFloat("MusicVolume", out var cachedMusic);
        mixer.GetFloat("ThunderVolume", out var cachedThunder);

        // The UI scale is stored with the volumes so that Cancel also reverts a scale change made
        // live by the UiScaling slider.
        var cachedUIScale = UiScaler.UiScaleFactor;
        
        cachedAudioChannelLevels.Add("MasterVolume", cachedMaster);
        cachedAudioChannelLevels.Add("AmbienceVolume", cachedAmbience);
        cachedAudioChannelLevels.Add("SFXVolume", cachedEffects);
        cachedAudioChannelLevels.Add("MusicVolume", cachedMusic);
        cachedAudioChannelLevels.Add("ThunderVolume", cachedThunder);
        cachedAudioChannelLevels.Add("UiScaling", cachedUIScale);
    }

    private void ClearCachedMixerValues()
    {
        if (mixer == null)
        {
            LogErrorMessage("SettingsHandler Unable to cache audio mixer levels. mixer is null");
            return;
        }

        mixer.SetFloat("MasterVolume",0);
        mixer.SetFloat("AmbienceVolume",0);
        mixer.SetFloat("SFXVolume",0);
        mixer.SetFloat("MusicVolume",0);
        mixer.SetFloat("ThunderVolume",0);
    }
    
    /// <summary>
    /// Rebuilds the list from scratch. A channel the mixer does not expose is logged and left out,
    /// so a slider with that key loads like an ordinary slider.
    /// </summary>
    private void ValidateAudioMixerChannelNames()
    {
        audioChannelNames.Clear();
        
        ValidateAudioMixerChannel("MasterVolume", audioChannelNames);
        ValidateAudioMixerChannel("AmbienceVolume", audioChannelNames);
        ValidateAudioMixerChannel("SFXVolume", audioChannelNames);
        ValidateAudioMixerChannel("MusicVolume", audioChannelNames);
        ValidateAudioMixerChannel("ThunderVolume", audioChannelNames);
    }

    /// <summary>
    /// Reads the channel live from the mixer, not from the snapshot. Values below -35 count as
    /// muted, so the -80 set by SetThunderVolumeToZero returns true and 0 returns false.
    /// </summary>
    public bool IsThunderMuted()
    {
        mixer.GetFloat("ThunderVolume", out var cachedThunder);
        return cachedThunder < -35;
    }
    
    /// <summary>
    /// The boolean result of GetFloat serves as the existence test; the read value is discarded.
    /// </summary>
    private void ValidateAudioMixerChannel(string channelName, List<string> channelNames)
    {
        if (!mixer.GetFloat(channelName, out var volume))
        {
            LogErrorMessage($"{channelName} audio mixer channel name does not exist!");
            return;
        }
        
        channelNames.Add(channelName);
    }

    /// <summary>
    /// Starts from the last entry in the deduplicated list and moves to the entry matching the
    /// current screen size. Index 0 is then replaced by the last index. With [1280x720, 1920x1080,
    /// 2560x1440], a 1920x1080 screen gives index 1, while 1280x720 gives 0 and becomes 2. At least
    /// one resolution is required, as index Length - 1 is read.
    /// </summary>
    private void UpdateInitialResolution(SettingsUIWidget settingsUIWidgetResolution)
    {
        Resolution[] resolutions = GetScreenResolutions();
        int desiredResolutionIndex = resolutions.Length - 1;

        // Delete the messed up entry
        if (SettingsKeys.UsePlayerPrefs("Resolution"))
        {
            if (PlayerPrefs.HasKey("Resolution") && PlayerPrefs.GetInt("Resolution") == 0)
            {
                PlayerPrefs.DeleteKey("Resolution");
                PlayerPrefs.Save();
            }
        }
        
        for (int index = 0; index < resolutions.Length; ++index)
        {
            Resolution resolution = resolutions[index];

            if (resolution.width == Screen.width && resolution.height == Screen.height)
            {
                desiredResolutionIndex = index;
                break;
            }
        }
        
        // Last time I did a PlayerPrefs.DeleteKey(SettingsKeys.Resolution); it set this to zero on deletion and a few restarts.
        // We should not allow setting resolution to zero.
        if (desiredResolutionIndex <= 0)
            desiredResolutionIndex = resolutions.Length - 1;
        
        // Cached for ShowResolutionChangedDialog, which compares it with the widget's
        // ResolutionIndex.
        _cachedResolution.SaveResolutionIndex = desiredResolutionIndex;
        _cachedResolution.SaveResolution = resolutions[desiredResolutionIndex];
        
        // The widget receives an index into GetScreenResolutions, not a Resolution.
        settingsUIWidgetResolution.SetValue(desiredResolutionIndex);
    }

    /// <summary>
    /// Keeps one Resolution per width and height. Scanning Screen.resolutions from the end means
    /// the last entry for each size wins. Reversing the values puts the sizes back in source order
    /// when the dictionary enumerates in insertion order. For example, [800x600@60, 800x600@75,
    /// 1024x768@60] yields [800x600@75, 1024x768@60].
    /// </summary>
    public Resolution[] GetScreenResolutions()
    {
        Dictionary<Tuple<int, int>, Resolution> resolutionsDictionary = new Dictionary<Tuple<int, int>, Resolution>();
        Resolution[] resolutions = Screen.resolutions;
        for(int i = resolutions.Length - 1; i >= 0; i--)
        {
            var tupleForDictionary = new Tuple<int, int>(resolutions[i].width, resolutions[i].height);
            if(!resolutionsDictionary.ContainsKey(tupleForDictionary))
            {
                resolutionsDictionary.Add(tupleForDictionary, resolutions[i]);
            }
        }

        return resolutionsDictionary.Values.Reverse().ToArray();
    }
    
    /// <summary>
    /// Each known key is wired only if a widget for it was registered. GetSetting&lt;T&gt; throws
    /// InvalidCastException when the registered widget has a different type than expected here.
    /// Called with true from Start and false from OnDestroy.
    /// </summary>
    private void SetListeners(bool addListener)
    {
        if (SettingsKeyAvailable("Vsync")) SetToggleSave(GetSetting<ToggleSetting>("Vsync"), addListener);
        if (SettingsKeyAvailable("EdgePanningEnabled")) SetToggleSave(GetSetting<ToggleSetting>("EdgePanningEnabled"), addListener);
        if (SettingsKeyAvailable("EnableScreenShake")) SetToggleSave(GetSetting<ToggleSetting>("EnableScreenShake"), addListener);
        if (SettingsKeyAvailable("Fullscreen")) SetToggleSave(GetSetting<ToggleSetting>("Fullscreen"), addListener);
        if (SettingsKeyAvailable("ForceLinearRenderTextures")) SetToggleSave(GetSetting<ToggleSetting>("ForceLinearRenderTextures"), addListener);
        
        // MaxZoom is wired for saving only. OnSaveSliderFloat persists it without applying
        // anything.
        if (SettingsKeyAvailable("MaxZoom")) SetSliderSave(GetSetting<SliderSetting>("MaxZoom"), addListener);

        if (SettingsKeyAvailable("Resolution")) SetResolutionChanged(GetSetting<ResolutionSettings>("Resolution"), addListener);
        if (SettingsKeyAvailable("LodDistance")) SetSliderSave(GetSetting<SliderSetting>("LodDistance"), addListener);
        
        if (SettingsKeyAvailable("StartingCurrency")) { SetSliderSave(GetSetting<SliderSetting>("StartingCurrency"), addListener); }
        if (SettingsKeyAvailable("BuildingCostMultiplier")) { SetSliderSave(GetSetting<SliderSetting>("BuildingCostMultiplier"), addListener); }
        if (SettingsKeyAvailable("AnimalHappinessGoalMultiplier")) { SetSliderSave(GetSetting<SliderSetting>("AnimalHappinessGoalMultiplier"), addListener); }
        if (SettingsKeyAvailable("AnimalNeedsMultiplier")) { SetSliderSave(GetSetting<SliderSetting>("AnimalNeedsMultiplier"), addListener); }
        if (SettingsKeyAvailable("EnableRecyclingModeOnDefeat")) { SetToggleSave(GetSetting<ToggleSetting>("EnableRecyclingModeOnDefeat"), addListener); }
        if (SettingsKeyAvailable("EnableBuildingUnlocks")) { SetToggleSave(GetSetting<ToggleSetting>("EnableBuildingUnlocks"), addListener); }
        if (SettingsKeyAvailable("EnableTutorials")) { SetToggleSave(GetSetting<ToggleSetting>("EnableTutorials"), addListener); }
        if (SettingsKeyAvailable("EnableHints")) { SetToggleSave(GetSetting<ToggleSetting>("EnableHints"), addListener); }
        if (SettingsKeyAvailable("EnableZenMode")) { SetToggleSave(GetSetting<ToggleSetting>("EnableZenMode"), addListener); }
        if (SettingsKeyAvailable("EnableAbilityPopupsAndTooltips")) { SetToggleSave(GetSetting<ToggleSetting>("EnableAbilityPopupsAndTooltips"), addListener); }
        
        // Volume and UI-scale sliders get a live value-changed callback, so the mixer or scale
        // changes while dragging. SetSliderListener also subscribes the save handler.
        if (SettingsKeyAvailable("MasterVolume")) SetSliderListener(GetSetting<SliderSetting>("MasterVolume"), (value) => SetAudioMixerLevel(value, "MasterVolume"), addListener);
        if (SettingsKeyAvailable("AmbienceVolume")) SetSliderListener(GetSetting<SliderSetting>("AmbienceVolume"), (value) => SetAudioMixerLevel(value, "AmbienceVolume"), addListener);
        if (SettingsKeyAvailable("SFXVolume")) SetSliderListener(GetSetting<SliderSetting>("SFXVolume"), (value) => SetAudioMixerLevel(value, "SFXVolume"), addListener);
        if (SettingsKeyAvailable("MusicVolume")) SetSliderListener(GetSetting<SliderSetting>("MusicVolume"), (value) => SetAudioMixerLevel(value, "MusicVolume"), addListener);
        if (SettingsKeyAvailable("ThunderVolume")) SetSliderListener(GetSetting<SliderSetting>("ThunderVolume"), (value) => SetAudioMixerLevel(value, "ThunderVolume"), addListener);
        if (SettingsKeyAvailable("UiScaling")) SetSliderListener(GetSetting<SliderSetting>("UiScaling"), (value) => { UiScaler.UiScaleFactor = value; }, addListener);
        
        SetButtonListeners(addListener);
    }

    /// <summary>
    /// Subscribe and unsubscribe use the same method group, so false undoes what true did.
    /// </summary>
    private void SetSliderSave(SliderSetting sliderWidget, bool addListener)
    {
        if (addListener) sliderWidget.SaveSettingSlider += OnSaveSliderFloat;
        else sliderWidget.SaveSettingSlider -= OnSaveSliderFloat;
    }
    
    private void SetToggleSave(ToggleSetting toggleWidget, bool addListener)
    {
        if (addListener) toggleWidget.SaveSettingBool += OnSaveBool;
        else toggleWidget.SaveSettingBool -= OnSaveBool;
    }
    
    private void SetResolutionChanged(ResolutionSettings resolutionWidget, bool addListener)
    {
        if (addListener) resolutionWidget.SaveSettingResolutionIndex += OnSaveResolution;
        else resolutionWidget.SaveSettingResolutionIndex -= OnSaveResolution;
    }
    
    /// <summary>
    /// Applies the side effect for the key, then writes the value to the profile's settingsState
    /// and to PlayerPrefs as 1 or 0, flushing PlayerPrefs. Both stores are written whatever
    /// UsePlayerPrefs says. An unknown key throws before anything is stored.
    /// </summary>
    private void OnSaveBool(string key, bool value)
    {
        switch (key)
        {
            case "Vsync":
                // true gives a vSyncCount of 1, false gives 0.
                QualitySettings.vSyncCount = Convert.ToInt32(value);
                break;
            case "Fullscreen":
                Screen.fullScreen = value;
                CameraController.IsFullScreen(value);
                break;
            case "EdgePanningEnabled":
                CameraController.AllowEdgePanning(value);
                break;
            case "EnableScreenShake":
                CameraController.AllowScreenShake(value);
                break;
            case "EnableRecyclingModeOnDefeat":
                CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableRecyclingModeOnDefeat = value;
                break;
            case "EnableBuildingUnlocks":
                CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableBuildingUnlocks = value;
                break;
            case "EnableTutorials":
                CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableTutorials = value;
                break;
            case "EnableHints":
                CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableHints = value;
                break;
            case "EnableZenMode":
                CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableZenMode = value;
                break;
            case "EnableAbilityPopupsAndTooltips":
                CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableAbilityBuildingPopups = value;
                break;
            case "ForceLinearRenderTextures":
                Atlas.ForceLinearRenderTextures(value);
                break;
            default:
                throw new NotImplementedException($"Bool toggle setting for Player pref Key: {key} not a implemented. Save aborted");
        }

        CampaignStateManager.Instance.PlayerProfileState.settingsState.SetBoolSetting(key, value);
        PlayerPrefs.SetInt(key, BoolToInt(value));
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// Applies the side effect for the key, then stores the raw slider value in settingsState and
    /// PlayerPrefs. Difficulty fields take Mathf.RoundToInt of the value, which rounds halves to
    /// even: 1.4 gives 1 and 2.5 gives 2, while 2.5 itself is what gets persisted. Volumes pass
    /// through AudioUtils.SliderToMixer before reaching the mixer.
    /// </summary>
    private void OnSaveSliderFloat(string key, float sliderValue)
    {
        switch (key)
        {
            case "UiScaling": UiScaler.UiScaleFactor = sliderValue; break;
            case "StartingCurrency": CampaignStateManager.Instance.PlayerProfileState.difficultyState.startingCurrency = Mathf.RoundToInt(sliderValue); break;
            case "BuildingCostMultiplier": CampaignStateManager.Instance.PlayerProfileState.difficultyState.buildingCostMultiplier = Mathf.RoundToInt(sliderValue); break;
            case "AnimalHappinessGoalMultiplier": CampaignStateManager.Instance.PlayerProfileState.difficultyState.animalHappinessGoalMultiplier = Mathf.RoundToInt(sliderValue); break;
            case "AnimalNeedsMultiplier": CampaignStateManager.Instance.PlayerProfileState.difficultyState.animalNeedsMultiplier = Mathf.RoundToInt(sliderValue); break;
            case "LodDistance": QualitySettings.lodBias = sliderValue; break;
            case "MasterVolume": mixer.SetFloat("MasterVolume", AudioUtils.SliderToMixer(sliderValue)); break;
            case "AmbienceVolume": mixer.SetFloat("AmbienceVolume", AudioUtils.SliderToMixer(sliderValue)); break;
            case "SFXVolume": mixer.SetFloat("SFXVolume", AudioUtils.SliderToMixer(sliderValue)); break;
            case "ThunderVolume": mixer.SetFloat("ThunderVolume", AudioUtils.SliderToMixer(sliderValue)); break;
            case "MusicVolume": mixer.SetFloat("MusicVolume", AudioUtils.SliderToMixer(sliderValue)); break;
            case "MaxZoom":
                break;
            default:
                throw new NotImplementedException($"Float slider setting for Player pref Key: {key} not a implemented. Save aborted");
        }

        CampaignStateManager.Instance.PlayerProfileState.settingsState.SetFloatSetting(key, sliderValue);
        PlayerPrefs.SetFloat(key, sliderValue);
        PlayerPrefs.Save();
    }

    private void OnSaveResolution(string key, ResolutionSettingSave resolution)
    {
        // Don't save resolutions changes here, we will ask the player to confirm.
    }
    
    /// <summary>
    /// Each button is wired only when its reference is set; false removes the same method groups.
    /// </summary>
    private void SetButtonListeners(bool addListener)
    {
        if (addListener)
        {
            if (!acceptButton.IsNull(nameof(acceptButton), MonoBehaviourName))
                acceptButton.onClick.AddListener(OnAcceptClicked);

            if (!cancelButton.IsNull(nameof(cancelButton), MonoBehaviourName))
                cancelButton.onClick.AddListener(OnCancelClicked);

            if (!resetToDefaultsButton.IsNull(nameof(resetToDefaultsButton), MonoBehaviourName))
                resetToDefaultsButton.onClick.AddListener(OnResetToDefaultsClicked);
        }
        else
        {
            if (!acceptButton.IsNull(nameof(acceptButton), MonoBehaviourName))
                acceptButton.onClick.RemoveListener(OnAcceptClicked);

            if (!cancelButton.IsNull(nameof(cancelButton), MonoBehaviourName))
                cancelButton.onClick.RemoveListener(OnCancelClicked);

            if (!resetToDefaultsButton.IsNull(nameof(resetToDefaultsButton), MonoBehaviourName))
                resetToDefaultsButton.onClick.RemoveListener(OnResetToDefaultsClicked);
        }
    }
    
    /// <summary>
    /// Only the mixer channels and UI scale are reverted here. Other widget edits remain until Show
    /// reloads values from storage.
    /// </summary>
    public void OnCancelClicked()
    {
        HideUI();
        ResetAudioMixerLevels();
    }

    /// <summary>
    /// After confirmation, resets every KeyMap entry of the controls list through the dictionary
    /// indexer. Every such key must be registered, or the indexer throws.
    /// </summary>
    private void OnResetToDefaultsClicked()
    {
        MessageHandler.Instance.CreateConfirmationDialog("Ui.MenuContent.KeyResetToDefault", "Ui.MenuContent.KeyResetToDefaultConfirm", "", () => 
        {
            foreach (var control in gameSettings.ControlsSettings)
            {
                if (control.Type == SettingsType.KeyMap && settingsDictionary[control.Key] is KeyMapSetting keyMapSetting)
                    keyMapSetting.ResetToDefault();
            }
        }, -1f);
    }
    
    /// <summary>
    /// Restores the snapshot from CacheAudioMixerLevels, including UiScaling.
    /// </summary>
    private void ResetAudioMixerLevels()
    {
        if (mixer == null)
        {
            LogErrorMessage("SettingsHandler Unable to set audio. mixer is null");
            return;
        }
        
        mixer.SetFloat("MasterVolume", cachedAudioChannelLevels["MasterVolume"]);
        mixer.SetFloat("AmbienceVolume", cachedAudioChannelLevels["AmbienceVolume"]);
        mixer.SetFloat("MusicVolume", cachedAudioChannelLevels["MusicVolume"]);
        mixer.SetFloat("SFXVolume", cachedAudioChannelLevels["SFXVolume"]);
        mixer.SetFloat("ThunderVolume", cachedAudioChannelLevels["ThunderVolume"]);
        UiScaler.UiScaleFactor = cachedAudioChannelLevels["UiScaling"];
    }

    /// <summary>
    /// The three ToZero methods set -80 directly on the mixer. The snapshot and the stored slider
    /// values are left unchanged.
    /// </summary>
    public void SetAmbienceVolumeToZero()
    {
        mixer.SetFloat("AmbienceVolume", -80);
    }
    public void SetEffectsVolumeToZero()
    {
        mixer.SetFloat("SFXVolume", -80);
    }
    
    public void SetThunderVolumeToZero()
    {
        mixer.SetFloat("ThunderVolume", -80);
    }
    
    /// <summary>
    /// The menu hides and the resolution confirmation is requested before saving. The subscribed
    /// handlers write into the profile's settingsState and difficultyState, so the profile is saved
    /// last.
    /// </summary>
    private void OnAcceptClicked()
    {
        HideUI();
        Debug.Log($"!!! OnAcceptClicked");
        screenConfigurationSettings.ShowResolutionChangedConfirmation();
        SaveMenuSettingsToFile();
        CameraController.SetDefaultCursorLockState();
        CampaignStateManager.Instance.SaveCurrentPlayerProfile();
    }

    /// <summary>
    /// Asks every registered widget to save, then saves the difficulty and language dropdowns. The
    /// difficulty is pushed to GameController only in the main scene and only when a GameController
    /// exists.
    /// </summary>
    public void SaveMenuSettingsToFile()
    {
        foreach (var settingsUIWidget in settingsDictionary.Values)
        {
            settingsUIWidget.TriggerSave();
        }
        
        difficultyDropdown.Save();
        if (SceneReferences.Instance.IsCurrentSceneMain && GameController.Instance)
        {
            GameController.Instance.UpdateWithDifficultySetting();
        }
        
        languageDropdown.Save();
    }

    public void Hide()
    {
        HideUI();
    }

    /// <summary>
    /// With no tweener, this logs and returns without invoking HideMenu.
    /// </summary>
    private void HideUI()
    {
        if (uiTweener == null)
        {
            LogErrorMessage("SettingsHandler Unable to hide settings menu. Tweener is null");
            return;
        }
        
        uiTweener.Hide(false, false);
        HideMenu?.Invoke();
    }

    /// <summary>
    /// Each opening reselects the first tab before the tween starts.
    /// </summary>
    private void ShowUI()
    {
        if (uiTweener == null)
        {
            LogErrorMessage("SettingsHandler Unable to show settings menu. Tweener is null");
            return;
        }

        if (tabsPanel.childCount > 0)
        {
            PressTabButton(0);
        }
        
        uiTweener.Show();
    }
    
    private void SetAudioMixerLevel(float value, string key)
    {
        mixer.SetFloat(key, AudioUtils.SliderToMixer(value));
    }
    
    /// <summary>
    /// Registers the live callback and the save handler together, so sliders wired here need no
    /// separate SetSliderSave call.
    /// </summary>
    private void SetSliderListener(SliderSetting sliderSetting, UnityAction<float> callback, bool addListener)
    {
        if (sliderSetting == null) return;

        if (addListener)
        {
            sliderSetting.OnSliderValueChanged.AddListener(callback);
            sliderSetting.SaveSettingSlider += OnSaveSliderFloat;
        }
        else
        {
            sliderSetting.OnSliderValueChanged.RemoveListener(callback);
            sliderSetting.SaveSettingSlider -= OnSaveSliderFloat;
        }
    }
    
    private bool SettingsKeyAvailable(string key)
    {
        return settingsDictionary.ContainsKey(key);
    }
    
    /// <summary>
    /// Returns null for an unregistered key instead of throwing.
    /// </summary>
    private SettingsUIWidget GetSetting(string key)
    {
        return settingsDictionary.TryGetValue(key, out var setting) ? setting : null;
    }
    
    /// <summary>
    /// Throws InvalidCastException for a missing key as well as a wrong type, since null never
    /// matches TSettings. For example, GetSetting&lt;SliderSetting&gt;("Vsync") throws when Vsync
    /// is a toggle.
    /// </summary>
    public TSettings GetSetting<TSettings>(string settingName) where TSettings : class
    {
        if (GetSetting(settingName) is TSettings settings)
        {
            return settings;
        }
        
        throw new InvalidCastException(
            $"Trying to retrieve an invalid setting for {settingName} type Expected {typeof(TSettings)}");
    }

    /// <summary>
    /// When the previous interaction mode was the debug menu, this only hides the pause menu.
    /// Otherwise it hides the pause menu and switches to DebugMenuInteractionMode.
    /// </summary>
    public void EnterDebugMenuMode()
    {
        if (GameController.Instance.PreviousInteractionMode is DebugMenuInteractionMode)
        {
            PauseMenu.Instance.Hide(true);
            return;
        }
        
        PauseMenu.Instance.Hide(false);
        GameController.Instance.ChangeInteractionMode<DebugMenuInteractionMode>(true);
    }
    
    /// <summary>
    /// The dialog opens only if the resolution index or the fullscreen state differs from the
    /// loaded values. Its callback reapplies the cached fullscreen value through OnSaveBool.
    /// </summary>
    private void ShowResolutionChangedDialog()
    {
        if (!SettingsKeyAvailable("Resolution") || !SettingsKeyAvailable("Fullscreen")) return;

        var settingsUiWidgetResolution = GetSetting<ResolutionSettings>("Resolution");
        if (settingsUiWidgetResolution == null) return;
        
        var settingsUiWidgetFullScreen = GetSetting<ToggleSetting>("Fullscreen");
        if (settingsUiWidgetFullScreen == null) return;
        
        if (_cachedResolution.SaveResolutionIndex != settingsUiWidgetResolution.ResolutionIndex || _cachedFullScreen != settingsUiWidgetFullScreen.GetValue())
        {
            MessageHandler.Instance.ConfirmResolutionDialog(10, null, () =>
                                                                      {
                                                                          OnSaveResolution("Resolution", _cachedResolution);
                                                                          OnSaveBool("Fullscreen", _cachedFullScreen);
                                                                      });
        }
    }

    private void LogErrorMessage(string message)
    {
        Debug.LogError(message);
    }
    
    private int BoolToInt(bool b)
    {
        return b ? 1 : 0;
    }

    /// <summary>
    /// Only 1 maps to true; 2 or -1 map to false.
    /// </summary>
    private bool IntToBool(int i)
    {
        return i == 1;
    }
}
