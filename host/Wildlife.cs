// The wildlife of the "Main" scene: AnimalController with its tuning and the overhead flock, the animal tutorial, one view
// prefab per animal group type (an individual with a collider on the Animal layer), and the older herds' parts (herd and
// animal prefabs of the lure's configs, the sonar ping, the air reservation). Art stays blank; the tuning values are
// placeholders (the scene's own aren't known).
using System;
using System.Collections.Generic;
using Controller;
using Data;
using Framework;
using Model;
using UnityEngine;
using Utils.UiAnimation;
using View;
using View.Animals;
using View.Handlers;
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

            // The older herds: the lure's configs get a herd and an animal prefab; the handler its ping and air reservation.
            var holder = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance;
            holder.herdPrefab = Prefab<Herd>("Herd");
            foreach (var config in holder.animalConfigs)
            {
                var animal = Prefab<Animal>(config.Key.ToString());
                animal.gameObject.AddComponent<Animator>();
                Child<MeshRenderer>(animal, "Model");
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
            var model = Child<MeshRenderer>(individual, "Model");
            model.gameObject.layer = LayerMask.NameToLayer("Animal");
            model.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
            individual.animalModel = model.transform;
            Set(group, "individualPrefabs", new[] { new ViewAnimalGroup.ViewAnimalIndividualWithData { prefab = individual } });
            return group;
        }
    }
}
