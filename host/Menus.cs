// The menus: pause, save, load and the options menu in the game scene; the main menu's dialogs and profile slot delete
// buttons; the settings screen's resolution and key-map prefabs; the quality profile selectors of the boot and game scenes.
using System;
using System.Collections.Generic;
using BitCode.Profiles.Rules;
using Global;
using Menus;
using Menus.MenuElements;
using RenmeVia.Profiles.ProfileImplementations;
using RenmeVia.Profiles.ProfileSelectors;
using RenmeVia.Profiles.QualityProfiles;
using RenmeVia.Profiles.StateProviders;
using RTLTMPro;
using Settings;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils.UiAnimation;
using View.Handlers;
using View.UiHelpers.Panels;
using static Host.Scenes;

namespace Host
{
    static class Menus
    {
        const string Quality = "Settings/Quality/";

        /// <summary>Main: the pause menu with its buttons wired as the scene wires them, the save and load menus with their
        /// list entry prefabs, the options menu, and the camera's max zoom profile.</summary>
        public static void Game()
        {
            var settings = UnityEngine.Object.FindObjectOfType<SettingsHandler>();
            // The menus over the HUD: the pause menu's buttons in a column mid-screen; over it the save and load menus, their
            // lists at the left, their name and buttons at the right.
            var pause = Root<PauseMenu>("PauseMenu");
            ScreenCanvas(pause, 1);
            pause.gameObject.AddComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            Set(pause, "uiTweener", Hidden(pause));
            Press(pause, "resumeButton", pause.PressResume);
            Press(pause, "saveButton", pause.PressSave);
            Press(pause, "loadButton", pause.PressLoad);
            // The settings screen is the options the pause menu opens (PauseMenu.Hide closes it).
            Press(pause, "optionsButton", settings.Show);
            foreach (var (field, press) in new (string, UnityAction)[] { ("returnToMainMenuButton", pause.PressMainMenu),
                         ("restartMapButton", pause.PressRestartMap), ("restartTierButton", pause.PressRestartTier),
                         ("returnToWorldMapButton", pause.PressWorldMap), ("screenshotModeButton", pause.ToggleScreenshotMode) })
                Set(pause, field, Press(pause, field, press));
            Set(pause, "exitButton", Press(pause, "exitButton", pause.PressExit).gameObject);
            Set(pause, "screenshotModeText", Text(pause, "screenshotModeText"));
            Set(pause, "seedDisplay", Text(pause, "seedDisplay").gameObject);
            foreach (RectTransform row in pause.transform) Size(row, 300f, 60f);

            var save = Root<SaveMenu>("SaveMenu");
            ScreenCanvas(save, 2);
            Set(save, "uiTweener", Hidden(save));
            Set(save, "listParent", Place(Ui<VerticalLayoutGroup>(save, "List"), 0.5f, 0.5f, -300f, 300f).transform);
            Set(save, "saveButtonPrefab", Entry<SaveButton>(e => e.PressButton));
            Set(save, "savePath", Place(Child<TMP_InputField>(save, "SaveName"), 0.5f, 0.5f, 200f, 100f).gameObject.AddComponent<SavePath>());
            Place(Press(save, "saveButton", save.Save), 0.5f, 0.5f, 200f);
            Place(Press(save, "closeButton", save.Hide), 0.5f, 0.5f, 200f, -100f);

            var load = Root<LoadMenu>("LoadMenu");
            ScreenCanvas(load, 2);
            Set(load, "uiTweener", Hidden(load));
            Set(load, "listParent", Place(Ui<VerticalLayoutGroup>(load, "List"), 0.5f, 0.5f, -300f, 300f).transform);
            Set(load, "loadButtonPrefab", Entry<LoadButton>(e => e.PressButton));
            Place(Press(load, "closeButton", load.Hide), 0.5f, 0.5f, 200f, -100f);

            var options = Root<OptionsMenu>("OptionsMenu");
            Set(options, "uiTweener", Hidden(options));
            Set(options, "mixer", Get(settings, "mixer"));
            Set(options, "currentResolutionText", Text(options, "currentResolutionText"));
            foreach (var (field, press) in new (string, UnityAction)[] { ("applyButton", options.PressApplyButton), ("cancelButton", options.PressCancelButton),
                         ("resolutionIncrease", options.PressIncreaseResolution), ("resolutionDecrease", options.PressDecreaseResolution) })
                Set(options, field, Press(options, field, press));
            foreach (var field in new[] { "edgePanningToggle", "fullscreenToggle", "vsyncToggle", "forceLinearRenderTextures" })
                Set(options, field, Child<Toggle>(options, field));
            foreach (var (field, change) in new (string, UnityAction)[] { ("maxZoomSlider", null), ("lodDistance", null),
                         ("masterVolume", options.ChangeMasterVolumeSlider), ("ambienceVolume", options.ChangeAmbienceVolumeSlider),
                         ("effectsVolume", options.ChangeEffectsVolumeSlider), ("musicVolume", options.ChangeMusicVolumeSlider),
                         ("thunderVolume", options.ChangeThunderVolumeSlider) })
            {
                var slider = Child<Slider>(options, field);
                if (change != null) slider.onValueChanged.AddListener(_ => change());
                Set(options, field, slider);
            }

            var zoom = Deserialized(UnityEngine.Object.FindObjectOfType<CameraController>().gameObject.AddComponent<CameraMaxZoomProfileSelector>());
            zoom.stateProvider = Asset<DefaultStateProvider>(Quality + "StateProvider");
            Rules<CameraMaxZoomProfile, CameraMaxZoomRules>(zoom.selector.rulesContainer.profileRules, ("LowCpuRule", "LowCpuMaxZoom"), (null, "MaxZoom"));
        }

