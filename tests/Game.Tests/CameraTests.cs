using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The tuned camera TutorialTests builds on (until its conversion to the host's scene lands); the camera's
    /// own tests are PlayHostTests' and HostInputTests'.</summary>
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
    }
}
