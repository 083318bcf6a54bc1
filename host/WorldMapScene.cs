// The "WorldMap" scene: the planet with its missions, the camera, the selection and its pop-up, the seed input, the
// progress bar, the credits and the singletons the map's code reaches. Positions and tuning are placeholders.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Data;
using Framework;
using External;
using Menus;
using Model;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Effects;
using View.Handlers;
using View.UiHelpers;
using WorldMap;
using WorldMap.UiHelpers;
using static Host.Scenes;

namespace Host
{
    /// <summary>
    /// Builds the WorldMap scene from code: it creates objects, adds components and fills their
    /// fields, mostly through the Host.Scenes helpers. Each field is named by a string, and the
    /// compiler does not check that string against the class.
    /// </summary>
    static class WorldMapScene
    {
        /// <summary>
        /// Call once. The steps run top to bottom because each object is handed on as soon as it is
        /// made: the seed panel exists before the pop-up whose button opens it, and the pop-up
        /// exists before the planet, handler and selection handler receive it.
        /// </summary>
        public static void Build()
        {
            Root<SceneReferences>("SceneReferences");
            Strings();
            Scenes.Settings();
            Events();
            Set(Root<AchievementsHandler>("AchievementsHandler"), "achievementPlatform", new SteamAchievements());

            // The camera looks at the planet (radius 5 at the origin) from the front; PlanetEffects zooms it.
            var camera = Root<Camera>("Main Camera");
            // Camera.main finds a camera by this tag, so code that reaches the camera that way
            // gets this one.
            camera.tag = "MainCamera";
            // At z -16 on the axis through the origin, the camera faces the side of the planet
            // where Surface puts latitude 0 and longitude 0.
            camera.transform.position = new Vector3(0f, 0f, -16f);
            var effects = Add<PlanetEffects>(camera);
            Set(effects, "cam", camera);
            Set(effects, "planetMat", new Material((Shader)null));
            Set(effects, "cloudsHeavyToLight", Child<ParticleSystem>(camera, "CloudsHeavyToLight"));
            Set(effects, "cloudsLightToHeavy", Child<ParticleSystem>(camera, "CloudsLightToHeavy"));
            var fade = Child<CanvasGroup>(MakeCanvas("FadeCanvas"), "Fullscreen");
            // With raycastTarget off, the full-screen fade image lets pointer events through to
            // what lies beneath it.
            Child<Image>(fade, "Image").raycastTarget = false;
            Set(effects, "fullscreenImage", fade);

            // The planet: its renderer and material, the texture generator, and the collider the pointer's ray meets.
            var planet = Root<PlanetController>("Planet");
            planet.gameObject.layer = LayerMask.NameToLayer("Highlight");
            planet.gameObject.AddComponent<MeshFilter>();
            planet.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Planet" };
            // The collider's radius is the same SURFACE_HEIGHT that Surface scales by, so mission
            // positions lie exactly on the sphere the pointer's ray hits.
            planet.gameObject.AddComponent<SphereCollider>().radius = WorldMapMission.SURFACE_HEIGHT;
            // One compute shader instance goes to both the texture generator and the planet.
            var compute = new ComputeShader { name = "WorldMap" };
            var generator = Add<WorldMapTextureGenerator>(planet);
            Set(generator, "baseNoise", new Texture2D(1, 1));
            Set(generator, "computeShader", compute);
            Set(planet, "textureGenerator", generator);
            Set(planet, "computeShader", compute);
            Set(planet, "regionOutlineMaterial", new Material((Shader)null));
            // Each pair is a field name and its value, written as the fields are spelled,
            // including draggingIntertiaFactor and deacceleration.
            foreach (var (f, v) in new[] { ("maxRotationSpeed", 90f), ("accelerationForKeys", 180f), ("draggingMoveFactor", 180f), ("draggingIntertiaFactor", 1f),
                         ("draggingVelocityHistoryTime", 0.1f), ("deacceleration", 180f), ("airshipMoveAngleMax", 30f) })
                Set(planet, f, v);
            // Each bank is loaded from Sounds/ plus the field's own name, for example
            // Sounds/missionHover.
            foreach (var f in new[] { "missionHover", "missionClick", "arcSound" }) Set(planet, f, Asset<EffectSoundBank>("Sounds/" + f));
            var trail = Prefab<WorldMapTrail>("Trail");
            var line = trail.gameObject.AddComponent<LineRenderer>();
            line.sharedMaterial = new Material((Shader)null) { name = "Trail" }; // its fade sets the colour's alpha
            Set(trail, "lineRenderer", line);
            // The curve is 0 at times 0 and 1 and reaches 1 at 0.5. Its keyframes get flat
            // tangents, so it reads 0.5 at both 0.25 and 0.75.
            Set(trail, "heightCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
            Set(planet, "trailPrefab", trail);
            // Missions runs after the planet's own fields are set and puts each mission under the
            // planet.
            Missions(planet);

            // The direction marker and the airship circle the planet above the surface.
            var marker = Child<WorldMapDirectionMarker>(planet, "DirectionMarker");
            // z -5.2 places the marker on the camera's side, between the planet at the origin and
            // the camera at z -16.
            marker.transform.position = new Vector3(0f, 0f, -5.2f);
            Set(marker, "dotPrefab", Prefab<SpriteRenderer>("Dot"));
            var airship = Child<WorldMapAirship>(planet, "Airship");
            // The airship's loop plays through an AudioSource on the airship's own object.
            Set(airship, "airshipLoop", airship.gameObject.AddComponent<AudioSource>());
            Set(airship, "dustParticles", Child<ParticleSystem>(airship, "Dust"));

            var handler = Root<WorldMapSceneHandler>("WorldMapSceneHandler");
            Set(handler, "cam", camera);
            handler.directionMarker = marker;
            handler.worldMapAirship = airship;
            var rocket = ChildObject(handler, "EndSceneRocket");
            rocket.SetActive(false);
            Set(handler, "endSceneRocket", rocket);
            Set(handler, "progressTextPrefab", Prefab<TextMeshPro>("ProgressText"));
            handler.lockImage = Prefab<Image>("Lock");
            handler.lightBeamPrefab = PrefabObject("LightBeam").transform;

            // The canvases: the main one (its raycaster tells UI from planet), the labels' one, and the credits'. On the main
            // one: the options button at the top right, the progress bar at the bottom, the mission's pop-up at the right, the
            // seed input mid-screen.
            var main = ScreenCanvas(new GameObject("MainCanvas", typeof(RectTransform)).transform);
            handler.mainCanvas = main.gameObject.AddComponent<CanvasGroup>();
            handler.mapInfoCanvas = MakeCanvas("MapInfoCanvas");
            handler.mapInfoCanvas.gameObject.AddComponent<CanvasGroup>();
            Set(handler, "globalProgressText", Text(main, "GlobalProgress"));
            // Each group's child carries the field's name, so one string names both.
            foreach (var group in new[] { "planetReclaimedGroup", "skipCredits" }) Set(handler, group, Child<CanvasGroup>(main, group));
            // As Place is called across this scene, the first pair is the anchor and the second
            // the offset: (1, 1) with (-60, -60) sits 60 units in from the top-right corner.
            Set(handler, "optionsButton", Place(Child<Button>(main, "optionsButton"), 1f, 1f, -60f, -60f));
            var hover = Child<HoverPopup>(main, "HoverPopup");
            hover.gameObject.AddComponent<VerticalLayoutGroup>();
            Add<UiTweener>(hover);
            hover.icon = Child<Image>(hover, "Icon");
            hover.text = Text(hover, "Text");
            handler.hoverPopup = hover;
            var creditsCanvas = MakeCanvas("CreditsCanvas");
            var credits = Child<CreditsScroll>(creditsCanvas, "Credits");
            Set(credits, "canvas", creditsCanvas);
            // The credits object starts inactive under its own canvas, which the scroll also
            // receives as its canvas field.
            credits.gameObject.SetActive(false);
            Set(handler, "credits", credits);

            BiomeIcons();
            // The seed panel is made first, since Popup wires its seed button to seed.Show.
            var seed = SeedInput(main);
            var popup = Popup(main, handler, seed);
            Set(planet, "missionInfoPopup", popup);
            // transform.Find looks only among direct children unless given a path, so this relies
            // on Popup making seedButton directly under the pop-up; a null result would throw
            // here.
            Set(handler, "customSeedInputButton", popup.transform.Find("seedButton").GetComponent<Button>());

            var selection = Root<WorldMapSelectionHandler>("WorldMapSelectionHandler");
            // The planet and the selection handler both get this same pop-up instance.
            Set(selection, "missionInfoPopup", popup);
            var label = Prefab<RegionProgressLabel>("RegionProgressLabel");
            Set(label, "_textLabel", Text(label, "Text"));
            Set(label, "_lineRenderer", label.gameObject.AddComponent<LineRenderer>());
            Set(label, "targetDot", Child<Image>(label, "Dot").rectTransform);
            Set(selection, "regionProgressLabelPrefab", label);

            // (0.5, 0) with (0, 60) places the bar at the bottom centre, 60 units up.
            var bar = Place(Child<CampaignProgressBar>(main, "CampaignProgressBar"), 0.5f, 0f, 0f, 60f);
            bar.gameObject.AddComponent<CanvasGroup>();
            Set(bar, "_camera", camera);
            Set(bar, "barBorder", Child<Image>(bar, "Border").rectTransform);
            BlankMaterials(bar);
            var vine = Prefab<Vine>("Vine");
            vine.gameObject.AddComponent<LineRenderer>().positionCount = 2;
            foreach (var kind in new[] { "_leafPrefabs", "_flowerPrefabs" })
            {
                // The prefab takes the field's name, and the field gets a one-element array
                // holding it, so each vine has exactly one leaf and one flower to choose from.
                var appendage = Prefab<Appendage>(kind);
                Add<ScaleOnStart>(appendage);
                Set(appendage, "_renderer", Child<MeshRenderer>(appendage, "Renderer"));
                Set(vine, kind, new[] { appendage });
            }
            var growers = new VineGrower[2];
            // Two growers, VineGrower0 and VineGrower1, both root their vines from the same vine
            // prefab.
            for (int i = 0; i < growers.Length; i++) Set(growers[i] = Child<VineGrower>(bar, "VineGrower" + i), "_rootVinePrefab", vine);
            Set(bar, "_vineGrowers", growers);
            // The seed panel lies over the rest of the main canvas: while it shows, its blocker takes the clicks round it.
            seed.transform.parent.Find("SeedInputBlocker").SetAsLastSibling();
            seed.transform.SetAsLastSibling();

            // The leaves that fly from the region to its label and on to the bar.
            var tornado = Root<ResourceTornadoHandler>("ResourceTornado");
            tornado.resourceOriginOnUi = ChildObject(tornado, "CurrencyPoint").transform;
            Set(tornado, "climateOnUi", ChildObject(tornado, "ClimatePoint").transform);
            // Each of the three leaves is its own prefab named after its field, built by Leaf.
            foreach (var f in new[] { "leafUp", "leafDown", "leafRecycle" }) Set(tornado, f, Leaf(f));
            foreach (var f in new[] { "tempUpPrefab", "tempDownPrefab", "humUpPrefab", "humDownPrefab" }) Set(tornado, f, PrefabObject(f));

            var pause = Root<PauseMenu>("PauseMenu");
            ScreenCanvas(pause, 1);
            pause.gameObject.AddComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            // The pause menu's tweener starts hidden; the next line finds this same component
            // through GetComponent.
            Add<UiTweener>(pause).startsHidden = true;
            Set(pause, "uiTweener", pause.GetComponent<UiTweener>());
            foreach (var b in new[] { "returnToWorldMapButton", "returnToMainMenuButton", "restartTierButton", "restartMapButton", "screenshotModeButton" })
                Set(pause, b, Child<Button>(pause, b));
            Set(pause, "screenshotModeText", Text(pause, "screenshotModeText"));
            Set(pause, "seedDisplay", ChildObject(pause, "seedDisplay"));
        }

        /// <summary>One WorldMapMission per campaign mission, spread round the planet (latitude by region), each with its
        /// marker children (the splats of its region on the map).</summary>
        static void Missions(PlanetController planet)
        {
            // Mission order in CampaignData sets the longitude: index i sits at 25·i degrees.
            var missions = Asset<CampaignData>("CampaignData").missions;
            for (int i = 0; i < missions.Count; i++)
            {
                var mission = Child<WorldMapMission>(planet, missions[i].mission.ToString());
                Set(mission, "mission", missions[i].mission);
                var data = ScriptableObjectSingleton<MissionConfig>.Instance.GetDataForKey(missions[i].mission);
                // A mission with no MissionConfig entry sits on the equator. Otherwise Tropical
                // missions sit at latitude 0, Polar at 55, City at -30 and any other region at 25
                // degrees.
                float latitude = data == null ? 0f : data.Region switch { Region.Tropical => 0f, Region.Polar => 55f, Region.City => -30f, _ => 25f };
                // Angles past 360 wrap round: index 15 gives 375 degrees, the same meridian as 15.
                float longitude = 25f * i;
                mission.transform.position = Surface(latitude, longitude);
                // m = -1, 0, 1 names Marker0, Marker1 and Marker2. The outer two sit 4 degrees of
                // longitude either side and the middle one 3 degrees north. For a Polar mission at
                // index 2, at (55, 50), they land at (55, 46), (58, 50) and (55, 54).
                for (int m = -1; m <= 1; m++)
                {
                    var splat = ChildObject(mission, "Marker" + (m + 1)).transform;
                    splat.position = Surface(latitude + (m == 0 ? 3f : 0f), longitude + 4f * m);
                    splat.localScale = Vector3.one * 0.25f;
                }
            }
        }

        /// <summary>
        /// Maps latitude and longitude in degrees to a point at distance SURFACE_HEIGHT from the
        /// origin. (0, 0) gives (0, 0, -1) times the radius, facing the camera; longitude 90 gives
        /// +x and latitude 90 gives +y.
        /// </summary>
        static Vector3 Surface(float latitude, float longitude)
        {
            float lat = latitude * Mathf.Deg2Rad, lon = longitude * Mathf.Deg2Rad;
            // The squares of the three components sum to one for any angles, so every point lies
            // exactly one radius out.
            return new Vector3(Mathf.Sin(lon) * Mathf.Cos(lat), Mathf.Sin(lat), -Mathf.Cos(lon) * Mathf.Cos(lat)) * WorldMapMission.SURFACE_HEIGHT;
        }

        /// <summary>The mission's pop-up: its panels, labels and buttons, wired as the scene wires them (Play, seed).</summary>
        static MissionInfoPopup Popup(Component parent, WorldMapSceneHandler handler, CustomSeedInput seed)
        {
            // The pop-up sits 300 units in from the right edge, centred vertically.
            var popup = Place(Child<MissionInfoPopup>(parent, "MissionInfoPopup"), 1f, 0.5f, -300f, 0f);
            Set(popup, "regionIcon", Child<Image>(popup, "RegionIcon"));
            foreach (var panel in new[] { "unlockRequirementsPanel", "biomePanel", "animalPanel", "climatePanel" }) Set(popup, panel, ChildObject(popup, panel));
            foreach (var parentField in new[] { "biomeParent", "animalParent" }) Set(popup, parentField, ChildObject(popup, parentField).transform);
            Set(popup, "unlockMissionButtons", Place(Child<VerticalLayoutGroup>(popup, "unlockMissionButtons"), 0.5f, 0.5f, 0f, 250f).transform);
            var fill = Child<Image>(popup, "ClimateFill");
            Set(popup, "climateFill", fill);
            foreach (var lookup in new[] { "missionTitleStringLookup", "regionTitleStringLookup", "unlockRequirementsStringLookup", "biomeStringLookup",
                         "animalLabelStringLookup", "climateLabelStringLookup" })
                Set(popup, lookup, Label<TextMeshProUGUI>(popup, lookup));
            // The buttons stack on the pop-up's centre: unlock buttons 250 up, Play 250 down and
            // the seed button 360 down.
            var play = Place(Child<Button>(popup, "mainButton"), 0.5f, 0.5f, 0f, -250f);
            play.gameObject.AddComponent<Image>();
            play.onClick.AddListener(handler.PressPlayButton);
            Set(popup, "mainButton", play);
            Set(popup, "mainButtonStringLookup", Label<TextMeshProUGUI>(play, "Label"));
            var seedButton = Place(Child<Button>(popup, "seedButton"), 0.5f, 0.5f, 0f, -360f);
            seedButton.onClick.AddListener(seed.Show);
            Set(popup, "seedButton", seedButton);
            Set(popup, "buttonOrangeColour", new Color(1f, 0.55f, 0.1f));
            Set(popup, "buttonGreyColour", Color.grey);
            Set(popup, "tickIconPrefab", PrefabObject("Tick"));
            // The animal portrait prefab carries an Image of its own plus a child Image named
            // Icon; the pop-up is given its GameObject.
            var portrait = Prefab<IconHover>("AnimalPortrait");
            portrait.gameObject.AddComponent<Image>();
            Child<Image>(portrait, "Icon");
            Set(popup, "animalPortraitPrefab", portrait.gameObject);
            // The unlock button prefab wires its own Button to its OnButtonClicked, then hands the
            // button and its label to its fields.
            var unlock = Prefab<UnlockMissionButton>("UnlockMissionButton");
            var unlockButton = unlock.gameObject.AddComponent<Button>();
            unlock.gameObject.AddComponent<Image>();
            unlockButton.onClick.AddListener(unlock.OnButtonClicked);
            Set(unlock, "button", unlockButton);
            Set(unlock, "labelStringLookup", Label<TextMeshProUGUI>(unlock, "Label"));
            Set(popup, "unlockMissionButtonPrefab", unlock);
            return popup;
        }

        /// <summary>The biome icons the pop-up lists (UiPrefabObjectsHolder's type icons): a blank icon prefab for each tier-2
        /// type a mission names.</summary>
        static void BiomeIcons()
        {
            // typeIcons is a private instance field, reached by reflection; if it is renamed,
            // GetField returns null and the next line throws.
            var field = typeof(UiPrefabObjectsHolder).GetField("typeIcons", BindingFlags.Instance | BindingFlags.NonPublic);
            // The field's type must be a generic list with one type argument: it is created empty,
            // cast to IList, and its argument gives the element type.
            var icons = (IList)Activator.CreateInstance(field.FieldType);
            // Every tier-2 type named by any mission gets one icon; a type named by two missions
            // appears only once, after Distinct.
            foreach (var type in MissionConfig.Instance.missionData.SelectMany(m => m.tier2Types).Distinct())
            {
                var icon = Activator.CreateInstance(field.FieldType.GetGenericArguments()[0]);
                Set(icon, "type", type);
                // The icon prefab is named after the type plus Icon.
                Set(icon, "gameObject", Prefab<Image>(type + "Icon").gameObject);
                icons.Add(icon);
            }
            // The new list replaces whatever the holder's singleton held before.
            field.SetValue(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance, icons);
        }

        /// <summary>The custom seed panel: two coordinate fields with their placeholders, randomize, confirm and close.</summary>
        static CustomSeedInput SeedInput(Component parent)
        {
            var blocker = Stretch(Child<Image>(parent, "SeedInputBlocker")); // over the screen, under the input, while it shows
            blocker.gameObject.SetActive(false);
            var seed = Child<CustomSeedInput>(parent, "CustomSeedInput");
            seed.gameObject.AddComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            Set(seed, "inputBlocker", blocker);
            Set(seed, "uiTweener", Add<UiTweener>(seed));
            seed.GetComponent<UiTweener>().startsHidden = true;
            // One validator serves both fields. CustomValidator makes TMP_InputField pass each
            // typed character to inputValidator.
            var validator = ScriptableObject.CreateInstance<SeedInputValidator>();
            validator.allowedCharacters = "0123456789.";
            foreach (var axis in new[] { "x", "y" })
            {
                var field = Child<TMP_InputField>(seed, axis + "Input");
                field.characterValidation = TMP_InputField.CharacterValidation.CustomValidator;
                field.inputValidator = validator;
                Set(seed, axis + "Input", field);
                Set(seed, axis + "Placeholder", Text(seed, axis + "Placeholder").gameObject);
            }
            Set(seed, "errorText", ChildObject(seed, "errorText"));
            // Randomize, confirm and close each call the panel's own method; close calls Hide.
            foreach (var (name, press) in new (string, UnityEngine.Events.UnityAction)[] { ("randomizeButton", seed.RandomizeSeed), ("confirmButton", seed.Confirm), ("closeButton", seed.Hide) })
                Child<Button>(seed, name).onClick.AddListener(press);
            return seed;
        }

        /// <summary>A flying leaf: one leaf shape, one colour.</summary>
        static RotatingFlyingObject Leaf(string name)
        {
            var leaf = Prefab<RotatingFlyingObject>(name);
            var rotatable = ChildObject(leaf, "Rotatable");
            Set(leaf, "rotatableObject", rotatable.transform);
            // The shape object sits under Rotatable and starts inactive; it is the only entry in
            // _potentialLeaves.
            var shape = ChildObject(rotatable.transform, "Leaf");
            shape.AddComponent<MeshRenderer>();
            shape.SetActive(false);
            Set(leaf, "_potentialLeaves", new[] { shape });
            Set(leaf, "_possibleColours", new[] { new Color(0.4f, 0.8f, 0.3f) });
            return leaf;
        }

        /// <summary>
        /// Makes a bare Canvas with a RectTransform. No GraphicRaycaster is added, so graphics on
        /// this canvas get no pointer events through it.
        /// </summary>
        static Canvas MakeCanvas(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            return go.AddComponent<Canvas>();
        }

    }
}
