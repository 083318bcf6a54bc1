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
            var dock = Ui<AnimalNeedsDock>(ui, "AnimalNeedsDock");
            dock.gameObject.AddComponent<UiTweener>().startsHidden = true;
            ui.animalDock = dock.gameObject;
            var button = Ui<AnimalGroupButton>(Prefabs(), "AnimalGroupButton");
            button.gameObject.AddComponent<Button>();
            FontText(button, "Name");
            foreach (var field in new[] { "happiness", "flash", "icon" })
            {
                var image = Ui<Image>(button, field);
                image.gameObject.AddComponent<IconHover>();
                Set(button, field, image);
            }
            Set(dock, "groupButtonPrefab", Fill(button));
            Set(dock, "infoPanel", GroupPanel(dock, "InfoPanel"));
            Set(dock, "sortSprites", new Sprite[(int)AnimalNeedsDock.SortBy.Count]);
            Set(dock, "animalGroupCount", Text(Ui<RectTransform>(dock, "GroupCount"), "Count")); // its holder hides as the dock expands
            Fill(dock);
            // The chosen group's dismiss and relocate buttons act through its panel.
            var info = (AnimalGroupPanel)Get(dock, "infoPanel");
            UnityEventTools.AddPersistentListener(dock.dismissButton.onClick, info.DismissAnimalHerd);
            UnityEventTools.AddPersistentListener(dock.relocateButton.onClick, info.MoveAnimalHerd);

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
