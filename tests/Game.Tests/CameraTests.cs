using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>CameraController: keyboard and edge panning inside the map bounds, scroll zoom between its heights.</summary>
    public class CameraTests : EngineTest
    {
        /// <summary>
        /// The Main scene's camera on a live grid with its tuning as the scene would set it (ortho 4..20, scroll step
        /// 0.1 of the height, bounds = the map), hanging 20 units from its pivot at 45° above the ground, the pointer
        /// at the screen's centre; run past the 2 s input lock.
        /// </summary>
        internal static CameraController TunedCamera()
        {
            Mouse.current.SetPosition(new Vector2(Screen.width / 2f, Screen.height / 2f));
            MapScene.Live(MapScene.Grid(Type.Greenery));
            Frames(1, 2.1f); // past the input lock (the pointer reads (0, 0) until then)
            var cam = CameraController.Instance;
            cam.minOrthoSize = 4;
            cam.maxOrthoSize = 20;
            MapScene.Set(cam, "_scrollSpeed", new Vector3(0, 0, 0.1f));
            cam.minBounds = Vector2.zero;
            cam.maxBounds = new Vector2(64, 64);
            cam.pivot.rotation = Quaternion.LookRotation(new Vector3(-1, Mathf.Sqrt(2), -1));
            cam.transform.localPosition = new Vector3(0, 0, 20);
            cam.targetZoom = 20;
            cam.pivot.position = cam.targetPivotPos = new Vector3(32, 0, 32); // where Start puts it
            Frames(1, 0.2f); // frames of 1/8 s and more move the camera straight to its targets
            return cam;
        }

        public override void Dispose()
        {
            Keyboard.current.SetKey(Key.W, false);
            Mouse.current.SetScroll(Vector2.zero);
            base.Dispose();
        }

        [Fact]
        public void HoldingThePanKeyMovesThePivotDiagonallyAtAZoomScaledSpeedUntilTheMapBounds()
        {
            var cam = TunedCamera();
            int pans = 0;
            cam.ONKeyboardPan += () => pans++;
            var start = cam.pivot.position;
            Assert.Equal(new Vector3(32, 0, 32), start);

            Keyboard.current.SetKey(Key.W, true); // the profile's KeyPanUp
            Frames(1, 0.2f);

            // up is +x +z; speed lerps 12..20 by the zoom fraction (20 - 10) / 25 = 0.4: 15.2 units a second
            float step = 0.2f * 15.2f / Mathf.Sqrt(2);
            Assert.Equal(start.x + step, cam.pivot.position.x, 3);
            Assert.Equal(start.z + step, cam.pivot.position.z, 3);
            Assert.Equal(1, pans);

            cam.maxBounds = new Vector2(35, 35);
            Frames(1, 0.2f);
            Assert.Equal(new Vector3(35, 0, 35), cam.pivot.position);
        }

        [Fact]
        public void EachScrollNotchZoomsByATenthOfTheHeightAndZoomStopsAtTheLowestHeight()
        {
            var cam = TunedCamera();
            int zooms = 0;
            cam.ONZoom += () => zooms++;
            Assert.Equal(20 * Mathf.Sqrt(0.5f), cam.transform.position.y, 3);

            Mouse.current.SetScroll(new Vector2(0, 120));
            Frames(1, 0.2f);

            float zoom = 20 - 0.1f * 20 * Mathf.Sqrt(0.5f);
            Assert.Equal(zoom, cam.targetZoom, 3);
            Assert.Equal(zoom, cam.transform.localPosition.z, 3);
            Assert.Equal(4 + 16 * (zoom - 10) / 25, cam.MainCamera.orthographicSize, 3);
            Assert.Equal(1, zooms);

            cam.targetZoom = 10.5f;
            Frames(1, 0.13f);
            Mouse.current.SetScroll(new Vector2(0, 120)); // a notch of 0.74 from 10.5
            Frames(1, 0.13f);
            Assert.Equal(10, cam.targetZoom);
            Assert.Equal(4, cam.MainCamera.orthographicSize, 3);
        }
    }
}
