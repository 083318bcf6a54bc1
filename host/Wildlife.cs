// The wildlife of the "Main" scene: AnimalController with its tuning and the overhead flock, the animal tutorial, one view
// prefab per animal group type (an individual with a collider on the Animal layer), the groups' dock and panel on the HUD,
// and the older herds' parts (herd and animal prefabs of the lure's configs, the sonar ping, the air reservation). Art
// stays blank; the tuning values are placeholders (the scene's own aren't known).
using System;
using System.Collections.Generic;
using Controller;
using Data;
using Framework;
using Model;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEditor.Events;
using Utils.UiAnimation;
using View;
using View.Animals;
using View.Handlers;
using View.UiHelpers;
using View.UiHelpers.AnimalInterface;
using static Host.Scenes;

namespace Host
{
    static class Wildlife
    {
        public static void Build()
        {
            var controller = Root<AnimalController>("AnimalController");
            Set(controller, "timeBetweenRuns", 1f);
            Set(controller, "onlyRunWhenMapIsStable", true);
            controller.territoryMaxLimitFactorPoor = 0.5f;
            controller.territoryMaxLimitFactorAdequate = 0.75f;
            controller.territoryBoostForNeedMultiplier = 0.5f;
            var flock = Prefab<BirdFlock>("OverheadBirds");
            var birds = new List<FlyingBird>();
            for (int i = 0; i < 3; i++)
            {
                var bird = Child<FlyingBird>(flock, "Bird" + i);
                bird.gameObject.AddComponent<Animator>();
                bird.spawnChance = 1f;
                birds.Add(bird);
            }
            Set(flock, "birds", birds);
            Set(flock, "flyingTime", new FloatRange(20f, 30f));
            Set(controller, "defaultOverheadBirdsPrefab", flock.gameObject);

            var tutorial = Root<TutorialControllerAnimals>("TutorialControllerAnimals");
            var pointer = Child<UnityEngine.UI.Image>(tutorial, "Pointer");
            Deserialized(pointer.gameObject.AddComponent<UiTweener>());
            Set(tutorial, "pointer", pointer.rectTransform);

            // A group's view: its behaviour and one individual whose way of moving fits the group's category.
            var groups = ScriptableObjectSingleton<AnimalGroupsPrefabHolder>.Instance;
            groups.animalGroupPrefabs = new Dictionary<AnimalType, ViewAnimalGroup>();
            foreach (var data in Resources.LoadAll<AnimalGroupData>("Animals/Logic/"))
                groups.animalGroupPrefabs[data.type] = GroupView(data);
            groups.fallbackAnimalGroupPrefab = groups.animalGroupPrefabs[AnimalType.Deer];

            // The HUD's groups: the dock (a button a group, the panel of the chosen one) and the panel over a hovered group.
            var ui = UIHandler.Instance;
            Set(ColorHandler.Instance, "happinessColorBlocks", new Dictionary<AnimalNeed.State, ColorHandler.HappinessColorBlock>
            {
                [AnimalNeed.State.Poor] = new ColorHandler.HappinessColorBlock { fill = Color.red },
                [AnimalNeed.State.Adequate] = new ColorHandler.HappinessColorBlock { fill = Color.yellow },
                [AnimalNeed.State.Ideal] = new ColorHandler.HappinessColorBlock { fill = Color.green },
            });
            Set(ui, "animalGroupPanelPrefab", GroupPanel(Prefabs(), "AnimalGroupPanel"));
            // The dock at the screen's left: the list of the groups' buttons, or the chosen group's panel with its buttons below
            // it; the toggle at its top right. It starts slid off the left edge by the list's width (its collapsed place), the
            // toggle showing beside it; shown, it slides in and its content grows; hidden in place, its content shrinks.
            var dock = Place(Size(Ui<AnimalNeedsDock>(ui, "AnimalNeedsDock"), 437f, 540f), 0f, 0.5f);
            ((RectTransform)dock.transform).pivot = new Vector2(0f, 0.5f);
            dock.gameObject.AddComponent<UiTweener>().startsHidden = true;
            Set(Add<Utils.UiAnimation.Animations.OnShow.SlideOnShow>(dock), "hiddenOffset", new Vector2(-437f, 0f));
            var content = Stretch(Ui<RectTransform>(dock, "Content"));
            Add<Utils.UiAnimation.Animations.OnShow.GrowOnShow>(dock).toAnimate = content;
            ui.animalDock = dock.gameObject;
            var list = Corner(Ui<RectTransform>(content, "ScrollViewHolder"), 416f, 460f);
            var scroll = Stretch(Ui<RectTransform>(list, "ScrollView"));
            Set(dock, "scrollViewHolder", list);
            Set(dock, "scrollView", scroll.gameObject);
            Set(dock, "buttonParent", Stretch(Ui<VerticalLayoutGroup>(scroll, "buttonParent")).transform);
            var button = Ui<AnimalGroupButton>(Prefabs(), "AnimalGroupButton");
            var row = (RectTransform)button.transform; // a row as wide as the list (none while the list is closed to nothing)
            row.anchorMin = new Vector2(0f, 1f);
            row.anchorMax = Vector2.one;
            row.sizeDelta = new Vector2(0f, 60f);
            button.gameObject.AddComponent<Button>();
            FontText(button, "Name");
            foreach (var (field, x) in new[] { ("happiness", 1f), ("icon", 0f) }) // the icons at its ends name what they show
            {
                var image = Place(Size(Ui<Image>(button, field), 40f, 40f), x, 0.5f, 30f - 60f * x);
                Add<IconHover>(image);
                Set(button, field, image);
            }
            var flash = Stretch(Ui<Image>(button, "flash"));
            flash.raycastTarget = false; // art over the button
            Set(button, "flash", flash);
            Set(dock, "groupButtonPrefab", Fill(button));
            var infoHolder = Corner(Ui<RectTransform>(content, "InfoPanelHolder"), 0f, 460f);
            Set(dock, "infoPanelHolder", infoHolder);
            var info = GroupPanel(infoHolder, "InfoPanel");
            Set(dock, "infoPanel", info);
            // The chosen group's dismiss, relocate and next buttons in a row under its panel; dismiss and relocate act through
            // the panel.
            var extra = Place(Size(Ui<HorizontalLayoutGroup>(infoHolder, "InfoPanelButtons"), 400f, 60f), 0f, 0f, 200f, 40f);
            Set(dock, "infoPanelButtons", extra.gameObject);
            dock.dismissButton = Size(Ui<Button>(extra, "dismissButton"), 120f, 50f);
            UnityEventTools.AddPersistentListener(dock.dismissButton.onClick, info.DismissAnimalHerd);
            dock.dismissFill = Stretch(Ui<Image>(dock.dismissButton, "Fill"));
            dock.dismissFill.raycastTarget = false;
            dock.relocateButton = Size(Ui<Button>(extra, "relocateButton"), 120f, 50f);
            UnityEventTools.AddPersistentListener(dock.relocateButton.onClick, info.MoveAnimalHerd);
            dock.relocateButton.targetGraphic = dock.relocateButton.gameObject.AddComponent<Image>(); // its hover tints it
            dock.relocateHover = Add<IconHover>(dock.relocateButton);
            dock.relocateCost = Text(dock.relocateButton, "Cost");
            var next = Size(Ui<Button>(extra, "nextAnimalButton"), 120f, 50f);
            UnityEventTools.AddPersistentListener(next.onClick, dock.SelectNextAnimal);
            Set(dock, "nextAnimalButton", next);
            var toggle = Place(Size(Ui<RectTransform>(dock, "CloseButtonHolder"), 60f, 60f), 1f, 1f);
            toggle.pivot = Vector2.one;
            UnityEventTools.AddPersistentListener(Stretch(Ui<Button>(toggle, "ToggleButton")).onClick, dock.ToggleVisibility);
            Set(dock, "closeButtonHolder", toggle);
            Set(dock, "sortSprites", new Sprite[(int)AnimalNeedsDock.SortBy.Count]);
            Set(dock, "animalGroupCount", Text(Ui<RectTransform>(dock, "GroupCount"), "Count")); // its holder hides as the dock expands
            Fill(dock);

            // The animal goal pop-up (the lure's choice of animal, its scans' results) on the tier-3 dial, and on the city's
            // dial (shown at tier 3) the panel whose click opens it.
            var dials = ProgressionInterfaceHandler.Instance;
            var cityDial = (GameObject)Get(dials, "tier3CityProgressDial");
            cityDial.SetActive(false);
            var popup = Ui<AnimalGoalPopup>(ui, "AnimalGoalPopup");
            Deserialized(popup.gameObject.AddComponent<UiTweener>());
            Set(popup, "tier3Normal", ((GameObject)Get(dials, "tier3ProgressDial")).transform);
            Set(popup, "tier3City", cityDial.transform);
            foreach (var text in new[] { "hintText", "titleText" }) Set(popup, text, Label<TextMeshProUGUI>(popup, text));
            popup.scanButton = Ui<Button>(popup, "ScanButton");
            popup.scanButton.gameObject.AddComponent<Image>();
            UnityEventTools.AddPersistentListener(popup.scanButton.onClick, popup.PressScanButton);
            var result = Ui<AnimalPingResult>(Prefabs(), "AnimalPingResult");
            Set(result, "text", Label<TextMeshProUGUI>(result, "Text").GetComponent<TextMeshProUGUI>());
            Set(popup, "scanResultPrefab", Fill(result));
            Set(Get(ui, "tier3ProgressUICity"), "animalGoalPopup", Fill(popup));
            var display = Place(Ui<AnimalDisplayPanel>(cityDial.transform, "AnimalDisplayPanel"), 0.5f, 0.5f, 150f, -150f); // beside the ring
            display.gameObject.AddComponent<Image>();
            Fill(display);

            // The older herds: the lure's configs get a herd and an animal prefab; the handler its ping and air reservation.
            var holder = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance;
            holder.herdPrefab = Prefab<Herd>("Herd");
            foreach (var config in holder.animalConfigs)
            {
                var animal = Prefab<Animal>(config.Key.ToString());
                animal.gameObject.AddComponent<Animator>();
                Model(animal);
                animal.spawnParticlePrefab = PrefabObject("SpawnPoof");
                animal.despawnParticlePrefab = PrefabObject("DespawnPoof");
                config.Value.prefabs = new[] { animal };
            }
            var herds = UnityEngine.Object.FindObjectOfType<AnimalsHandler>();
            herds.sonarScanEffect = PrefabObject("SonarScan");
            var reservation = Prefab<AnimalAirReservation>("AirReservation");
            reservation.gameObject.AddComponent<SphereCollider>().radius = 1f;
            herds.airPositionReservationPrefab = reservation.gameObject;
            Set(herds, "overheadHeight", 14f);
            herds.overheadFlockPrefab = new Dictionary<Mission, GameObject>();
            foreach (Mission mission in Enum.GetValues(typeof(Mission))) herds.overheadFlockPrefab[mission] = flock.gameObject;
        }

