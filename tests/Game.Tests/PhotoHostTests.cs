using System.IO;
using Global;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: a second turbine shows its handbook hint (saved as shown; the camera closes it), and a photo of a turbine (the cheats' camera)
    /// is saved with its stamp and description.</summary>
    public class PhotoHostTests : EngineTest
    {
        [Fact]
        public void ASecondTurbineShowsItsHintAndAPhotoOfATurbineIsSavedWithItsStampAndDescription()
        {
            // A new game with the tutorial skipped; two turbines; cheats on (right Shift, T and N held), right Shift+O shows
            // the camera's power button; a shot, then Save once the stamp is down.
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, NewGameToTheTutorial + @"+5 button SkipTutorialButton
+5 button TurbineButton
+1 tile 17 14
+1 click
+3 button TurbineButton
+1 tile 10 10
+1 click
+3 pointer 960 540
+10 hold RightShift 3
+0 hold T 3
+0 hold N 3
+5 hold RightShift 2
+1 key O
+2 button PhotographySystem/PowerButton
+2 button PhotographySystem/CameraButtons/ShutterButton
+40 button PhotographySystem/PhotoDisplay/EditButtons/SaveButton
");
            var summary = Host.Program.Run("--input", file, "--frames", "380", "--dt", "0.1", "--data", DataPath);

            Assert.Contains("buildings=Turbine:2", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            Assert.True(CampaignStateManager.Instance.LoadPlayerProfile("0").HasShownHintFor(Model.Type.Turbine));

            Assert.EndsWith(".png", Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Photos", "Images"))));
            var photo = (JObject)Assert.Single(JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "Photos", "Data", "Photos.save")))["Photos"]);
            Assert.Equal("A turbine by the river", (string)photo["Description"]);
            Assert.Equal("TurbineStamp", (string)Assert.Single(photo["StampMetaData"])["StampID"]);
            Assert.Equal("A turbine by the river", GameObject.Find("PhotographySystem/PhotoDisplay/Description").GetComponent<TMP_Text>().text);
        }
    }
}
