// The prefabs the game places from its asset holders: a view per building type (PrefabHolder's lookup, with the view
// parts its type's code reaches and the ability its building carries), the recyclers the stations launch, and the UI
// prefabs of UiPrefabObjectsHolder. Art stays blank: each part a prefab's scripts reference is a blank child.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Controller;
using Data;
using Framework;
using Lib;
using Lib.Recyclers;
using Menus.MenuElements;
using Model;
using Model.Buildings;
using SoundManager;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using View;
using View.Buildings;
using View.Buildings.Nature;
using View.Buildings.Tier1;
using View.Buildings.Tier2;
using View.Buildings.Tier3;
using View.UiHelpers;
using View.UiHelpers.BuildingIndicators;
using Utils.UiAnimation;
using static Host.Scenes;
using Type = Model.Type;

namespace Host
{
    static class BuildingPrefabs
    {
        /// <summary>The view scripts a building type's own code looks for on its view (besides ViewBuilding).</summary>
        static readonly Dictionary<Type, System.Type[]> Views = new Dictionary<Type, System.Type[]>
        {
            [Type.Turbine] = new[] { typeof(ViewTurbine) },
            [Type.Irrigator] = new[] { typeof(ViewIrrigator) },
            [Type.Excavator] = new[] { typeof(ViewExcavator) },
            [Type.WaterPump] = new[] { typeof(ViewWaterpump) },
            [Type.Sandbank] = new[] { typeof(ViewSandbank) },
            [Type.ConeFilter] = new[] { typeof(ViewConeFilter) },
            [Type.UnderseaDredger] = new[] { typeof(ViewMonorailPylon), typeof(ViewUnderseaDredger) },
            [Type.Fissure] = new[] { typeof(ViewFissure) },
            [Type.Rubble] = new[] { typeof(ViewRubble) },
            [Type.RubbleCleanWater] = new[] { typeof(ViewRubble) },
            [Type.RubbleLagoon] = new[] { typeof(ViewRubble) },
            [Type.Skyscraper] = new[] { typeof(ViewSkyscraper) },
            [Type.SkyscraperShell] = new[] { typeof(ViewSkyscraper) },
            [Type.SkyscraperBamboo] = new[] { typeof(ViewSkyscraper) },
            [Type.SolarAmplifier] = new[] { typeof(ViewSolarAmplifier) },
            [Type.Beehive] = new[] { typeof(ViewBeehive) },
            [Type.Heliocage] = new[] { typeof(ViewHeliocage) },
            [Type.BambooNursery] = new[] { typeof(ViewSkyscraper), typeof(ViewBambooNursery) }, // a skyscraper the pointer sees through too
            [Type.PowerPylon] = new[] { typeof(ViewPowerPylon) },
            [Type.RadiationCleanser] = new[] { typeof(ViewRadiationCleanser) },
            [Type.Littarium] = new[] { typeof(ViewLittarium) },
            [Type.CoralLabWater] = new[] { typeof(ViewCoralLabWater) },
            [Type.IgneousHeatsink] = new[] { typeof(ViewIgneousHeatsink) },
            [Type.AlgaeGreenhouseWater] = new[] { typeof(ViewAlgaeGreenhouseWater) },
            [Type.MonorailPylon] = new[] { typeof(ViewMonorailPylon) },
            [Type.RecyclingBeacon] = new[] { typeof(ViewRecyclingBeacon) },
            [Type.MonorailRecyclerStation] = new[] { typeof(ViewMonorailPylon), typeof(ViewMonorailRecyclingStation) },
            [Type.WaterRecyclerStation] = new[] { typeof(ViewWaterRecyclerStation) },
            [Type.AirRecyclerStation] = new[] { typeof(ViewAirRecyclerStation) },
            [Type.LoadingPort] = new[] { typeof(ViewLoadingPort) },
            [Type.RecyclingSilo] = new[] { typeof(ViewRecyclingSilo) },
            [Type.AnimalObservatory] = new[] { typeof(ViewAnimalObservatory) },
            [Type.Airship] = new[] { typeof(ViewAirshipBuilding) },
            [Type.RocketSilo] = new[] { typeof(ViewRocketSilo) },
            [Type.SeedbankUplink] = new[] { typeof(ViewSeedbankUplink) },
        };

