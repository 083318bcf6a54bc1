// The "Main" scene: the camera, the map with its tile prefabs, the controllers and the singletons they reach.
// Art (meshes, textures, particles, sounds) is left blank; a prefab the code places is a blank object with its components.
using Controller;
using Controller.Map;
using Data;
using Framework;
using Lib.View;
using UnityEngine;
using Utils;
using View;
using View.Decor;
using View.Effects;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;
using static Host.Scenes;

namespace Host
{
    static class GameScene
    {
        public static void Build()
        {
            Root<SceneReferences>("SceneReferences");
            Strings();
            Scenes.Settings();
            var game = Root<GameController>("GameController");
            Set(game.introCinematic, "scenePath", "Assets/Scenes/" + SceneNames.IntroCinematicc + ".unity");

            // The camera carries the shader helper (water and terrain masks) and the undo glitch.
            var camera = Root<Camera>("Main Camera");
            camera.tag = "MainCamera";
            Add<CameraController>(camera);
            BlankMaterials(Add<ShaderHelper>(camera));
            BlankMaterials(Add<Rewind>(camera));
            Root<ControlsHandler>("ControlsHandler");
            Root<SelectionHandler>("SelectionHandler");

            // The atlas that paints the ground (no textures: an empty atlas).
            var atlas = BlankMaterials(Root<Atlas>("Atlas"));
            var holder = ScriptableObject.CreateInstance<AtlasTextureHolder>();
            holder.AtlasElements = new AtlasTextureHolder.AtlasElement[0];
            holder.additionalGreeneryElements = new System.Collections.Generic.Dictionary<Model.Region, AtlasTextureHolder.AtlasData>();
            Set(atlas, "atlasTextureHolder", holder);
            Set(atlas, "atlasCompute", new ComputeShader());
            BlankMaterials(ScriptableObjectSingleton<TileMaterialHelper>.Instance);

            var map = Root<MapController>("MapController");
            Set(map, "mainGridParent", ChildObject(map, "MainGrid").transform);
            Set(map, "offsetGridParent", ChildObject(map, "OffsetGrid").transform);
            map.waterParent = ChildObject(map, "Water").transform;
            var cell = Prefab<GameplayTile>("GameplayTile");
            Set(Add<CellVisuals>(cell), "radiationCloudPrefab", PrefabObject("RadiationCloud"));
            Add<Burnable>(cell);
            // The tile's collider: a 1x1 box whose top is the tile's surface (UpdateSurfaceHeight moves it there).
            Set(cell, "tileCollider", Colliders.Box(ChildObject(cell, "Collider").transform, Layer.Gameplay, new Vector3(0f, -0.5f, 0f), Vector3.one).transform);
            Child<GameplayTileDecorator>(cell, "Decorator");
            Set(map, "gameplayTilePrefab", cell);
            var corner = Prefab<LandscapeTile>("LandscapeTile");
            Add<TransitionTileConstructor>(corner);
            var quad = BlankMaterials(Prefab<TileMeshes>("BasicQuad"));
            quad.ground = Mesh(quad, "Ground").gameObject;
            quad.waterSurface = Mesh(quad, "WaterSurface").gameObject;
            quad.cliff = Mesh(quad, "Cliff").gameObject;
            Set(corner, "basicQuadPrefab", quad);
            Set(map, "landscapeTilePrefab", corner);

            // Prefabs the tiles place: trees, the water cube, the cut-away tile.
            var prefabs = ScriptableObjectSingleton<PrefabHolder>.Instance;
            prefabs.treePrefab = new PrefabHolder.PropWithSize { prefabs = new[] { Prefab<PersistentProp>("Tree").gameObject }, size = Vector2Int.one };
            var morpher = Prefab<WaterCubeMorpher>("WaterCubeMorpher");
            Set(morpher, "waterCube", Mesh(morpher, "Cube").GetComponent<MeshFilter>());
            Set(morpher, "waterQuad", Mesh(morpher, "Quad").gameObject);
            prefabs.waterCubeMorpherPrefab = morpher;
            var bounce = Prefab<BounceTile>("BounceTile");
            bounce.GroundRenderer = Mesh(bounce, "Ground");
            bounce.WaterRenderer = Mesh(bounce, "Water");
            bounce.SideRenderer = Mesh(bounce, "Side");
            Set(Root<BounceTilePoolHandler>("BounceTilePool"), "bounceTilePrefab", bounce);
            BuildingPrefabs.Build();

            // Batches of tiles run their rules in turn (the scene's values are not known: 8 batches, 0.1 s apart).
            var sync = Root<MapSyncController>("MapSyncController");
            Set(sync, "numberOfDivisions", 8f);
            Set(sync, "timeBetweenUpdates", 0.1f);

            // The leaves that fly currency to the UI.
            var tornado = Root<ResourceTornadoHandler>("ResourceTornado");
            tornado.resourceOriginOnUi = Ui<RectTransform>(tornado, "CurrencyPoint"); // a point on the UI
            Set(tornado, "climateOnUi", ChildObject(tornado, "ClimatePoint").transform);
            foreach (var f in new[] { "leafUp", "leafDown", "leafRecycle" }) Set(tornado, f, Prefab<RotatingFlyingObject>(f));
            foreach (var f in new[] { "tempUpPrefab", "tempDownPrefab", "humUpPrefab", "humDownPrefab" }) Set(tornado, f, PrefabObject(f));

            Set(Root<CloudSpawner>("CloudSpawner"), "cloudParticles", Child<ParticleSystem>(map, "Clouds"));
            Root<AnimalsHandler>("AnimalsHandler");
            Root<MeshCombiningHandler>("MeshCombiningHandler");
            Root<LodSpriteAtlas>("LodSpriteAtlas");
            Root<PersistentPropsController>("PersistentPropsController");
            Hud.Build(game);
            MissionParts.Build();
            Menus.Game();
            Wildlife.Build();
            Handbooks.Build();
        }


        /// <summary>A blank mesh part: renderer (with a blank material) and mesh filter.</summary>
        static MeshRenderer Mesh(Component parent, string name)
        {
            var renderer = Child<MeshRenderer>(parent, name);
            renderer.gameObject.AddComponent<MeshFilter>();
            renderer.sharedMaterial = new Material((Shader)null);
            return renderer;
        }
    }
}