        /// <summary>A group's panel: its happiness bar, info rows (label, value, warning), the need tiles and the bonuses.</summary>
        static AnimalGroupPanel GroupPanel(Component parent, string name)
        {
            var panel = Ui<AnimalGroupPanel>(parent, name);
            Set(panel, "uiTweener", panel.gameObject.AddComponent<UiTweener>());
            var info = Ui<RectTransform>(panel, "InfoTiles");
            for (int i = 0; i < 3; i++)
            {
                var row = Ui<RectTransform>(info, "Info" + i);
                FontText(row, "Label");
                FontText(row, "Value");
                Ui<Image>(row, "Warning");
            }
            Set(panel, "infoTileContainer", info);
            foreach (var title in new[] { "titleLabelObject", "needsTitleObject", "bonusTitleObject" })
                Set(panel, title, FontText(panel, title).gameObject);
            var need = Ui<NeedsTile>(Prefabs(), "NeedsTile");
            Set(need, "labelObject", FontText(need, "Label").gameObject);
            var threshold = Ui<Image>(Prefabs(), "Threshold");
            FontText(threshold, "Text");
            Set(need, "thresholdPrefab", threshold.gameObject);
            Set(need, "thresholdColors", new[] { Color.red, Color.yellow, Color.green });
            var icon = Ui<RectTransform>(Prefabs(), "TypeIcon");
            Ui<Image>(icon, "Icon").gameObject.AddComponent<IconHover>();
            Set(need, "typesIconPrefab", icon.gameObject);
            Set(panel, "needsTilePrefab", Fill(need));
            return Fill(panel);
        }

