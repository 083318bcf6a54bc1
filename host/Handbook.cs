// The game scene's handbook (its pages as scene objects: cover, front pages, index, a chapter heading per part, a
// region spread per mission, a page per building and per pair of animals of the missions, the summary), the photo
// camera, the seedbank uplink panel, and the second handbook that holds the photo album.
// Art stays blank; Scenes.Fill gives the rest its blank parts.
using System.Collections.Generic;
using System.Linq;
using Controller;
using Data;
using Data.TutorialVideoRecoding;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;
using View.HandbookPrototype;
using View.Handlers;
using View.UiHelpers.Panels;
using static Host.Scenes;

namespace Host
{
    static class Handbooks
    {
        static Texture2D s_Blank;

        /// <summary>The parts the game scene holds besides the book (which the HUD's spawner places).</summary>
        public static void Build()
        {
            var ui = UIHandler.Instance;
            Camera(ui);
            Seedbank(ui);
            // The climate tutorial (the research centre starts it) with its pointer.
            Set(Root<TutorialControllerClimate>("TutorialControllerClimate"), "pointer", Add<UiTweener>(Ui<RectTransform>(ui, "ClimateTutorialPointer")).transform);
            // The building pop-up's tutorial films per region: a blank asset (no film is known).
            Set(ui.infoPopup, "recordingData", Deserialized(ScriptableObject.CreateInstance<RecordingData>()));
        }

        /// <summary>The photo camera (the cheat key O shows its power button): the viewfinder with shutter and close buttons,
        /// the polaroid the shot develops on with its stamp spots and edit buttons, the flash. UiCanvas is the build bar,
        /// which the camera hides while it is on (not the whole HUD: the climate meters' panel is looked up as the camera
        /// deselects, which finds nothing under a hidden parent).</summary>
        static void Camera(UIHandler ui)
        {
            Add<View.UiHelpers.UiCanvas>(ui.buildingsBar);
            var system = Root<Photography.PhotographySystem>("PhotographySystem");
            system.gameObject.AddComponent<Canvas>();
            var power = Button(system, "PowerButton");
            var viewfinder = Ui<Image>(system, "CameraMask").gameObject;
            var buttons = Ui<RectTransform>(system, "CameraButtons");
            Set(system, "powerButton", power);
            Set(system, "cameraMaskOverlay", viewfinder);
            Set(system, "cameraButtons", buttons.gameObject);
            Set(system, "shutterButton", Button(buttons, "ShutterButton"));
            Set(system, "closeCameraButton", Button(buttons, "CloseButton"));

            var display = Ui<Photography.PhotoDisplay>(system, "PhotoDisplay");
            Set(display, "polaroidBorder", Ui<Image>(display, "Polaroid"));
            Set(display, "previewImage", Ui<RawImage>(display, "Preview"));
            Set(display, "descriptionLabel", Text(display, "Description"));
            Set(display, "dateTimeLabel", Text(display, "DateTime"));
            var edit = Ui<RectTransform>(display, "EditButtons");
            Set(display, "editButtonsHolder", edit.gameObject);
            Set(system, "saveImageButton", Button(edit, "SaveButton"));
            Set(system, "endCameraButton", Button(edit, "DoneButton"));
            Set(display, "retakePhotoButton", Button(edit, "RetakeButton"));
            Set(display, "showNotInput", Button(edit, "NoteButton"));
            var note = Ui<RectTransform>(display, "NotePanel");
            note.gameObject.SetActive(false);
            Set(display, "inputPanel", note.gameObject);
            var input = Ui<TMP_InputField>(note, "Input");
            Set(display, "inputBox", input);
            Set(display, "acceptDescriptionButton", Button(note, "AcceptButton"));
            Set(display, "cancelDescriptionButton", Button(note, "CancelButton"));
            var stamper = Ui<Photography.PhotoStamper>(display, "Stamper");
            var stamp = Ui<Photography.PhotoStamp>(Prefabs(), "Stamp");
            Set(stamper, "stampImagePrefab", stamp.gameObject);
            var spots = Ui<RectTransform>(stamper, "StampAnchors");
            for (int i = 0; i < 4; i++) Ui<RectTransform>(spots, "Anchor" + i).anchoredPosition = new Vector2(i % 2 == 0 ? -120f : 120f, i < 2 ? 120f : -120f);
            Set(stamper, "definedStampAnchorPoints", spots.gameObject);
            Ui<Photography.CameraFlash>(system, "Flash");
        }

