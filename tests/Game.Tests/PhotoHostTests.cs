using System.IO;
using System.Linq;
using Global;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start: a second turbine shows its handbook hint (saved as shown; the camera closes it), a photo of a turbine (the cheats' camera)
    /// is saved with its stamp and description, a second with a note, and the second handbook's photo pages show both.</summary>
    public class PhotoHostTests : EngineTest
    {
        [Fact]
        public void ASecondTurbineShowsItsHintAndTwoPhotosSavedShowOnTheSecondHandbooksPhotoPages()
        {
            // A new game with the tutorial skipped; two turbines; cheats on (right Shift, T and N held), right Shift+O shows
            // the camera's power button; a shot, then Save once the stamp is down; a retake far up the map, with a note, saved;
            // the camera off. The HUD's button opens the second handbook on its title page, a click on it turns to the
            // index, the Photos tab to the photo pages.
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
+10 button PhotographySystem/PhotoDisplay/EditButtons/RetakeButton
+5 hold W 40
+50 button PhotographySystem/CameraButtons/ShutterButton
+40 button PhotographySystem/PhotoDisplay/EditButtons/NoteButton
+5 type PhotographySystem/PhotoDisplay/NotePanel/Input An empty valley
+2 button PhotographySystem/PhotoDisplay/NotePanel/AcceptButton
+5 button PhotographySystem/PhotoDisplay/EditButtons/SaveButton
+10 button PhotographySystem/PhotoDisplay/EditButtons/DoneButton
+20 button UI/PhotoAlbumButton
+10 button HandbookStateManager/Title
+10 button HandbookStateManager/Tabs/PhotosTab
");
            var summary = Host.Program.Run("--input", file, "--frames", "570", "--dt", "0.1", "--data", DataPath);

            Assert.Contains("buildings=Turbine:2", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            Assert.True(CampaignStateManager.Instance.LoadPlayerProfile("0").HasShownHintFor(Model.Type.Turbine));

            Assert.Equal(2, Directory.GetFiles(Path.Combine(DataPath, "Photos", "Images"), "*.png").Length);
            var photos = JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "Photos", "Data", "Photos.save")))["Photos"];
            Assert.Equal(new[] { "A turbine by the river", "An empty valley" }, photos.Select(p => (string)p["Description"]));
            Assert.Equal("TurbineStamp", (string)Assert.Single(photos[0]["StampMetaData"])["StampID"]);
            Assert.Empty(photos[1]["StampMetaData"]);

            // The first photo page, with both photos: titled, each with its picture and note, the turbine's with its stamp.
            var page = GameObject.Find("HandbookStateManager/Photos1");
            Assert.Equal(new[] { "Photo 1", "Photo 2" }, new[] { "TopTitle", "BottomTitle" }.Select(t => page.transform.Find(t).GetComponent<TMP_Text>().text));
            var shown = page.GetComponentsInChildren<Photography.Display.PhotoItemDisplay>();
            Assert.Equal(new[] { "A turbine by the river", "An empty valley" }, shown.Select(d => d.transform.Find("Description").GetComponent<TMP_Text>().text));
            Assert.All(shown, d => Assert.NotNull(d.RawImage.texture));
            Assert.Equal(new[] { 1, 0 }, shown.Select(d => d.GetComponentsInChildren<Photography.PhotoStamp>().Length));
        }
    }
}