        /// <summary>A part of the dock at its top left, under the title, of that size.</summary>
        static RectTransform Corner(RectTransform part, float width, float height)
        {
            Place(Size(part, width, height), 0f, 1f, 10f, -70f);
            part.pivot = new Vector2(0f, 1f);
            return part;
        }

        /// <summary>An animal's blank model: a renderer with a blank material.</summary>
        static MeshRenderer Model(Component animal)
        {
            var model = Child<MeshRenderer>(animal, "Model");
            model.sharedMaterial = new Material((Shader)null);
            return model;
        }

        /// <summary>A text whose font follows the language.</summary>
        static TextMeshProUGUI FontText(Component parent, string name)
        {
            var text = Text(parent, name);
            Deserialized(text.gameObject.AddComponent<FontLookup>());
            return text;
        }

        static ViewAnimalGroup GroupView(AnimalGroupData data)
        {
            var group = Prefab<ViewAnimalGroup>(data.type + "Group");
            group.gameObject.AddComponent<ViewAnimalGroupBehaviour>();
            var individual = Prefab<ViewAnimalIndividual>(data.type.ToString());
            individual.animalType = data.type;
            Set(individual, "moveMode", data.category switch
            {
                AnimalCategory.Water => ViewAnimalIndividual.MovementMode.Aquatic,
                AnimalCategory.Air => ViewAnimalIndividual.MovementMode.Flying,
                _ => ViewAnimalIndividual.MovementMode.Ground,
            });
            Set(individual, "maxMoveSpeed", new FloatRange(0.5f, 1f));
            Set(individual, "rotationAnglePerSecond", 180f);
            Set(individual, "poofEffect", Prefab<ParticleSystem>("Poof"));
            var model = Model(individual);
            model.gameObject.layer = LayerMask.NameToLayer("Animal");
            model.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
            individual.animalModel = model.transform;
            Set(group, "individualPrefabs", new[] { new ViewAnimalGroup.ViewAnimalIndividualWithData { prefab = individual } });
            return group;
        }
    }
}
