using Controller;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils.UiAnimation;
using View.UiHelpers;
using View.UiHelpers.Panels;
using Xunit;

namespace Game.Tests
{
    /// <summary>TutorialController: steps found by name advance when the camera events they listen to have run long enough.</summary>
    public class TutorialTests : EngineTest
    {
        public override void Dispose()
        {
            Mouse.current.SetPosition(Vector2.zero);
            base.Dispose();
        }

        static TextMeshProUGUI Text(Component parent, string name)
        {
            var text = MapScene.Child<TextMeshProUGUI>(parent, name);
            text.font = Resources.Load<TMP_FontAsset>("Fonts/Placeholder-Medium");
            text.gameObject.AddComponent<FontLookup>();
            text.gameObject.AddComponent<StringLookup>();
            return text;
        }

        [Fact]
        public void EdgePanningForThreeQuartersOfASecondMovesTheTutorialFromStepOneToStepTwo()
        {
            var cam = CameraTests.TunedCamera();
            var open = ScriptableObject.CreateInstance<SoundManager.EffectSoundBank>(); // the panel's sound (the audio asset's banks are empty)
            MapScene.Set(open, "clips", new[] { new AudioClip { name = "open", length = 0.5f } });
            Framework.ScriptableObjectSingleton<Data.AudioHolder>.Instance.tutorialPanelOpen = open;
            BootWiring.Strings("Ui.Basics.Ok\tOK\nUi.TutorialMessages.Panning1\tPan at the edge\nUi.TutorialMessages.Panning2\tPan with the wheel\n");
            TextMeshProUGUI body = null;
            var panel = MapScene.Add<TutorialPanel>(p =>
            {
                p.panel = MapScene.Child<UiTweener>(p, "Panel");
                MapScene.Set(p, "closeButton", MapScene.Child<Button>(p, "Close"));
                MapScene.Set(p, "okButton", MapScene.Child<Button>(p, "Ok"));
                MapScene.Set(p, "panelTitle", Text(p, "Title"));
                MapScene.Set(p, "panelText", body = Text(p, "Body"));
                MapScene.Set(p, "okayButtonText", Text(p, "OkText"));
            });
            var tutorial = MapScene.Add<TutorialController>();
            tutorial.TutorialInProgress = true;

            tutorial.IncrementStep(); // what the intro's button press does at step 0
            Frames(1, 0.8f);          // the step method runs 0.75 s later
            Assert.Equal(1, tutorial.Step);
            Assert.Equal("Pan at the edge", body.GetComponent<StringLookup>().text.text); // (the lookup swaps in a right-to-left capable text)
            Assert.True(panel.IsShown);

            var start = cam.pivot.position;
            Mouse.current.SetPosition(new Vector2(0, Screen.height / 2f)); // at the left edge
            Frames(3, 0.2f);
            Assert.Equal(1, tutorial.Step); // 0.6 s of panning is not enough
            Assert.True(cam.pivot.position.x < start.x && cam.pivot.position.z > start.z); // left is -x +z

            Frames(1, 0.2f);
            Assert.Equal(2, tutorial.Step);
            Assert.False(panel.IsShown);
            Mouse.current.SetPosition(new Vector2(Screen.width / 2f, Screen.height / 2f));
            Frames(1, 0.8f);
            Assert.Equal("Pan with the wheel", body.GetComponent<StringLookup>().text.text);
            Assert.True(panel.IsShown);
        }
    }
}