        /// <summary>The seedbank uplink's panel (its placed building shows the utility bar's button): the region rows and their
        /// biome goals, the probe's readout, the map it aims over (a blank placeholder for each region's stored map), the
        /// launch and recall buttons, the background that closes it. MapCapture takes a region's map.</summary>
        static void Seedbank(UIHandler ui)
        {
            Root<View.Effects.MapCapture>("MapCapture");
            // The balloon the placed building launches, with its animation.
            var building = Framework.ScriptableObjectSingleton<PrefabHolder>.Instance.GetBuildingPrefabFromType(Model.Type.SeedbankUplink);
            Set(building.GetComponent<View.Buildings.Tier3.ViewSeedbankUplink>(), "satelliteBalloonPrefab", Prefab<Animation>("SatelliteBalloon").gameObject);
            var canvas = Root<Canvas>("SeedbankUi");
            canvas.gameObject.AddComponent<GraphicRaycaster>();
            var background = Ui<Image>(canvas, "Background");
            var uplink = Ui<View.UiHelpers.SeedbankSatellitePanel.SeedbankSatelliteUplink>(canvas, "Seedbank");
            Set(uplink, "background", background);
            Set(uplink, "probeRadius", 2);
            var blank = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            Set(uplink, "blankSprite", blank);
            var map = Ui<Image>(uplink, "Map");
            map.rectTransform.sizeDelta = new Vector2(512f, 512f);
            map.sprite = blank;
            Set(uplink, "mapImage", map);
            Set(uplink, "regionIconsForSeedStore", Enumerable.Range(0, 4).Select(i => Ui<Image>(uplink, "Region" + i)).ToList());
            var row = Ui<View.UiHelpers.SeedbankSatellitePanel.SeedbankRegionBiomesRow>(Prefabs(), "BiomesRow");
            Fill(Add<View.UiHelpers.SeedbankSatellitePanel.PhysicalScreen>(row));
            Set(uplink, "biomeRowPrefab", row);
            var size = Config.GameConstants.MapSize;
            foreach (var fallback in new[] { "temperateFallback", "tropicalFallback", "polarFallback" })
                Set(uplink, fallback, new TextAsset(View.Effects.Texture2DWithTypeArray.ToStringAsset(new View.Effects.Texture2DWithTypeArray
                    { Texture2D = new Texture2D(1, 1, TextureFormat.R8, true, true), Types = new Model.Type[size * size] })) { name = fallback });
            UnityEventTools.AddPersistentListener(Button(uplink, "LaunchProbeButton").onClick, uplink.PressLaunchProbe);
            UnityEventTools.AddPersistentListener(Button(uplink, "RecallButton").onClick, uplink.PressRecallSatellite);
            Fill(uplink);
            ui.seedbankUi = canvas.gameObject; // the HUD hides it outside the seedbank mode, after its start
        }

        static Button Button(Component parent, string name)
        {
            var button = Ui<Button>(parent, name);
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            return button;
        }

        // ---- the handbook ----

