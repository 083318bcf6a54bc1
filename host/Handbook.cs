// The game scene's handbook (its pages as scene objects: cover, front pages, index, a chapter heading per part, a
// region spread per mission, a page per building and per pair of animals of the missions, the summary), the photo
// camera, the seedbank uplink panel, and the second handbook that holds the photo album.
// Art stays blank; Scenes.Fill gives the rest its blank parts.
using System.Collections.Generic;
using System.Linq;
using Controller;
using Data;
using Data.TutorialVideoRecoding;
using Handbook.Content;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;
using View.HandbookPrototype;
using View.Handlers;
using View.UiHelpers.Panels;
using View.UiHelpers.SeedbankSatellitePanel;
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
            ContentBook(ui);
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
            // Over the HUD: the power button at the bottom left, the viewfinder over the screen with its buttons in a row at
            // the bottom, the polaroid mid-screen with its edit buttons in a row below it and the note panel above them.
            var system = Root<Photography.PhotographySystem>("PhotographySystem");
            ScreenCanvas(system, 2);
            var power = Place(Button(system, "PowerButton"), 0f, 0f, 80f, 60f);
            var viewfinder = Stretch(Ui<Image>(system, "CameraMask")).gameObject;
            var buttons = Place(Ui<HorizontalLayoutGroup>(system, "CameraButtons"), 0.5f, 0f, 0f, 60f);
            buttons.childAlignment = TextAnchor.MiddleCenter;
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
            var edit = Place(Ui<HorizontalLayoutGroup>(display, "EditButtons"), 0.5f, 0.5f, 0f, -300f);
            edit.childAlignment = TextAnchor.MiddleCenter;
            Set(display, "editButtonsHolder", edit.gameObject);
            Set(system, "saveImageButton", Button(edit, "SaveButton"));
            Set(system, "endCameraButton", Button(edit, "DoneButton"));
            Set(display, "retakePhotoButton", Button(edit, "RetakeButton"));
            Set(display, "showNotInput", Button(edit, "NoteButton"));
            var note = Place(Ui<HorizontalLayoutGroup>(display, "NotePanel"), 0.5f, 0.5f, 0f, -180f);
            note.childAlignment = TextAnchor.MiddleCenter;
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
        /// biome goals, the probe's readout, the map it aims over in its window (a blank placeholder for each region's stored
        /// map), the launch and recall buttons, the background that closes it. MapCapture takes a region's map. Its body
        /// stands before the HUD's perspective camera with the physical buttons a player clicks on the screen: four pan the
        /// map while held, two switch between the regions whose satellites are up.</summary>
        static void Seedbank(UIHandler ui)
        {
            Root<View.Effects.MapCapture>("MapCapture");
            // The balloon the placed building launches, with its animation.
            var building = Framework.ScriptableObjectSingleton<PrefabHolder>.Instance.GetBuildingPrefabFromType(Model.Type.SeedbankUplink);
            Set(building.GetComponent<View.Buildings.Tier3.ViewSeedbankUplink>(), "satelliteBalloonPrefab", Prefab<Animation>("SatelliteBalloon").gameObject);
            // Over the HUD: the background over the screen, the map mid-screen, the regions' icons in a row above it, the
            // buttons below it.
            var canvas = ScreenCanvas(new GameObject("SeedbankUi", typeof(RectTransform)).transform, 2);
            var background = Stretch(Ui<Image>(canvas, "Background"));
            var uplink = Ui<View.UiHelpers.SeedbankSatellitePanel.SeedbankSatelliteUplink>(canvas, "Seedbank");
            Set(uplink, "background", background);
            Set(uplink, "probeRadius", 2);
            var blank = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            Set(uplink, "blankSprite", blank);
            // The window, and the map in it at the capture's size (one unit a texel), which the pan buttons move.
            var window = Ui<RectTransform>(uplink, "MapWindow");
            window.sizeDelta = new Vector2(512f, 512f);
            var map = Ui<Image>(window, "Map");
            map.rectTransform.sizeDelta = new Vector2(2048f, 2048f);
            map.sprite = blank;
            Set(uplink, "mapImage", map);
            Set(uplink, "regionIconsForSeedStore", Enumerable.Range(0, 4).Select(i => Place(Ui<Image>(uplink, "Region" + i), 0.5f, 0.5f, 100f * i - 150f, 320f)).ToList());
            var row = Ui<View.UiHelpers.SeedbankSatellitePanel.SeedbankRegionBiomesRow>(Prefabs(), "BiomesRow");
            Fill(Add<View.UiHelpers.SeedbankSatellitePanel.PhysicalScreen>(row));
            Set(uplink, "biomeRowPrefab", row);
            var size = Config.GameConstants.MapSize;
            foreach (var fallback in new[] { "temperateFallback", "tropicalFallback", "polarFallback" })
                Set(uplink, fallback, new TextAsset(View.Effects.Texture2DWithTypeArray.ToStringAsset(new View.Effects.Texture2DWithTypeArray
                    { Texture2D = new Texture2D(1, 1, TextureFormat.R8, true, true), Types = new Model.Type[size * size] })) { name = fallback });
            UnityEventTools.AddPersistentListener(Place(Button(uplink, "LaunchProbeButton"), 0.5f, 0.5f, -100f, -320f).onClick, uplink.PressLaunchProbe);
            UnityEventTools.AddPersistentListener(Place(Button(uplink, "RecallButton"), 0.5f, 0.5f, 100f, -320f).onClick, uplink.PressRecallSatellite);
            var camera = ui.perspectiveCameraHolder.GetComponentInChildren<Camera>(true);
            Set(uplink, "perspectiveCameraParent", ui.perspectiveCameraHolder);
            Set(uplink, "perspectiveCamera", camera);
            var body = ChildObject(canvas, "Body");
            body.transform.position = camera.transform.position + camera.transform.forward * 10f;
            Set(uplink, "mainBody", body);
            foreach (var (name, x, y, delta) in new[] { ("PanUp", 300f, 300f, Vector2.down), ("PanDown", 300f, 140f, Vector2.up),
                         ("PanLeft", 220f, 220f, Vector2.right), ("PanRight", 380f, 220f, Vector2.left) })
            {
                var pan = Physical(body, name, camera, new Vector2(x, y), PhysicalButton.PressMode.Hold);
                var directional = pan.gameObject.AddComponent<DirectionalButton>();
                directional.map = map.rectTransform;
                directional.spriteMask = window;
                directional.delta = delta;
            }
            UnityEventTools.AddPersistentListener(Physical(body, "PreviousRegion", camera, new Vector2(1540f, 220f), PhysicalButton.PressMode.Single).onPress, uplink.CycleMissionsBackwards);
            UnityEventTools.AddPersistentListener(Physical(body, "NextRegion", camera, new Vector2(1700f, 220f), PhysicalButton.PressMode.Single).onPress, uplink.CycleMissionsForward);
            Fill(uplink);
            ui.seedbankUi = canvas.gameObject; // the HUD hides it outside the seedbank mode, after its start
        }

        /// <summary>A physical button of the seedbank's body: a box on the default layer, 10 units before the camera at that
        /// screen point, pressed where the camera's ray through the pointer meets it.</summary>
        static PhysicalButton Physical(GameObject body, string name, Camera camera, Vector2 screen, PhysicalButton.PressMode mode)
        {
            var go = ChildObject(body.transform, name);
            go.transform.position = camera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 10f));
            Colliders.Box(go.transform, Layer.Default, Vector3.zero, new Vector3(0.8f, 0.8f, 0.2f));
            var button = Add<PhysicalButton>(go.transform);
            button.cam = camera;
            button.pressMode = mode;
            button.pressedOffset = new Vector3(0f, 0f, 0.1f);
            return button;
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
            Set(handler, "handbookHolder", ScreenCanvas(handler, 3)); // over the HUD
            var book = Ui<View.HandbookPrototype.Handbook>(handler, "Book");
            var pages = book.gameObject.AddComponent<Canvas>();
            pages.overrideSorting = true;
            pages.sortingOrder = 3;
            book.gameObject.AddComponent<GraphicRaycaster>();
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
            var index = Page<IndexRoot>(book, "Index");
            index.gameObject.AddComponent<VerticalLayoutGroup>(); // its text, then a link a chapter
            Set(index, "indexText", Text(index, "IndexText"));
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
            var tab = Place(Ui<HandbookTab>(page, name + "Tab"), 0.5f, 0.5f, 500f, 300f - 120f * number); // out of the page's side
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
                var go = Place(Ui<RectTransform>(page, half + "GO"), 0.5f, 0.5f, 0f, half == "top" ? 150f : -150f).gameObject;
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

        // ---- the second handbook (src/Handbook/Content) ----

        /// <summary>The second handbook as its code expects it in the scene: HandbookController pointing at the book; the
        /// book, a canvas over the screen held closed (inactive) until the HUD's button toggles it, with its photo content
        /// manager (it wakes first, so its stamps are loaded when the book fills its photo pages), the page background with
        /// its corner folds, its pages, a navigation tab per chapter and its front cover; its perspective camera. The pages
        /// come from the content data under Resources/Handbook: the title page, both indexes, then each chapter
        /// (ChapterTitleObject) with its pages (ContentPageObject; a Photos page holds two photos) or, for the animals, a page
        /// per two AnimalObjects, numbered in the order the book lays them out.</summary>
        static void ContentBook(UIHandler ui)
        {
            var root = new GameObject("HandbookStateManager", typeof(RectTransform));
            root.SetActive(false);
            var rect = (RectTransform)root.transform;
            rect.sizeDelta = new Vector2(Screen.width, Screen.height);
            rect.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            // Over the HUD, under its photos: a photo sorts its own canvas at 1 (PhotoItemDisplay), the pages take the book's
            // order, so the book is at 0 and the HUD below it.
            root.AddComponent<Canvas>();
            ui.uiCanvas.sortingOrder = -1;
            root.AddComponent<GraphicRaycaster>();
            var photos = Add<PhotoContentManager>(rect);
            photos.stampImagePrefab = Prefabs().Find("Stamp").gameObject;
            // A photo as the photo pages show it (at their scale of 0.25, 400 pixels square): picture, note, stamps, and the
            // delete button with its two dialogs, shown while the photo is enlarged.
            var display = Ui<Photography.Display.PhotoItemDisplay>(Prefabs(), "PhotoItemDisplay");
            display.GetComponent<RectTransform>().sizeDelta = new Vector2(1600f, 1600f);
            Set(display, "rawImage", Ui<RawImage>(display, "Photo"));
            Set(display, "descriptionText", Text(display, "Description"));
            // Enlarged (at 0.75, on its page's centre) the delete button stands at the photo's foot, each dialog over its middle
            // with its buttons in a row.
            var delete = display.GetComponent<Photography.FileIO.DeletePhotoHandbookComponent>();
            Set(delete, "deleteButton", Size(Place(Button(display, "DeleteButton"), 0.5f, 0f, 0f, 200f), 400f, 160f));
            foreach (var (dialog, buttons) in new[] { ("confirmDialog", new[] { "yesButton", "noButton" }), ("postDeleteDialog", new[] { "okayButton" }) })
            {
                var holder = Size(Ui<Image>(display, dialog), 1000f, 500f);
                Set(delete, dialog, holder.gameObject);
                for (int i = 0; i < buttons.Length; i++)
                    Set(delete, buttons[i], Size(Place(Button(holder, buttons[i]), 0.5f, 0.5f, 250f * (2 * i + 1 - buttons.Length), 0f), 300f, 200f));
            }
            photos.photoItemDisplay = display;
            var book = Add<HandbookStateManager>(rect);
            Set(Root<HandbookController>("HandbookController"), "_handbookStateManager", book);

            var background = Ui<PageBackground>(rect, "PageBackground");
            Fill(background);
            Set(Get(background, "rightHoverController"), "pageSide", System.Enum.ToObject(typeof(PageFold).GetNestedType("PageSide", System.Reflection.BindingFlags.NonPublic), -1));
            foreach (var image in background.GetComponentsInChildren<Image>(true)) image.raycastTarget = false;
            book.PageBackground = background;

            var pages = new List<PageComponentContainer>();
            var title = BookPage<PageComponent>(rect, pages, "Title", PageType.HandbookTitle, null, 0);
            Set(title, "handbookPageTemplate", new HandbookPageComponents { Title = Key(title, "Title", "Ui.Handbook.Front") });
            var index = BookPage<IndexPageComponent>(rect, pages, "Index", PageType.PrimaryIndexPage, null, 1);
            var chapterIndex = BookPage<IndexPageComponent>(rect, pages, "ChapterIndex", PageType.SecondaryIndexPage, null, 2);
            Set(index, "handbookPageTemplate", new HandbookPageComponents { Content = Text(index, "Content") });
            Set(chapterIndex, "handbookPageTemplate", new HandbookPageComponents { Content = Text(chapterIndex, "Content") });
            var tabs = Ui<RectTransform>(rect, "Tabs");
            var contents = Resources.LoadAll<Handbook.Content.ContentPageData.ContentPageObject>("Handbook/Pages").Select(o => o.PageData).OrderBy(p => p.PageNumber).ToList();
            var animals = Resources.LoadAll<Handbook.Content.AnimalData.AnimalObject>("Handbook/Animals").Select(o => o.AnimalData).ToList();
            foreach (var data in Resources.LoadAll<Handbook.Content.ChapterTitleData.ChapterTitleObject>("Handbook/Chapters").Select(o => o.ChapterTitleData).OrderBy(c => c.ChapterNumber))
            {
                var chapter = BookPage<PageComponent>(rect, pages, data.Identifier, PageType.ChapterTitle, null, pages.Count);
                Set(chapter, "handbookPageTemplate", new HandbookPageComponents { Title = Key(chapter, "Title", data.ChapterTitleText) });
                var tab = Button(tabs, data.Identifier + "Tab");
                tab.targetGraphic.color = data.ChapterNavigationTab.TabColor;
                var navigation = Add<NavigationTabComponent>(tab);
                var y = 300f - 150f * book.NavigationTabs.Length;
                foreach (var (field, value) in new (string, object)[] { ("pageIdentifier", data.Identifier), ("pageNumber", chapter.PageNumber), ("handbookStateManager", book),
                             ("positivePosition", new Vector2(880f, y)), ("negativePosition", new Vector2(-880f, y)), ("navTabRect", tab.transform) })
                    Set(navigation, field, value);
                book.NavigationTabs = book.NavigationTabs.Append(navigation).ToArray();
                foreach (var content in contents.Where(c => c.PageChapter == data.ChapterType))
                {
                    if (data.ChapterType == Handbook.Generator.ChapterType.Photos)
                    {
                        var photoPage = BookPage<PhotoPageComponent>(rect, pages, content.Identifier, PageType.Content, chapter, pages.Count);
                        Set(photoPage, "photoTopTitle", Text(photoPage, "TopTitle"));
                        Set(photoPage, "photoBottomTitle", Text(photoPage, "BottomTitle"));
                        var top = Ui<RectTransform>(photoPage, "TopAnchor");
                        var bottom = Ui<RectTransform>(photoPage, "BottomAnchor");
                        top.anchoredPosition = new Vector2(0f, 240f);
                        bottom.anchoredPosition = new Vector2(0f, -240f);
                        (photoPage.topAnchor, photoPage.bottomAnchor) = (top, bottom);
                        continue;
                    }
                    var page = BookPage<PageComponent>(rect, pages, content.Identifier, PageType.Content, chapter, pages.Count);
                    Set(page, "handbookPageTemplate", new HandbookPageComponents
                        { Title = Key(page, "Title", content.ContentTitle), Content = Key(page, "Content", content.ContentText.FirstOrDefault()) });
                }
                if (data.ChapterType != Handbook.Generator.ChapterType.Animals) continue;
                for (int i = 0; i < animals.Count; i += 2)
                {
                    var page = BookPage<AnimalPageComponent>(rect, pages, "Animals" + (i / 2 + 1), PageType.AnimalContent, chapter, pages.Count);
                    page.Animals = animals.Skip(i).Take(2).Select((a, k) =>
                    {
                        var animal = Place(Ui<AnimalContent>(page, a.Identifier), 0.5f, k == 0 ? 0.75f : 0.25f); // one above the other
                        animal.AnimalData = a;
                        animal.Title = Text(animal, "Title");
                        animal.Content = Text(animal, "Content");
                        animal.AnimalIcon = Ui<Image>(animal, "Icon");
                        animal.AnimalImage = Ui<Image>(animal, "Image");
                        var sidebar = Button(animal, "Sidebar");
                        animal.SidebarImage = (Image)sidebar.targetGraphic;
                        UnityEventTools.AddPersistentListener(sidebar.onClick, Add<RegionLinkButton>(sidebar).GoToRegion);
                        return animal;
                    }).ToArray();
                }
            }
            book.AllPages = pages.ToArray();
            tabs.SetAsLastSibling();

            var cover = Ui<HandbookCover>(rect, "FrontCover");
            Set(cover, "spineBone", ChildObject(cover, "Spine").transform);
            Set(cover, "coverBone", ChildObject(cover, "CoverBone").transform);
            book.FrontCoverObject = cover.gameObject;
            var perspective = new GameObject("HandbookPerspectiveCamera");
            perspective.SetActive(false);
            Child<Camera>(perspective.transform, "Camera");
            book.perspectiveCameraParent = perspective;
            UnityEventTools.AddPersistentListener(Place(Button(ui, "PhotoAlbumButton"), 1f, 1f, -80f, -60f).onClick, book.ToggleHandbookState); // at the top right, beside the open book
        }

        /// <summary>A text whose string lookup shows the string of the key it holds, as a scene's localized text does.</summary>
        static TextMeshProUGUI Key(Component parent, string name, string key)
        {
            var text = Label<TextMeshProUGUI>(parent, name).GetComponent<TextMeshProUGUI>();
            text.text = key;
            return text;
        }

        /// <summary>A page of the second book with what its code reaches on it (canvas and raycaster, canvas group, its
        /// foreground image), numbered and filed under its chapter, on its side of the spread (an even page on the right).</summary>
        static T BookPage<T>(RectTransform book, List<PageComponentContainer> pages, string identifier, PageType type, PageComponent chapter, int number)
            where T : PageComponent
        {
            var page = Ui<T>(book, identifier);
            foreach (var part in new[] { typeof(Canvas), typeof(GraphicRaycaster), typeof(CanvasGroup), typeof(Image) }) page.gameObject.AddComponent(part);
            var rect = (RectTransform)page.transform;
            rect.sizeDelta = new Vector2(800f, 1000f);
            rect.anchoredPosition = new Vector2(number % 2 == 0 ? 420f : -420f, 0f);
            page.PageNumber = number;
            page.PageType = type;
            page.PageIdentifier = identifier;
            page.ParentChapter = chapter;
            pages.Add(new PageComponentContainer(identifier, page, false, type));
            return page;
        }

    }
}
