using System.Collections.Generic;
using System.Reflection;
using Controller;
using Controller.Map;
using Lib.View;
using Model;
using Model.Commands;
using UnityEngine;
using Data;
using View.Handlers;
using View.Tiles;
using View.Tiles.New.Landscape;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The terrain view: type → landscape type and ground offset, corner meshes, per-tile water, plane merging.</summary>
    public class TileTests : EngineTest
    {
        readonly List<FieldInfo> _blanked = new List<FieldInfo>();

        public TileTests()
        {
            // The material asset's slots get blank materials (the shared asset is put back afterwards), so that
            // "same ground material" means something.
            var helper = TileMaterialHelper.Instance;
            foreach (var f in typeof(TileMaterialHelper).GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.FieldType == typeof(Material) && f.GetValue(helper) == null) _blanked.Add(f);
            MapScene.BlankMaterials(helper);
        }

        public override void Dispose()
        {
            foreach (var f in _blanked) f.SetValue(TileMaterialHelper.Instance, null);
            base.Dispose();
        }

        static LandscapeTile Corner(int x, int z) => MapController.Instance.GetLandscapeTile(x, z);

        static bool CornersOfCellArePlain(int x, int z) =>
            Corner(x, z).isPlainQuad && Corner(x + 1, z).isPlainQuad && Corner(x, z + 1).isPlainQuad && Corner(x + 1, z + 1).isPlainQuad;

        static void Change(Controller.GameController game, int x, int z, Type type)
        {
            var tile = game.GameState.mapState.GetTile(x, z);
            game.ExecuteCommand(new Command(new List<Delta> { new Delta(tile, type) }));
            MapSyncController.Instance.ManuallySyncTile(new Vector2Int(x, z));
            Frames(1);
        }

        [Fact]
        public void ARiverTileGetsAFlatWaterQuadAndSplitCornersThatGoAwayWhenItIsFilledIn()
        {
            var game = MapScene.Live(MapScene.Grid(Type.Greenery));
            Assert.True(CornersOfCellArePlain(20, 20));

            Change(game, 20, 20, Type.River);

            Assert.Equal(Type.River, MapController.Instance.GetGameplayTile(20, 20).type);
            var morpher = MapController.Instance.waterParent.GetComponentInChildren<WaterCubeMorpher>(true);
            Assert.Equal(new Vector3(20, -0.5f, 20), morpher.transform.position); // half a unit under the tile
            Assert.True(BootWiring.Get<GameObject>(morpher, "waterQuad").activeSelf); // no dry riverbed beside it: flat quad
            Assert.False(BootWiring.Get<MeshFilter>(morpher, "waterCube").gameObject.activeSelf);
            for (int dx = 0; dx < 2; dx++)
                for (int dz = 0; dz < 2; dz++)
                    Assert.False(Corner(20 + dx, 20 + dz).isPlainQuad);
            Assert.True(Corner(22, 22).isPlainQuad);

            Change(game, 20, 20, Type.Greenery);

            Assert.False(morpher); // the water went with the river
            Assert.True(CornersOfCellArePlain(20, 20));
        }

        [Fact]
        public void CornersJoinIntoAPlainQuadOnlyWhereFourCellsShareGroundMaterialAndEffectiveHeight()
        {
            var tiles = MapScene.Grid(Type.Greenery);
            tiles[10, 10].type = Type.Soil;       // another type, same ground material and height
            tiles[30, 30].height = 1;             // same material, a step up
            tiles[40, 40].type = Type.Beach;      // beach sits 0.24 lower
            MapScene.Live(tiles);

            Assert.True(CornersOfCellArePlain(10, 10));
            Assert.False(Corner(31, 31).isPlainQuad);
            Assert.False(Corner(40, 41).isPlainQuad);
            Assert.False(Corner(0, 10).isPlainQuad); // map-edge corners have fewer than four cells
        }

        [Theory]
        [InlineData(Type.Turbine, Type.Concrete, 10, 10, LandscapeType.Concrete)] // a building keeps the ground it replaced
        [InlineData(Type.Turbine, Type.Beach, 10, 10, LandscapeType.Beach)]
        [InlineData(Type.ShadePillar, Type.Beach, 10, 10, LandscapeType.Ground)]  // ...except the listed ones on a beach
        [InlineData(Type.Turbine, Type.Ice, 10, 10, LandscapeType.Ice)]
        [InlineData(Type.RocketSilo, Type.Beach, 32, 29, LandscapeType.Ground)]  // silos: ground inside (28, 36] on both axes
        [InlineData(Type.RocketStage3, Type.Greenery, 36, 36, LandscapeType.Ground)]
        [InlineData(Type.RocketSilo, Type.Beach, 28, 32, LandscapeType.Ocean)]   // ...ocean outside it
        [InlineData(Type.WaterPump, Type.Greenery, 10, 10, LandscapeType.River)]
        [InlineData(Type.Rubble, Type.Greenery, 10, 10, LandscapeType.Concrete)]
        [InlineData(Type.Turbine, Type.Greenery, 10, 10, LandscapeType.Ground)]  // outside the city, plain ground
        public void ATileTurnsIntoTheLandscapeOfItsTypeOrOfTheGroundItsBuildingReplaced(Type type, Type oldType, int x, int z, LandscapeType expected)
        {
            MapScene.MainScene(MapScene.Grid(Type.Greenery));
            var tile = new Tile(type, x, z) { oldType = oldType };

            Assert.Equal(expected, tile.Convert());
        }

        [Theory]
        [InlineData(Type.LoadingPort, Type.River, -0.5f)]   // over a river it sinks
        [InlineData(Type.LoadingPort, Type.Ocean, 0f)]      // over the ocean it floats
        [InlineData(Type.LoadingPort, Type.Greenery, -0.5f)] // elsewhere (not a city or tropical map) like a river
        [InlineData(Type.Rubble, Type.None, 0.2f)]
        [InlineData(Type.Littarium, Type.None, -0.24f)]
        [InlineData(Type.Greenery, Type.None, 0f)]
        public void GroundSitsAtItsHeightPlusAnOffsetForItsTypeAndWhatLayBeneath(Type type, Type oldType, float offset)
        {
            MapScene.MainScene(MapScene.Grid(Type.Greenery));
            var a = new Tile(type, 5, 5, 2) { oldType = oldType };
            var b = new Tile(Type.Greenery, 6, 5, 2);

            Assert.Equal(offset, TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(type, oldType), 3);
            Assert.Equal(offset == 0f, TypeGroundHeightOffsetConfig.CompareTileHeights(a, b));
        }

        [Fact]
        public void FernsOnConcreteTurnConcreteGroundGreen()
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Greenery));
            var helper = TileMaterialHelper.Instance;
            Assert.Same(helper.concreteMaterial, helper.GetMaterialForGround(Type.Rubble));

            game.GameState.climateState.ClimateBlackboard.SetValue("FernsOnConcrete", true);

            Assert.Same(helper.concreteGreenMaterial, helper.GetMaterialForGround(Type.Rubble));
            Assert.Same(helper.groundMaterial, helper.GetMaterialForGround(Type.Greenery));
        }

        [Fact]
        public void OnceTheMapIsStableGroundQuadsAreCombinedIntoOneMeshUntilOneOfThemChanges()
        {
            var mission = Data.MissionConfig.Instance.GetDataForKey(Mission.TemperateRiver); // the shared mission asset
            var before = mission.meshCombinersToUse;
            try
            {
                mission.meshCombinersToUse = new[] { MeshCombinerType.LayeredWaterFloorWholeMap };
                var game = MapScene.MainScene(MapScene.Grid(Type.Greenery));
                MapScene.ViewGrid();
                var lookup = ScriptableObject.CreateInstance<Data.MeshCombinerMaterialLookup>();
                lookup.meshCombinerPairs = new[] { new Data.MeshCombinerMaterialLookup.Pair
                    { meshCombinerType = MeshCombinerType.LayeredWaterFloorWholeMap, sharedMaterial = TileMaterialHelper.Instance.groundMaterial } };
                var combining = MeshCombiningHandler.Instance;
                MapScene.Set(combining, "materialLookup", lookup);
                for (int i = 0; i < 30 && !MapController.Instance.Initialized; i++) Frames(1, 0.02f);
                var ground = Corner(20, 20).GetComponentInChildren<TileMeshes>().ground.GetComponent<MeshRenderer>();

                Frames(10, 0.1f); // the tick finds the map stable

                var combined = combining.GetComponentInChildren<MeshRenderer>();
                Assert.Same(TileMaterialHelper.Instance.groundMaterial, combined.sharedMaterial);
                Assert.False(ground.enabled);

                Change(game, 20, 20, Type.River);

                Assert.False(combined); // a tracked corner was rebuilt: the merge is undone
                Assert.True(Corner(30, 30).GetComponentInChildren<TileMeshes>().ground.GetComponent<MeshRenderer>().enabled);
            }
            finally { mission.meshCombinersToUse = before; }
        }

        [Fact]
        public void TheGroundAtlasGivesTypesThatShareATextureOneCellAndTheRegionsOwnGreeneryReplacesItsElement()
        {
            MapScene.MainScene(MapScene.Grid(Type.Greenery));
            Texture2D a = new Texture2D(4, 4), b = new Texture2D(4, 4), d = new Texture2D(4, 4), regional = new Texture2D(4, 4);
            AtlasTextureHolder.AtlasElement Element(Texture2D texture, params Type[] types) => new AtlasTextureHolder.AtlasElement
                { TileTypes = types, AtlasData = new AtlasTextureHolder.AtlasData { Texture = texture, Tint = Color.white } };
            var holder = ScriptableObject.CreateInstance<AtlasTextureHolder>();
            holder.AtlasElements = new[] { Element(a, Type.Greenery, Type.Soil), Element(a, Type.Forest), Element(b, Type.Beach), Element(d, Type.Ash) };
            holder.additionalGreeneryElements = new Dictionary<Region, AtlasTextureHolder.AtlasData>
                { [Region.Temperate] = new AtlasTextureHolder.AtlasData { Texture = regional, Tint = Color.green } };
            var atlas = View.Atlas.Instance;
            MapScene.Set(atlas, "atlasTextureHolder", holder);
            var material = BootWiring.Get<Material>(atlas, "atlasMaterial");

            atlas.GetAtlasForProfile(Region.Temperate); // as GameController wakes

            Assert.Same(regional, atlas.GetAtlasDataForType(Type.Soil).Texture); // the whole greenery element
            Assert.Equal(Color.green, atlas.GetAtlasDataForType(Type.Greenery).Tint);
            Assert.Same(a, atlas.GetAtlasDataForType(Type.Forest).Texture);
            Assert.Null(atlas.GetAtlasDataForType(Type.Rock)); // rock borrows greenery only from tier 2
            // four distinct textures (regional, a, b, d): 2 x 2 cells of 8 px, padding 1 px as a share of 16 px
            Assert.Equal(1 / 16f, material.GetFloat("_AtlasPadding"), 5);
            Assert.Equal(16, BootWiring.Get<Texture2D>(atlas, "atlasTexture").width);
        }

        [Fact]
        public void FlatBlocksMergeIntoPlanesLargestFirstAndSmallerOnesLater()
        {
            var tiles = MapScene.Grid(Type.Greenery);
            tiles[20, 20].height = 1;
            MapScene.Live(tiles);
            var plane = MapScene.Prefab<LandscapePlane>("Plane");
            plane.gameObject.AddComponent<MeshRenderer>();
            var substitutor = MapScene.Add<LandscapePlaneSubstitutor>(s =>
            {
                MapScene.Set(s, "planePrefab", plane);
                MapScene.Set(s, "waterPlanePrefab", plane);
                foreach (var p in new[] { "largePlaneParent", "medPlaneParent", "smallPlaneParent", "waterSurfaceLargeParent", "waterSurfaceMedParent", "waterSurfaceSmallParent" })
                    MapScene.Set(s, p, new GameObject(p).transform);
            });
            Frames(1);

            substitutor.Run();

            var large = Corner(9, 9).landPlane;
            Assert.Equal("Large Plane", large.name);
            Assert.True(large.gameObject.activeSelf);
            Assert.Equal(8f, large.transform.localScale.x);
            Assert.Equal(new Vector3(11, 0, 11), large.transform.position); // centred over tiles 8..15
            Assert.False(Corner(9, 9).GetComponentInChildren<TileMeshes>(true).ground.activeSelf);
            Assert.Null(Corner(16, 16).landPlane); // its 8-block holds the raised tile's corners

            Frames(1, 0.6f);
            Assert.Equal("Med Plane", Corner(16, 16).landPlane.name);
            Assert.Null(Corner(22, 22).landPlane);

            Frames(1, 0.6f);
            Assert.Equal("Small Plane", Corner(22, 22).landPlane.name);
            Assert.Null(Corner(21, 21).landPlane); // a corner of the raised tile
            Assert.Null(Corner(0, 9).landPlane);   // map edge
        }
    }
}
