using Model;
using Model.Buildings;
using Photography;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Photo mode's Detector: what the photo camera's frustum holds when a picture is taken.</summary>
    public class PhotoDetectorTests : ViewTest
    {
        static Camera PhotoCamera(float x, float z)
        {
            var camera = new GameObject("PhotoCamera").AddComponent<Camera>();
            camera.transform.position = new Vector3(x, 30f, z);
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f); // looking straight down
            return camera;
        }

        [Fact]
        public void OnlyTheBuildingsInsideTheCameraFrustumAreInThePhoto()
        {
            var prefab = BuildingPrefab(Type.ToxinScrubber);
            var body = new GameObject("Body");
            body.transform.SetParent(prefab.buildingModel.transform, false);
            var cube = new Mesh { vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 1f, 0.5f) } };
            body.AddComponent<MeshFilter>().sharedMesh = cube;
            body.AddComponent<MeshRenderer>();
            var game = Live(MapScene.Grid(Type.Wasteland));
            game.PlaceBuilding(Type.ToxinScrubber.CreateBuilding(10, 10), false, false);
            game.PlaceBuilding(Type.ToxinScrubber.CreateBuilding(50, 50), false, false);
            MapScene.Add<View.Handlers.PreviewHandler>(); // the selection asks it for highlighted tiles
            var detector = MapScene.Add<Detector>();

            var overFirst = detector.FindContentOfFrameCapture(PhotoCamera(10.5f, 10.5f));
            var overNothing = detector.FindContentOfFrameCapture(PhotoCamera(30f, -40f));
            var looking = PhotoCamera(50.5f, 50.5f);
            var overSecond = detector.FindContentOfFrameCapture(looking);
            looking.transform.rotation = Quaternion.Euler(-90f, 0f, 0f); // turned to the sky

            Assert.Equal(new[] { Type.ToxinScrubber }, overFirst.Buildings);
            Assert.Empty(overNothing.Buildings);
            Assert.Equal(new[] { Type.ToxinScrubber }, overSecond.Buildings);
            Assert.Empty(detector.FindContentOfFrameCapture(looking).Buildings);
            Assert.Empty(overFirst.Animals);
            Assert.Equal(Mission.TemperateRiver, overFirst.MissionKey);
        }
    }
}