        /// <summary>Boot: the state provider with the platforms' capabilities, and the quality settings profile selector
        /// beside the persistent GameManager.</summary>
        public static DefaultStateProvider QualityProfiles(GameManager manager)
        {
            var provider = Asset<DefaultStateProvider>(Quality + "StateProvider");
            var quality = Deserialized(manager.gameObject.AddComponent<QualityProfileDataSelector>());
            quality.stateProvider = provider;
            Rules<QualitySettingsProfile, QualityRules>(quality.selector.rulesContainer.profileRules, ("MobileRule", "MobileQuality"), (null, "StandaloneQuality"));
            return provider;
        }

        /// <summary>MainMenu: the dialogs (delete confirmation, read errors) and each profile slot's delete button.</summary>
        public static void MainMenu(ProfileSelectSaveSlot[] slots)
        {
            Messages();
            foreach (var slot in slots)
                slot.transform.Find("existingSlot/existingDeleteButton").GetComponent<Button>().onClick.AddListener(slot.PressDeleteSave);
        }

        /// <summary>The message handler with the game scene's dialog prefab.</summary>
        static void Messages()
        {
            var messages = Root<MessageHandler>("MessageHandler");
            ScreenCanvas(messages, 3); // over the menus and the settings
            Set(messages, "dialogParent", Stretch(Ui<RectTransform>(messages, "Dialogs")));
            Set(messages, "menuDialogParent", Stretch(Ui<RectTransform>(messages, "MenuDialogs")));
            Set(messages, "dialogPrefab", Hud.DialogPrefab());
        }

        /// <summary>The settings screen's widgets for a resolution carousel and a key binding.</summary>
        public static void SettingPrefabs(GameSettings game)
        {
            var resolution = game.resolutionSettingPrefab = Size(Ui<ResolutionSettings>(Prefabs(), "ResolutionSetting"), 600f, 40f);
            Label<RTLTextMeshPro>(resolution, "Label");
            Set(resolution, "carouselLabel", Text(resolution, "Value"));
            foreach (var (button, x) in new[] { ("leftButton", -150f), ("rightButton", 150f) })
                Set(resolution, button, Place(Size(Child<Button>(resolution, button), 40f, 40f), 0.5f, 0.5f, x));
            var key = game.keyMapSettingPrefab = Size(Ui<KeyMapSetting>(Prefabs(), "KeyMapSetting"), 600f, 40f);
            Label<RTLTextMeshPro>(key, "Label");
            Set(key, "settingsButton", Place(Size(Child<Button>(key, "settingsButton"), 200f, 40f), 1f, 0.5f, -100f));
            Set(key, "keySetting", Text(key, "Key"));
        }

        static UiTweener Hidden(Component menu)
        {
            var tweener = Deserialized(menu.gameObject.AddComponent<UiTweener>());
            tweener.startsHidden = true;
            return tweener;
        }

        static Button Press(Component parent, string name, UnityAction press)
        {
            var button = Child<Button>(parent, name);
            button.onClick.AddListener(press);
            return button;
        }

        /// <summary>A save or load list entry: its button presses the entry (a call the prefab holds), its name and time.</summary>
        static T Entry<T>(Func<T, UnityAction> press) where T : Component
        {
            var entry = Ui<T>(Prefabs(), typeof(T).Name);
            var button = entry.gameObject.AddComponent<Button>();
            UnityEventTools.AddPersistentListener(button.onClick, press(entry));
            Set(entry, "button", button);
            Set(entry, "text", Text(entry, "Name"));
            Set(entry, "timestamp", Text(entry, "Timestamp"));
            return entry;
        }

        /// <summary>Profiles in the order they are tried, each with the rule (an asset under Settings/Quality) that must hold,
        /// or none.</summary>
        static void Rules<P, R>(List<R> list, params (string rule, string profile)[] entries) where P : UnityEngine.Object where R : ProfileRules<P>, new()
        {
            foreach (var (rule, profile) in entries)
            {
                var rules = new R { profile = Asset<P>(Quality + profile) };
                if (rule != null) rules.rules.Add(Asset<CapabilityRule>(Quality + rule));
                list.Add(rules);
            }
        }
    }
}
