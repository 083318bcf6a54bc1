// The prefabs the game places from its asset holders: a view per building type (PrefabHolder's lookup, with the view
// parts its type's code reaches and the ability its building carries), the recyclers the stations launch, and the UI
// prefabs of UiPrefabObjectsHolder. Art stays blank: each part a prefab's scripts reference is a blank child.
using System.Collections.Generic;
using System.Reflection;
using Controller;
using Data;
using Framework;
using Lib;
using Lib.Recyclers;
using Menus.MenuElements;
using Model;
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
            [Type.BambooNursery] = new[] { typeof(ViewBambooNursery) },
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
        };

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
                waterRecyclerPrefab = Parts(Prefab<WaterRecycler>("WaterRecycler")),
                airRecyclerPrefab = Parts(Prefab<AirRecycler>("AirRecycler")),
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
            if (Views.TryGetValue(type, out var views))
                foreach (var script in views) Parts((MonoBehaviour)Deserialized(view.gameObject.AddComponent(script)));
            if (type == Type.Airship) Parts(Child<View.Buildings.Tier3.Airship>(view, "Airship"));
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
            return view;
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
            ui.buildingButtonPrefab = Parts(button);
            ui.buttonUnlockConditionBlockerPrefab = Parts(UiPrefab<BuildingButtonUnlockConditionBlocker>("UnlockBlocker"));
            var panel = UiPrefab<ExtraBuildingsPanel>("ExtraBuildingsPanel");
            Deserialized(panel.gameObject.AddComponent<UiTweener>());
            ui.extraBuildingsPanel = Parts(panel);
            var hover = UiPrefab<ExtraBuildingsHoverButton>("ExtraBuildingsHoverButton");
            hover.gameObject.AddComponent<Button>();
            ui.extraBuildingsHoverButton = hover;
            ui.buildingArrow = Parts(UiPrefab<AlertArrow>("BuildingArrow"));
            ui.sadAnimalArrow = Parts(UiPrefab<AlertArrow>("SadAnimalArrow"));
            ui.connectivityIndicator = Indicator(UiPrefab<ConnectivityIndicator>("ConnectivityIndicator"));
            ui.dredgeIndicator = Indicator(UiPrefab<DredgeIndicator>("DredgeIndicator"));
            ui.confirmationDialogPrefab = Parts(UiPrefab<ConfirmationDialog>("ConfirmationDialog"));
            foreach (var b in new[] { "confirmButton", "cancelButton" })
                Text(((Component)typeof(ConfirmationDialog).GetField(b, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui.confirmationDialogPrefab)), "Label");
            ui.lineIndicatorPrefab = Prefab<Polyline>("LineIndicator");
            var line = Prefab<LineRenderer>("ParabolicLine");
            ui.parabolicLinePrefab = Deserialized(line.gameObject.AddComponent<ParabolicLine>());
            ui.tier3AnimalsButton = UiPrefab<Button>("Tier3AnimalsButton").gameObject;
        }

        static T Indicator<T>(T indicator) where T : BaseBuildingIndicator
        {
            Deserialized(indicator.gameObject.AddComponent<UiTweener>());
            return Parts(indicator);
        }

        static T UiPrefab<T>(string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(PrefabObject(name + "Holder").transform, false);
            return Deserialized(go.AddComponent<T>());
        }

        /// <summary>A blank part for each unset serialized reference of the script: a child with the field's component (and
        /// that component's own references in turn; a "...Prefab" field gets an inactive template), a blank clip, material
        /// or sound bank. References the game sets at run time (its views and tiles) stay unset.</summary>
        static T Parts<T>(T script, int depth = 2) where T : MonoBehaviour
        {
            for (var t = script.GetType(); t != null && t.Assembly == typeof(GameController).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || (Object)(f.GetValue(script) as Object) != null) continue;
                    var type = f.FieldType;
                    object part = null;
                    if (type == typeof(AnimationClip)) part = new AnimationClip { name = f.Name };
                    else if (type == typeof(Material)) part = new Material((Shader)null) { name = f.Name };
                    else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) part = ScriptableObject.CreateInstance(type);
                    else if (type == typeof(GameObject)) part = ChildObject(script, f.Name);
                    else if (type == typeof(Transform)) part = ChildObject(script, f.Name).transform;
                    else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && depth > 0
                             && !typeof(ViewBuilding).IsAssignableFrom(type) && !typeof(View.Tiles.Gameplay.GameplayTile).IsAssignableFrom(type))
                    {
                        var go = typeof(Graphic).IsAssignableFrom(type) || typeof(Selectable).IsAssignableFrom(type) || type == typeof(RectTransform)
                            ? new GameObject(f.Name, typeof(RectTransform)) : new GameObject(f.Name);
                        go.transform.SetParent(f.Name.ToLowerInvariant().Contains("prefab") ? PrefabObject(f.Name).transform : script.transform, false);
                        var component = go.GetComponent(type) ?? go.AddComponent(type);
                        if (component is Animation animation) animation.clip = new AnimationClip { name = f.Name };
                        if (component is TMP_Text text) text.font = Asset<TMP_FontAsset>("Fonts/Placeholder-Medium");
                        if (component is MonoBehaviour inner && type.Assembly == typeof(GameController).Assembly) Parts(Deserialized(inner), depth - 1);
                        part = component;
                    }
                    if (part != null) f.SetValue(script, part);
                }
            return script;
        }
    }
}