        /// <summary>The book the HUD's spawner places: the holder canvas, the book with its background, tab bar and cover,
        /// and its pages in order (a page's side follows its number: odd on the left).</summary>
        public static HandbookHandler Book()
        {
            s_Blank = new Texture2D(1, 1) { name = "BlankPage" };
            var handler = Ui<HandbookHandler>(Prefabs(), "Handbook");
            Set(handler, "handbookHolder", handler.gameObject.AddComponent<Canvas>());
            var book = Ui<View.HandbookPrototype.Handbook>(handler, "Book");
            book.gameObject.AddComponent<Canvas>();
            Set(handler, "rotatePivot", book.transform);
            book.background = Ui<Image>(book, "Background");
            book.TabParent = Ui<RectTransform>(book, "Tabs");
            var cover = book.BookCover = Ui<HandbookCover>(book, "Cover");
            cover.gameObject.AddComponent<Image>();
            cover.Book = book;
            Set(cover, "spineBone", ChildObject(cover, "Spine").transform);
            Set(cover, "coverBone", ChildObject(cover, "CoverBone").transform);
            Set(handler, "bookCover", cover);

            var missions = MissionConfig.Instance.missionData.Where(m => m != null).ToList();
            TextPage(book, "FrontPage", "Ui.Handbook.Front");
            TextPage(book, "Welcome", "Ui.Handbook.Welcome");
            TextPage(book, "WelcomeNext", "Ui.Handbook.WelcomeNext");
            Set(Page<IndexRoot>(book, "Index"), "indexText", Text(book.transform.Find("Index"), "IndexText"));
            Chapter(book, 1, "Ui.Handbook.Headings.Regions");
            foreach (var mission in missions)
                RegionSpread(book, mission);
            TextPage(book, "BuildingsIntro", "Ui.Handbook.BuildingsIntro");
            Chapter(book, 2, "Ui.Handbook.Headings.Buildings");
            foreach (var type in missions.SelectMany(m => new[] { m.tier1Buildings, m.tier2Buildings, m.tier3Buildings, m.climateBuildings })
                         .Where(types => types != null).SelectMany(types => types).Distinct())
                BuildingPage(book, type);
            var animals = missions.Where(m => m.animalsPresent != null).SelectMany(m => m.animalsPresent.Keys).Distinct().ToList();
            if (animals.Count > 0)
            {
                if (book.GetComponentsInChildren<HandbookPage>(true).Length % 2 == 0) TextPage(book, "AnimalsIntro", "Ui.Handbook.AnimalsIntro");
                Chapter(book, 3, "Ui.Handbook.Headings.Animals");
                for (int i = 0; i < animals.Count; i += 2)
                    AnimalPage(book, animals[i], i + 1 < animals.Count ? animals[i + 1] : animals[i], i + 1 >= animals.Count);
            }
            for (int i = 0; i < missions.Count; i += 2)
                SummaryPage(book, missions[i], missions[System.Math.Min(i + 1, missions.Count - 1)]);
            return Fill(handler);
        }

        static T Page<T>(Component book, string name) where T : HandbookPage
        {
            var page = Ui<T>(book, name);
            page.gameObject.AddComponent<RawImage>();
            return page;
        }

        static void TextPage(Component book, string name, string key)
        {
            var page = Page<View.HandbookPrototype.TextPage>(book, name);
            var text = Text(page, "Text");
            page.textKeyPairs = new[] { new View.HandbookPrototype.TextPage.TextKeyPair { key = key, text = text, textGameObject = text.gameObject } };
        }

        /// <summary>A chapter's heading page (a right page) with its tab, whose copy the book puts on its tab holder (shown
        /// while the book is open), and the index page's link to it.</summary>
        static void Chapter(View.HandbookPrototype.Handbook book, int number, string key)
        {
            var page = Page<ChapterPageRight>(book, "Chapter" + number);
            page.chapterNumber = number;
            page.chapterHeadingKey = key;
            page.pageTexture = s_Blank;
            Text(page, "Title");
            var name = key.Substring(key.LastIndexOf('.') + 1);
            var tab = Ui<HandbookTab>(page, name + "Tab");
            tab.gameObject.AddComponent<Image>();
            tab.BackPage = book.TabParent;
            var link = Ui<HandbookLink>(book.transform.Find("Index"), name + "Link");
            link.gameObject.AddComponent<Image>();
            link.TargetPage = page;
        }

