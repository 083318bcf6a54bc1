// The game scene's HUD and play path: the UI canvas with UIHandler (build bar, tabs, undo, tier dials, pop-ups), the
// placement helpers (preview, highlights), dialogs, hints, the tutorial and intro controllers, the difficulty choice,
// effects and achievements, and the intro scene (its film). Art stays blank; Scenes.Fill gives the rest its blank parts.
using System.Collections.Generic;
using System.Linq;
using BitCode.Profiles;
using Controller;
using Data.TutorialVideoRecoding;
using External;
using Framework;
using Lib;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Utils.UiAnimation;
using View.Cutscenes;
using View.HandbookPrototype;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Landscape;
using View.Tiles.New.Landscape;
using View.UiHelpers;
using View.UiHelpers.AnimalInterface;
using View.UiHelpers.Panels;
using static Host.Scenes;
using Shape = View.Handlers.HighlightShapeComponent.HighlightShape;

namespace Host
{
    static class Hud
    {
        /// <summary>The intro film's length (a placeholder: the clip itself is art).</summary>
        const double IntroLength = 12;

        public static void Build(GameController game)
        {
            Events();
            var ui = UiRoot<UIHandler>("UI");
            var canvas = ScreenCanvas(ui);
            ui.canvasScaler = ui.gameObject.AddComponent<CanvasScaler>();
            ui.canvasScaler.referenceResolution = new Vector2(1920f, 1080f); // the screen's: the HUD is laid out for it
            ui.canvasGroup = ui.uiCanvas = canvas;
            ui.mainCamera = Camera.main.gameObject;
            GameCamera(Camera.main);

            // The build bar along the screen's bottom: a tab per tier and the weather at the left, then a row of the buttons
            // the loadout makes, the undo button last.
            var tabs = new List<Button>();
            var pips = new List<GameObject>();
            var tabBar = Place(Ui<HorizontalLayoutGroup>(ui, "Tabs"), 0f, 0f, 250f, 60f);
            foreach (var tab in new[] { "Tier1Tab", "Tier2Tab", "Tier3Tab", "WeatherTab" })
            {
                var button = Ui<Button>(tabBar, tab);
                button.targetGraphic = button.gameObject.AddComponent<Image>();
                int index = tabs.Count;
                UnityEventTools.AddPersistentListener(button.onClick, () => ui.PressTabButton(index));
                button.gameObject.SetActive(index == 0); // the others open with their tier
                tabs.Add(button);
                var pip = ChildObject(button, "UnreadPip");
                pip.SetActive(false);
                pips.Add(pip);
            }
            Set(ui, "tierButtons", tabs);
            Set(ui, "unreadPips", pips);
            // The bar slides off the bottom when hidden (the modes' in-place hide leaves it: a tutorial step shows its panel).
            ui.buildingsBar = Place(Ui<UiTweener>(ui, "BuildingBar"), 0.5f, 0f, 0f, 60f);
            Add<Utils.UiAnimation.Animations.OnShow.SlideOnShow>(ui.buildingsBar);
            ui.buildingPanel = Ui<UiTweener>(ui.buildingsBar, "BuildingPanel");
            var row = Ui<HorizontalLayoutGroup>(ui.buildingPanel, "Buttons");
            row.childAlignment = TextAnchor.MiddleCenter;
            ui.buildingPanelButtonHolder = (RectTransform)row.transform;
            var undo = Ui<Button>(ui.buildingPanelButtonHolder, "UndoButton");
            undo.targetGraphic = undo.gameObject.AddComponent<Image>();
            UnityEventTools.AddPersistentListener(undo.onClick, ui.PressUndoButton);
            ui.undoButton = Add<UiTweener>(undo);
            Set(ui, "hiddenSelectable", Place(Ui<Button>(ui, "HiddenSelectable"), 0f, 0f, -1000f, -1000f)); // off the screen
            // The climate panel at the left (its meters, one above the other: MissionParts): the mode shows it and hides it,
            // scaled to nothing.
            ui.climatePanel = Place(Ui<UiTweener>(ui, "ClimatePanel"), 0f, 0.5f, 150f, 0f);
            Add<Utils.UiAnimation.Animations.OnShow.GrowOnShow>(ui.climatePanel).toAnimate = ui.climatePanel.transform;

            // The goal panel along the top: the tier dials at its left; the utility bar (options, handbook, return to base,
            // seedbank), which the game moves under the panel's shake pivot, down the right edge.
            ui.goalPanel = Place(Ui<UiTweener>(ui, "GoalPanel"), 0.5f, 1f, 0f, -100f);
            Set(Add<Utils.UiAnimation.Animations.OnShow.SlideOnShow>(ui.goalPanel), "hiddenOffset", new Vector2(0f, 200f)); // off the top
            ui.goalPanelShakePivot = Ui<RectTransform>(ui.goalPanel, "ShakePivot");
            var utility = Ui<UtilityPanel>(ui, "UtilityPanel");
            Set(utility, "standalonePosition", new Vector2(860f, -200f));
            utility.gameObject.AddComponent<VerticalLayoutGroup>();
            Add<UiTweener>(utility);
            foreach (var (field, press) in new (string, UnityEngine.Events.UnityAction)[] { ("optionsButton", utility.PressOptionsButton),
                         ("handbookButton", utility.PressHandbookButton), ("ejectButton", utility.PressEjectButton), ("seedbankButton", utility.PressSeedbankButton) })
            {
                var button = Ui<Button>(utility, field);
                button.targetGraphic = button.gameObject.AddComponent<Image>();
                UnityEventTools.AddPersistentListener(button.onClick, press);
                Set(utility, field, Add<UiTweener>(button));
            }

            // The pop-ups: hover, building info (hidden until a button is held; its handbook button opens the building's page), the
            // text above the cursor.
            ui.hoverPopup = Popup<HoverPopup>(ui, "HoverPopup");
            ui.hoverPopup.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false; // shown by the pointer: it takes no click
            ui.infoPopup = Place(Popup<InfoPopup>(ui, "InfoPopup", true), 0.5f, 1f, 0f, -20f); // a thin row along the top; its code moves it along
            ui.infoPopup.uiTweener = ui.infoPopup.GetComponent<UiTweener>();
            Add<Utils.UiAnimation.Animations.OnShow.GrowOnShow>(ui.infoPopup);
            foreach (var text in new[] { "requiresHeading", "providesHeading", "buildingName", "buildingDescription" })
                Set(ui.infoPopup, text, Label<TextMeshProUGUI>(ui.infoPopup, text).GetComponent<TextMeshProUGUI>());
            Set(ui.infoPopup, "requiresHeadingKey", "Ui.PopupPanels.Requires");
            Set(ui.infoPopup, "providesHeadingKey", "Ui.PopupPanels.Provides");
            var handbookButton = Ui<Button>(ui.infoPopup, "handbookButton");
            handbookButton.targetGraphic = handbookButton.gameObject.AddComponent<Image>();
            UnityEventTools.AddPersistentListener(handbookButton.onClick, ui.infoPopup.PressHandbookButton);
            Set(ui.infoPopup, "handbookButton", handbookButton);
            var conditions = ui.infoPopup.conditionsPanel = Ui<View.UiHelpers.Climate.ClimateInfoPanel>(ui.infoPopup, "ConditionsPanel");
            foreach (var bar in new[] { "conditionsNone", "conditionsBad", "conditionsOkay", "conditionsIdeal" })
                Set(conditions, bar, Ui<Image>(conditions, bar).rectTransform);
            foreach (var number in new[] { "okStartNumber", "okEndNumber", "idealStartNumber", "idealEndNumber" })
                Set(conditions, number, Text(Ui<UiTweener>(conditions, number), "Text").GetComponentInParent<UiTweener>());
            ui.noPathArrow = Ui<AlertArrow>(ui, "NoPathArrow");
            ui.noPathArrow.gameObject.SetActive(false); // the boat shows it when it has no path

            // The tier dials at the goal panel's left, a dial a tier (the progression shows the current tier's): tier 1's goal
            // icons in a grid, tier 2's and the city's rings; tier 3's launch button, and the city's, wait for their goals.
            var dials = Place(Ui<RectTransform>(ui.goalPanelShakePivot, "ProgressDials"), 0.5f, 0.5f, -700f, 0f);
            var dial = new[] { "tier1ProgressDial", "tier2ProgressDial", "tier3ProgressDial", "tier3CityProgressDial" }.ToDictionary(d => d, d => Ui<RectTransform>(dials, d));
            Set(Get(ui, "tier1ProgressUI"), "iconParent", Ui<GridLayoutGroup>(dial["tier1ProgressDial"], "Tier1Icons").transform);
            Set(Get(ui, "tier2ProgressUI"), "uiParent", dial["tier2ProgressDial"].transform);
            Set(Get(ui, "tier3ProgressUICity"), "uiParent", dial["tier3CityProgressDial"].transform);
            foreach (var (tier, progress) in new[] { ("tier3ProgressDial", "tier3ProgressUI"), ("tier3CityProgressDial", "tier3ProgressUICity") })
            {
                var launch = Place(Ui<Button>(dial[tier], "LaunchButton"), 0.5f, 0.5f, 0f, -150f);
                launch.gameObject.SetActive(false);
                Set(Get(ui, progress), "launchButton", launch);
            }

            var handbook = Handbooks.Book();
            var spawner = Root<PrefabSpawner>("HandbookSpawner");
            spawner.selector.rulesContainer.profileRules.Add(new PrefabProfileRules { profile = handbook.gameObject });
            ui.handbookSpawner = spawner;
            ui.perspectiveCameraHolder = ChildObject(ui, "PerspectiveCamera");
            Child<Camera>(ui.perspectiveCameraHolder.transform, "Camera");

            // The tutorial: its panel at the right (the mode shows the holder, a step shows the message), the skip button at
            // the bottom right, the pointer.
            var tutorialPanel = Place(Ui<TutorialPanel>(ui, "TutorialPanel"), 1f, 0.5f, -200f, 0f);
            ui.tutorialPanel = Add<UiTweener>(tutorialPanel);
            tutorialPanel.panel = Ui<UiTweener>(tutorialPanel, "Panel");
            tutorialPanel.panel.startsHidden = true;
            tutorialPanel.panel.gameObject.AddComponent<HorizontalLayoutGroup>();
            var close = Ui<Button>(tutorialPanel.panel, "CloseButton");
            UnityEventTools.AddPersistentListener(close.onClick, tutorialPanel.Hide);
            var ok = Ui<Button>(tutorialPanel.panel, "OkButton");
            UnityEventTools.AddPersistentListener(ok.onClick, tutorialPanel.HideAndIncrement);
            Set(tutorialPanel, "closeButton", close);
            Set(tutorialPanel, "okButton", ok);
            Set(tutorialPanel, "panelTitle", Label<TextMeshProUGUI>(tutorialPanel.panel, "Title").GetComponent<TextMeshProUGUI>());
            Set(tutorialPanel, "panelText", Label<TextMeshProUGUI>(tutorialPanel.panel, "Text").GetComponent<TextMeshProUGUI>());
            Set(tutorialPanel, "okayButtonText", Label<TextMeshProUGUI>(ok, "Label").GetComponent<TextMeshProUGUI>());
            var skip = Place(Ui<Button>(ui, "SkipTutorialButton"), 1f, 0f, -80f, 60f);
            UnityEventTools.AddPersistentListener(skip.onClick, tutorialPanel.SkipTutorial);
            ui.skipTutorialButton = Add<UiTweener>(skip);
            var tutorial = Root<TutorialController>("TutorialController");
            Set(tutorial, "counterPopup", Popup<HoverPopup>(ui, "CounterPopup"));
            Set(tutorial, "pointer", Add<UiTweener>(Ui<RectTransform>(ui, "TutorialPointer")).transform);
            var recorder = Root<TutorialVideoRecorder>("TutorialVideoRecorder");
            recorder.gameObject.SetActive(false);
            Set(game, "tutorialVideoRecorder", recorder);

            // The difficulty choice mid-screen: a row of buttons, one a preset (the settings' presets, so the indices match),
            // confirm below.
            var safeArea = Stretch(Ui<RectTransform>(ui, "SafeArea"));
            var difficulty = Ui<DifficultySelectPanel>(safeArea, "DifficultySelectPanel");
            ui.difficultySelectPanel = Add<UiTweener>(difficulty);
            foreach (var text in new[] { "titleText", "approachText", "detailsTitleText", "detailsText", "settingsCanBeChangedText", "confirmButtonText" })
                Set(difficulty, text, Label<TextMeshProUGUI>(difficulty, text));
            var choices = Ui<HorizontalLayoutGroup>(difficulty, "difficultyButtonsParent");
            choices.childAlignment = TextAnchor.MiddleCenter;
            Set(difficulty, "difficultyButtonsParent", choices.transform);
            var confirm = Place(Ui<Button>(difficulty, "ConfirmButton"), 0.5f, 0.5f, 0f, -150f);
            confirm.targetGraphic = confirm.gameObject.AddComponent<Image>();
            UnityEventTools.AddPersistentListener(confirm.onClick, difficulty.PressConfirmButton);
            Set(difficulty, "confirmButton", confirm);
            var choice = Ui<DifficultySelectButton>(Prefabs(), "DifficultySelectButton");
            Set(choice, "titleText", Text(choice, "Title"));
            Set(choice, "descText", Text(choice, "Description"));
            UnityEventTools.AddPersistentListener(Add<Button>(choice).onClick, choice.Press);
            Set(difficulty, "difficultySelectButtonPrefab", Fill(choice));
            Set(difficulty, "presets", Settings.DifficultyDropdown.Instance.difficultyPresets);

            // The intro's end: the film's handler, and the blocker the handbook waits behind.
            var cutscene = Root<CutsceneHandler>("CutsceneHandler");
            Set(cutscene.introCutscene, "scenePath", Get(game.introCinematic, "scenePath"));
            var blocker = Stretch(Ui<IntroCutsceneBlocker>(ui, "IntroCutsceneBlocker"));
            blocker.gameObject.AddComponent<Image>();
            blocker.gameObject.SetActive(false);
            Set(cutscene, "introCutsceneBlocker", blocker);

            // Dialogs over the whole screen: the game's layer and the menu layer above it, one dialog prefab.
            var messages = Root<MessageHandler>("MessageHandler");
            Set(messages, "dialogParent", Stretch(Ui<RectTransform>(ui, "Dialogs")));
            var menuDialogs = Stretch(Ui<Canvas>(ui, "MenuDialogs")); // a canvas of its own, over the menus
            menuDialogs.overrideSorting = true;
            menuDialogs.sortingOrder = 4;
            menuDialogs.gameObject.AddComponent<GraphicRaycaster>();
            Set(messages, "menuDialogParent", menuDialogs.transform);
            Set(messages, "dialogPrefab", DialogPrefab());

            // Placement: the preview, the allowed-tile outlines, the tile under the cursor.
            Set(Root<PreviewHandler>("PreviewHandler"), "canvas", canvas);
            Highlights();
            Set(SelectionHandler.Instance, "tileHighlight", ChildObject(SelectionHandler.Instance, "TileHighlight"));
            var progression = Root<ProgressionInterfaceHandler>("ProgressionInterfaceHandler");
            foreach (var tier in dial) Set(progression, tier.Key, tier.Value.gameObject);
            Set(progression, "canvasGroup", ui.gameObject.AddComponent<CanvasGroup>());
            Root<InterfaceController>("InterfaceController");
            Root<HintHandler>("HintHandler");
            var effects = Root<ParticleEffectsHandler>("ParticleEffectsHandler");
            foreach (var f in typeof(ParticleEffectsHandler).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (f.FieldType == typeof(ParticleSystem)) f.SetValue(effects, Prefab<ParticleSystem>(f.Name));
            Root<AchievementsHandler>("AchievementsHandler").achievementPlatform = new SteamAchievements();
            // The animal notification in a column at the top right, above the tutorial panel: the group's icon, the message, its
            // "go to" and close buttons.
            var notification = Place(Size(Ui<AnimalNotification>(ui, "AnimalNotification"), 200f, 240f), 1f, 1f, -110f, -250f);
            Add<UiTweener>(notification).gameObject.AddComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            Set(notification, "icon", Size(Ui<Image>(notification, "icon"), 60f, 60f));
            Set(notification, "message", Size(Text(notification, "message"), 200f, 60f));
            foreach (var button in new[] { "gotoButton", "closeButton" }) Set(notification, button, Size(Ui<Button>(notification, button), 160f, 50f));

            foreach (var root in new Component[] { ui, tutorial, cutscene, messages, progression })
                Fill(root);
            foreach (RectTransform part in ui.infoPopup.transform) Size(part, 60f, 40f);
        }

        /// <summary>The game camera: orthographic, above the map looking down at 45 degrees towards +x +z (screen up), with
        /// its zoom range (ortho size 4..20 over heights 10..35), scroll speed and the map's bounds.</summary>
        static void GameCamera(Camera camera)
        {
            camera.orthographic = true;
            camera.transform.SetPositionAndRotation(new Vector3(0, 20, 0), Quaternion.Euler(45, 45, 0));
            var controller = camera.GetComponent<CameraController>();
            controller.minOrthoSize = 4;
            controller.maxOrthoSize = 20;
            Set(controller, "_scrollSpeed", new Vector3(0, 0, 0.1f));
            controller.minBounds = Vector2.zero;
            controller.maxBounds = new Vector2(Config.GameConstants.MapSize, Config.GameConstants.MapSize);
        }

        /// <summary>The intro scene: the film plays once; its timeline's end signal reaches the cutscene handler.</summary>
        public static void BuildIntro()
        {
            var intro = Root<IntroCutsceneObject>("IntroCutscene");
            var film = intro.gameObject.AddComponent<VideoPlayer>();
            film.clip = new VideoClip { name = "Intro", length = IntroLength };
            var signal = intro.gameObject.AddComponent<CutsceneSignalEmitter>();
            film.loopPointReached += _ => signal.EndOfIntroCutscene();
        }

        public static FlexibleTextDialog DialogPrefab()
        {
            var dialog = Ui<FlexibleTextDialog>(Prefabs(), "Dialog");
            Add<UiTweener>(dialog);
            var buttons = Place(Ui<HorizontalLayoutGroup>(dialog, "Buttons"), 0.5f, 0.5f, 0f, -100f);
            buttons.childAlignment = TextAnchor.MiddleCenter;
            Set(dialog, "buttonsParent", buttons.transform);
            Set(dialog, "titleText", Label<TextMeshProUGUI>(dialog, "Title").GetComponent<TextMeshProUGUI>());
            Set(dialog, "messageText", Label<TextMeshProUGUI>(dialog, "Message").GetComponent<TextMeshProUGUI>());
            var button = Prefab<Button>("TextButton");
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            Label<TextMeshProUGUI>(button, "Label");
            Set(dialog, "textButtonPrefab", button);
            var blocker = Stretch(Ui<Image>(Prefabs(), "Blocker"));
            blocker.gameObject.AddComponent<CanvasGroup>();
            Set(dialog, "fullscreenRaycastBlockerPrefab", blocker);
            Fill(dialog);
            return dialog;
        }

        /// <summary>The outline pieces (one prefab per shape, pooled) and the table that picks a piece by which of a
        /// corner's four cells are highlighted.</summary>
        static void Highlights()
        {
            var pool = Root<HighlightPoolHandler>("HighlightPool");
            var shapes = new Dictionary<Shape, GameObject>();
            var data = new List<HighlightPoolHandler.ShapeData>();
            foreach (Shape shape in System.Enum.GetValues(typeof(Shape)))
            {
                var piece = Prefab<HighlightShapeComponent>("Highlight" + shape);
                piece.highlightShape = shape;
                piece.gameObject.AddComponent<MeshRenderer>();
                // The piece's mesh lies flat over the corner where four cells meet: a thin box a cell wide.
                Set(Add<HighlightMesh>(piece), "meshCollider", Colliders.Box(piece, Layer.Highlight, Vector3.zero, new Vector3(1f, 0.02f, 1f)));
                shapes[shape] = piece.gameObject;
                data.Add(new HighlightPoolHandler.ShapeData { shape = shape, count = 50, prefab = piece.gameObject, parent = ChildObject(pool, shape.ToString()).transform });
            }
            Set(pool, "shapeData", data);
            var table = new Dictionary<int, HighlightTileVariant>();
            for (int bits = 1; bits < 16; bits++)
            {
                var key = new bool[4];
                int n = 0;
                for (int i = 0; i < 4; i++) if (key[i] = (bits & (1 << i)) != 0) n++;
                var shape = n == 4 ? Shape.Square : n == 3 ? Shape.Concave : n == 1 ? Shape.Convex : key[0] == key[3] ? Shape.Cross : Shape.Straight;
                table[HighlightTileVariant.HashCode(key)] = new HighlightTileVariant { key = key, result = shapes[shape] };
            }
            Set(ScriptableObjectSingleton<HighlightTileHolder>.Instance, "_hashedDictionary", table);
            var highlights = Root<HighlightHandler>("HighlightHandler");
            foreach (var f in new[] { "cachedParent", "nonCachedParent", "tutorialParent", "warningParent", "persistentHighlightParent", "abilityTargetParent", "abilityAreaParent", "animalAreaParent" })
                Set(highlights, f, ChildObject(highlights, f).transform);
        }

        /// <summary>A pop-up: the script with its tweener and layout (a column, or a row) on one UI object.</summary>
        public static T Popup<T>(Component parent, string name, bool row = false) where T : Component
        {
            var popup = Ui<T>(parent, name);
            Add<UiTweener>(popup).startsHidden = true;
            if (row) popup.gameObject.AddComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            else popup.gameObject.AddComponent<VerticalLayoutGroup>();
            return popup;
        }

        static T UiRoot<T>(string name) where T : Component => Deserialized(new GameObject(name, typeof(RectTransform)).AddComponent<T>());

    }
}
