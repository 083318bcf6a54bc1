using UnityEngine;
using UnityEngine.InputSystem;
using View.Handlers;
using Xunit;

namespace Game.Tests
{
    /// <summary>ControlsHandler, the input gate: the startup lock and what counts as a click.</summary>
    public class ViewInputTests : ViewTest
    {
        static ControlsHandler Controls()
        {
            MapScene.Boot();
            Sounds();
            return MapScene.Add<ControlsHandler>();
        }

        [Fact]
        public void InputStaysLockedForTwoSecondsAfterStartup()
        {
            var controls = Controls();
            Frames(1, 0.3f);
            Left(true, new Vector2(100, 100));
            Frames(1, 0.3f);
            Left(false, new Vector2(100, 100));
            Frames(1, 0.3f);
            Assert.False(controls.PlaceBuildingButtonClick());
            Mouse.SetScroll(new Vector2(0, -1));
            Frames(1, 0.3f);
            Assert.False(controls.MouseRotateForward()); // 1.2 s

            Frames(3, 0.3f); // past 2 s
            Left(true, new Vector2(100, 100));
            Frames(1, 0.1f);
            Left(false, new Vector2(100, 100));
            Frames(1, 0.1f);
            Assert.True(controls.PlaceBuildingButtonClick());
            Frames(1, 0.1f);
            Assert.False(controls.PlaceBuildingButtonClick()); // only on the frame of the release
        }

        [Theory]
        [InlineData(0f, 0.2f, true)]   // a quick click on the spot
        [InlineData(1.5f, 0.2f, true)] // moved less than the 2 px threshold
        [InlineData(3f, 0.2f, false)]  // a drag
        [InlineData(0f, 1.2f, false)]  // held for more than a second
        public void AReleaseIsAClickOnlyWhenShortAndStill(float moved, float held, bool click)
        {
            var controls = Controls();
            Frames(25, 0.1f);
            Left(true, new Vector2(200, 200));
            Frames(1, 0.1f);
            for (float t = 0.1f; t < held - 0.01f; t += 0.1f) Frames(1, 0.1f);
            Left(false, new Vector2(200 + moved, 200));
            Frames(1, 0.1f);

            Assert.Equal(click, controls.PlaceBuildingButtonClick());
            Assert.True(controls.PlaceBuildingButtonUp());
        }

        [Fact]
        public void ScrollingRotatesForwardOrBackAndRaisesTheRotateEvent()
        {
            var controls = Controls();
            int raised = 0;
            controls.ONRotateKeyPressed += () => raised++;
            Frames(25, 0.1f);

            Mouse.SetScroll(new Vector2(0, -1));
            Frames(1, 0.1f);
            Assert.True(controls.MouseRotateForward());
            Assert.False(controls.MouseRotateBackward());
            Mouse.SetScroll(new Vector2(0, 1));
            Frames(1, 0.1f);
            Assert.True(controls.MouseRotateBackward());
            Keyboard.current.SetKey(Key.R, true); // the profile's default rotate key
            Frames(1, 0.1f);
            Assert.True(controls.RotateKeyDown());

            Assert.Equal(3, raised);
        }
    }
}
