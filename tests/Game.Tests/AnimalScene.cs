using System.Collections.Generic;
using System.Linq;
using Controller.Map;
using Data;
using Framework;
using Model;
using UnityEngine;
using View.Animals;
using View.Handlers;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>
    /// The animal side of the Main scene: a live greenery grid whose AnimalsHandler has built its path nodes and
    /// reservation slots, and the plainest animal data (one config, behaviour assets of given steps).
    /// </summary>
    internal static class AnimalScene
    {
        public const int Size = 24;

        /// <summary>Main on a Size x Size greenery grid, run until AnimalsHandler's Start has made its path grid.</summary>
        public static void Live()
        {
            MapScene.Live(MapScene.Grid(Type.Greenery, 0, Size));
            MapScene.Add<Lib.Debug.DebugUtils>(); // Main's debug object, read by the spawn requirements
            for (int i = 0; i < 300 && BootWiring.Get<object>(AnimalsHandler.Instance, "positionReservations") == null; i++)
                EngineLoop.Step(0.02f);
        }

        public static AnimalBehaviour Behaviour(BehaviourType type, params BehaviourStep[] steps)
        {
            var behaviour = ScriptableObject.CreateInstance<AnimalBehaviour>();
            behaviour.name = type.ToString();
            behaviour.type = type;
            behaviour.behaviourSteps = steps.ToList();
            return behaviour;
        }

        /// <summary>A deer living on greenery, its land list holding <paramref name="idle"/> and the given behaviours,
        /// registered in the AnimalsPrefabHolder asset with a prefab carrying an Animator.</summary>
        public static AnimalConfig Deer(AnimalBehaviour idle, AnimalBehaviour[] behaviours = null, AnimalBehaviour[] interactions = null,
            AnimalBehaviourSettings? settings = null)
        {
            var config = ScriptableObject.CreateInstance<AnimalConfig>();
            config.spawnableTypes = new[] { Type.Greenery };
            config.walkableTypes = new[] { Type.Greenery };
            config.altmodeWalkableTypes = new Type[0];
            config.scale = new FloatRange(1f, 1f);
            config.herdSize = new IntRange(1, 1);
            config.spawnRequirements = ScriptableObject.CreateInstance<AnimalRequirements>();
            config.spawnRequirements.requirements = new List<AnimalRequirement>
            {
                new AnimalTileTypeRequirements { tileTypes = new List<Type> { Type.Greenery }, min = 1 }
            };
            config.behaviourSettings = settings ?? new AnimalBehaviourSettings
            {
                moveSpeed = 1f, sizeSpeedFactor = 0.5f, ninetyDegreeTurnDuration = 0.5f, oneEightyDegreeTurnDuration = 1.5f,
                turnLength = 1f, nodeDistanceToReserve = 1, defaultBehaviourMode = BehaviourMode.Land
            };
            config.behaviourLists = ScriptableObject.CreateInstance<AnimalBehaviourLists>();
            config.behaviourLists.behaviourLists = new Dictionary<BehaviourMode, AnimalBehaviourList>
            {
                [BehaviourMode.Land] = new AnimalBehaviourList
                {
                    idle = idle,
                    minIdleTime = 1f,
                    pickNewBehaviourChance = 100f,
                    InteractionBehaviours = (interactions ?? new AnimalBehaviour[0]).ToList(),
                    behaviours = (behaviours ?? new AnimalBehaviour[0]).Select(b => new BehaviourContainer { behaviour = b, weight = 1f }).ToList()
                }
            };
            var prefab = MapScene.Prefab<Animal>("Deer");
            prefab.gameObject.AddComponent<Animator>();
            config.prefabs = new[] { prefab };
            var holder = AnimalsPrefabHolder.Instance;
            holder.animalConfigs = new Dictionary<AnimalType, AnimalConfig> { [AnimalType.Deer] = config };
            holder.herdPrefab = MapScene.Prefab<Herd>("Herd");
            foreach (var list in config.behaviourLists.behaviourLists.Values) list.Init("Deer");
            return config;
        }

        /// <summary>A deer herd at home on (x, z) with its territory and path window, as Herd.Init sets them up
        /// (Init itself stops at AnimalsHandler.AddHerd, whose herd counts are never filled).</summary>
        public static Herd Herd(int x, int z)
        {
            var herd = Object.Instantiate(AnimalsPrefabHolder.Instance.herdPrefab, new Vector3(x, 0, z), Quaternion.identity, AnimalsHandler.Instance.transform);
            BootWiring.Set(herd, "_animalTypeType", AnimalType.Deer);
            herd.animalConfig = AnimalsPrefabHolder.Instance.animalConfigs[AnimalType.Deer];
            herd.homeTile = MapController.Instance.GetGameplayTile(x, z);
            herd.CheckForTerritoryUpdate(true);
            return herd;
        }
    }
}