        /// <summary>A mission's spread: its description and progress on the left, its three tiers' goals on the right.</summary>
        static void RegionSpread(Component book, MissionData mission)
        {
            var left = Page<RegionPageLeft>(book, mission.mission + "Left");
            left.regionType = mission.Region;
            left.missionType = mission.mission;
            left.pageTexture = s_Blank;
            left.lockedImages = new Texture[] { s_Blank };
            left.pageImage = left.GetComponent<RawImage>();
            left.title = Text(left, "Title").gameObject;
            left.description = Text(left, "Description").gameObject;
            Text(left, "PageNumber");
            var progress = left.progress = Ui<RectTransform>(left, "Progress").gameObject;
            left.biomes = Text(progress.transform, "Biomes");
            left.animals = Text(progress.transform, "Animals");
            left.climate = Text(progress.transform, "Climate");
            left.biomesFill = Ui<Image>(progress.transform, "BiomesFill");
            left.animalFill = Ui<Image>(progress.transform, "AnimalFill");
            left.climateFill = Ui<Image>(progress.transform, "ClimateFill");

            var right = Page<RegionPageRight>(book, mission.mission + "Right");
            right.regionType = mission.Region;
            right.missionType = mission.mission;
            right.pageTexture = s_Blank;
            right.lockedImages = new Texture[] { s_Blank };
            right.pageImage = right.GetComponent<RawImage>();
            Text(right, "PageNumber");
            for (int tier = 1; tier <= 3; tier++)
            {
                var goal = Ui<RectTransform>(right, "Tier" + tier).gameObject;
                Text(goal.transform, $"Tier{tier}Description");
                Set(right, "tier" + tier, goal);
            }
        }

        static void BuildingPage(Component book, Model.Type type)
        {
            var page = Page<View.HandbookPrototype.BuildingPage>(book, type.ToString());
            page.buildingType = type;
            page.buildingTex = s_Blank;
            page.lockedPageImagesLeft = page.lockedPageImagesRight = new Texture[] { s_Blank };
            page.paragraphMarks = new Sprite[1];
            foreach (var image in new[] { "SidebarImageLeft", "SidebarImageRight", "ParagraphMarkLeft", "ParagraphMarkRight" })
                Ui<Image>(page, image);
            foreach (var text in new[] { "PageNumber", "Title", "Description" })
                Text(page, text);
        }

        static void AnimalPage(Component book, Model.AnimalType top, Model.AnimalType bottom, bool single)
        {
            var page = Page<View.HandbookPrototype.AnimalPage>(book, top + (single ? "" : "And" + bottom));
            page.topAnimalType = top;
            page.botAnimalType = bottom;
            page.hideBottomAnimal = single;
            page.blankPages = new Texture[] { s_Blank };
            page.undiscoveredIcons = new Sprite[1];
            foreach (var image in new[] { "SidebarTop", "SidebarBot", "AnimalTop", "AnimalBot", "AnimalIconTop", "AnimalIconBot", "AnimalStampTop", "AnimalStampBot" })
                Ui<Image>(page, image);
            foreach (var text in new[] { "AnimalTopName", "AnimalTopDesc", "AnimalBotName", "AnimalBotDesc", "PageNumberTop", "PageNumberBot" })
                Text(page, text);
        }

        /// <summary>Two missions' progress, one above the other, each with its mission's button (its progress or stamp, its
        /// hover outline) that turns to the mission's page.</summary>
        static void SummaryPage(Component book, MissionData top, MissionData bottom)
        {
            var page = Page<View.HandbookPrototype.SummaryPage>(book, "Summary" + top.mission);
            page.regionTop = top.Region;
            page.missionTop = top.mission;
            page.regionBot = bottom.Region;
            page.missionBot = bottom.mission;
            foreach (var half in new[] { "top", "bot" })
            {
                var go = Ui<RectTransform>(page, half + "GO").gameObject;
                Set(page, half + "GO", go);
                foreach (var text in new[] { "Heading", "Biomes", "Animals", "Climate" })
                    Set(page, half + text, Text(go.transform, half + text));
                foreach (var fill in new[] { "BiomesFill", "AnimalFill", "ClimateFill" })
                    Set(page, half + fill, Ui<Image>(go.transform, half + fill));
                var press = Button(go.transform, half + "MissionButton");
                var button = Add<HandbookMissionButton>(press);
                button.mission = half == "top" ? top.mission : bottom.mission;
                Set(button, "progressText", Text(button, "Progress"));
                Set(button, "stamp", Ui<Image>(button, "Stamp"));
                var hover = Ui<Image>(button, "Hover");
                hover.enabled = false;
                Set(button, "hover", hover);
                UnityEventTools.AddPersistentListener(press.onClick, button.TurnToMissionPage);
            }
        }

        // ---- helpers ----

    }
}