        /// <summary>The regions whose satellites the city's first rocket stages put up, a stage each, in the order the
        /// seedbank lists them.</summary>
        static readonly Mission[] Satellites = { Mission.TemperateRiver, Mission.TropicalIsland, Mission.PolarVolcano, Mission.CoastalCity };

        /// <summary>The ability each ability building carries (StartFire aims the solar amplifier's beam, Dredge digs with the
        /// dredger, Monorail runs from a pylon, the observatory scans for animals).</summary>
        static readonly Dictionary<Type, Power> Abilities = new Dictionary<Type, Power>
        {
            [Type.SolarAmplifier] = Power.StartFire,
            [Type.UnderseaDredger] = Power.Dredge,
            [Type.MonorailPylon] = Power.Monorail,
            [Type.AnimalObservatory] = Power.AnimalLure,
        };

        static View.Decor.PowerCable s_Cable;

        public static void Build()
        {
            var holder = ScriptableObjectSingleton<PrefabHolder>.Instance;
            s_Cable = Prefab<View.Decor.PowerCable>("PowerCable");
            Set(s_Cable, "lineRenderer", s_Cable.gameObject.AddComponent<LineRenderer>());
            Set(s_Cable, "segmentCount", 8);
            var lookup = new Dictionary<Type, ViewBuilding>();
            foreach (var data in Resources.LoadAll<BuildingData>("BuildingData/"))
                lookup[data.buildingType] = View(data.buildingType, data.buildingType.ToString());
            Set(holder, "_buildingTypeLookup", lookup);
            Set(holder, "smallExcavator", View(Type.Excavator, "SmallExcavator"));
            // Burnt buildings and rubble come in one prefab a footprint.
            var burnt = new Dictionary<int, ViewBuilding>();
            var rubble = new Dictionary<int, ViewBuilding>();
            for (int size = 1; size <= 3; size++)
            {
                burnt[size] = View(Type.BurntBuilding, "BurntBuilding" + size);
                rubble[size] = View(Type.Rubble, "Rubble" + size);
            }
            Set(holder, "_burntBuildingLookup", burnt);
            Set(holder, "_rubbleBuildingLookup", rubble);
            holder.recyclerPrefabs = new PrefabHolder.RecyclerPrefabs
            {
                waterRecyclerPrefab = Boat(),
                airRecyclerPrefab = Art(Fill(Prefab<AirRecycler>("AirRecycler"))),
            };
            holder.oceanSwellPrefab = PrefabObject("OceanSwell");
            UiPrefabs(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance);
        }

        static ViewBuilding View(Type type, string name)
        {
            var view = Prefab<ViewBuilding>(name);
            view.type = type;
            view.buildingModel = ChildObject(view, "Model");
            view.powerCablePoint = ChildObject(view, "PowerCablePoint").transform;
            view.recyclingArrowPoint = ChildObject(view, "RecyclingArrowPoint").transform;
            view.abilityAnchor = ChildObject(view, "AbilityAnchor").transform;
            Set(view, "powerCablePrefab", s_Cable);
            var model = view.buildingModel.AddComponent<MeshRenderer>();
            model.sharedMaterial = new Material((Shader)null);
            Set(view, "highlightRenderers", new List<Renderer> { model });
            if (type == Type.RocketSilo || type.IsRocketStage()) // the rocket's parts send drones to spark on their points
            {
                var points = Deserialized(view.gameObject.AddComponent<DroneInterestPoints>());
                Set(points, "_interestPoints", Enumerable.Range(0, 6).Select(i => ChildObject(view, "InterestPoint" + i).transform).ToArray());
            }
            if (Views.TryGetValue(type, out var views))
                foreach (var script in views) FillFields(Deserialized(view.gameObject.AddComponent(script)), view, 3);
            if (type == Type.Airship) Fill(Child<View.Buildings.Tier3.Airship>(view, "Airship"));
            if (type.IsRocketStage()) // its seed store's fill, and the region its satellite looks at
            {
                var stage = Deserialized(view.gameObject.AddComponent<ViewRocketStage>());
                if (type == Type.RocketStage9) // the built rocket, hidden until the full seedbank is loaded into it
                {
                    var rocket = Child<View.Buildings.Tier3.Rocket>(view, "Rocket");
                    rocket.gameObject.SetActive(false);
                    Set(stage, "rocket", Fill(rocket));
                }
                FillFields(stage, view, 2);
                ((ViewSeedStore)Get(stage, "seedStore")).gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                if (type - Type.RocketStage1 < Satellites.Length) Set(stage, "missionSatelliteToEnable", Satellites[type - Type.RocketStage1]);
            }
            if (view.GetComponent<ViewExcavator>() is { } excavator) // its placement clip's event starts the sweep, through the trigger on the clip's object
            {
                var placement = (Animation)Get(excavator, "PlacementAnimation");
                placement.clip = new AnimationClip { name = "ExcavatorPlacement", length = 1.5f, events = new[] { new AnimationEvent { functionName = "FireProjectile", time = 1f } } };
                placement.gameObject.AddComponent<View.Effects.ExcavatorEffectTrigger>().Excavator = excavator;
            }
            // The animator or animation the view's script finds among the model's parts.
            if (type is Type.RecyclingSilo or Type.LoadingPort) Child<Animator>(view, "Animator");
            if (type is Type.Sandbank or Type.MonorailRecyclerStation)
            {
                var animation = Child<Animation>(view, "Animation");
                if (type == Type.MonorailRecyclerStation) // the doors its script opens and closes by name
                    foreach (var clip in new[] { "MonorailRecyclingStationOpen", "MonorailRecyclingStationClose" })
                        animation.AddClip(new AnimationClip { name = clip }, clip);
            }
            if (view.TryGetComponent<ViewMonorailRecyclingStation>(out var station)) // its vehicle opens to take a building
                Art(Child<Animation>((Component)typeof(ViewMonorailRecyclingStation).GetField("recyclingMonorailVehiclePrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(station), "Open"));
            // The model's collider, where a ray looks for it: an ability building's to be pressed, a skyscraper's to be seen through.
            var footprint = type.GetBuildingDataForType()?.footprint.x ?? 1;
            var centre = (footprint - 1) / 2f;
            if (Abilities.ContainsKey(type)) Colliders.Box(model, Layer.ActivatableBuilidng, new Vector3(centre, 0.5f, centre), new Vector3(footprint, 1f, footprint));
            if (type.IsSkyscraper()) Colliders.Box(model, Layer.Skyscraper, new Vector3(centre, 1.5f, centre), new Vector3(footprint, 3f, footprint));
            // The irrigator's pair of sprinklers for each of its six rotations.
            if (view.GetComponent<ViewIrrigator>() is { } irrigator)
            {
                var sprinklers = new List<ViewIrrigator.GameObjectPair>();
                for (int i = 0; i < 6; i++) sprinklers.Add(new ViewIrrigator.GameObjectPair { first = ChildObject(view, "SprinklerA" + i), second = ChildObject(view, "SprinklerB" + i) });
                Set(irrigator, "sprinklers", sprinklers);
            }
            if (Abilities.TryGetValue(type, out var power))
            {
                var ability = Deserialized(view.gameObject.AddComponent<AbilityBuilding>());
                ability.ability = power;
                Set(ability, "buildingRenderer", model);
            }
            // ViewBuilding's own references past these (cable, arrow, indicator) are the game's to set at run time.
            return Art(view);
        }

        /// <summary>The boat (its target tile is set at run time, so only its model is a part).</summary>
        static WaterRecycler Boat()
        {
            var boat = Prefab<WaterRecycler>("WaterRecycler");
            boat.boat = Art(Child<Animation>(boat, "Boat"));
            return boat;
        }

        /// <summary>The UI prefabs the game instantiates: the build bar's button (with its type, cost and icon), the unlock
        /// blocker, the hover button and panel of grouped buildings, arrows, indicators, lines and the confirmation dialog.</summary>
        static void UiPrefabs(UiPrefabObjectsHolder ui)
        {
            var button = UiPrefab<BuildingButton>("BuildingButton");
            button.gameObject.AddComponent<Image>();
            button.gameObject.AddComponent<Button>().targetGraphic = button.GetComponent<Image>();
            Deserialized(button.gameObject.AddComponent<TypeComponent>());
            Deserialized(button.gameObject.AddComponent<UiTweener>());
            var grow = Deserialized(button.gameObject.AddComponent<Utils.UiAnimation.Animations.OnShow.GrowOnShow>()); // the tier reveal grows it
            grow.toAnimate = ChildObject(button, "Visual").transform;
            // Its info pop-up is the HUD's, handed over in Init.
            Set(button, "costText", Text(button, "Cost"));
            Set(button, "costHolder", ChildObject(button, "CostHolder"));
            foreach (var image in new[] { "icon", "border", "halfSplitBg" }) Set(button, image, Child<Image>(button, image));
            Set(button, "halfSplitMask", ChildObject(button, "HalfSplitMask"));
            ui.buildingButtonPrefab = button;
            // The unlock blocker covers its button: a player's click on a locked button ends on it.
            var blocker = UiPrefab<BuildingButtonUnlockConditionBlocker>("UnlockBlocker");
            Set(blocker, "parentImage", blocker.gameObject.AddComponent<Image>());
            blocker.gameObject.AddComponent<Button>();
            ui.buttonUnlockConditionBlockerPrefab = Fill(blocker);
            var panel = UiPrefab<ExtraBuildingsPanel>("ExtraBuildingsPanel");
            Deserialized(panel.gameObject.AddComponent<UiTweener>());
            ui.extraBuildingsPanel = Fill(panel);
            var hover = UiPrefab<ExtraBuildingsHoverButton>("ExtraBuildingsHoverButton");
            hover.gameObject.AddComponent<Button>();
            ui.extraBuildingsHoverButton = hover;
            ui.buildingArrow = Arrow("BuildingArrow");
            ui.sadAnimalArrow = Arrow("SadAnimalArrow");
            ui.connectivityIndicator = Indicator(UiPrefab<ConnectivityIndicator>("ConnectivityIndicator"));
            ui.dredgeIndicator = Indicator(UiPrefab<DredgeIndicator>("DredgeIndicator"));
            ui.confirmationDialogPrefab = Fill(UiPrefab<ConfirmationDialog>("ConfirmationDialog"));
            foreach (var b in new[] { "confirmButton", "cancelButton" })
                Text(((Component)typeof(ConfirmationDialog).GetField(b, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui.confirmationDialogPrefab)), "Label");
            ui.lineIndicatorPrefab = Prefab<Polyline>("LineIndicator");
            var line = Prefab<LineRenderer>("ParabolicLine");
            ui.parabolicLinePrefab = Deserialized(line.gameObject.AddComponent<ParabolicLine>());
            ui.tier3AnimalsButton = UiPrefab<Button>("Tier3AnimalsButton").gameObject;
        }

        /// <summary>An arrow: its image and its bounce (its test target stays unset: a set one would replace the real target).</summary>
        static AlertArrow Arrow(string name)
        {
            var arrow = UiPrefab<AlertArrow>(name);
            var image = Child<Image>(arrow, "Arrow");
            image.raycastTarget = false; // it points, the pointer goes through
            Set(arrow, "arrow", image);
            Art(Child<Animation>(arrow, "arrowBounce")); // the clip the arrow rewinds by name
            return arrow;
        }

        static T Indicator<T>(T indicator) where T : BaseBuildingIndicator
        {
            Deserialized(indicator.gameObject.AddComponent<UiTweener>());
            indicator.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false; // shown over the map: it takes no click
            return Fill(indicator);
        }

        static T UiPrefab<T>(string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(PrefabObject(name + "Holder").transform, false);
            return Deserialized(go.AddComponent<T>());
        }

        /// <summary>What Fill leaves for art: a blank clip in each animation and clip field, a silent bank in each sound field,
        /// two points on each line.</summary>
        static T Art<T>(T root) where T : Component
        {
            foreach (var script in root.GetComponentsInChildren<MonoBehaviour>(true))
                for (var t = script.GetType(); t != null && t.Assembly == typeof(GameController).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.FieldType == typeof(AnimationClip) && f.GetValue(script) == null) f.SetValue(script, new AnimationClip { name = f.Name });
                        else if (f.FieldType == typeof(EffectSoundBank) && f.GetValue(script) == null) f.SetValue(script, ScriptableObject.CreateInstance<EffectSoundBank>());
            foreach (var animation in root.GetComponentsInChildren<Animation>(true))
                if (!animation.clip) animation.clip = new AnimationClip { name = animation.name };
            foreach (var line in root.GetComponentsInChildren<LineRenderer>(true))
                if (line.positionCount == 0) line.positionCount = 2; // a line's two ends, as a new one has them
            return root;
        }
    }
}
