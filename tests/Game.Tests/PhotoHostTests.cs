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
            // A new game with tutorials off, hints turned on in the pause menu's options; two turbines; cheats on (right Shift, T and N held), right Shift+O shows
            // the camera's power button; a shot, then Save once the stamp is down; a retake far up the map, with a note, saved;
            // the camera off. The HUD's button opens the second handbook on its title page, a click on it turns to the
            // index, the Photos tab to the photo pages.
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, NewGameWithoutTutorials + GameplayToggle(4) + @"+20 button TurbineButton
+2 tile 17 14
+2 click
+6 button TurbineButton
+2 tile 22 22
+2 click
+6 pointer 960 540
+20 hold RightShift 6
+0 hold T 6
+0 hold N 6
+10 hold RightShift 4
+2 key O
+4 button PhotographySystem/PowerButton
+4 button PhotographySystem/CameraButtons/ShutterButton
+80 button PhotographySystem/PhotoDisplay/EditButtons/SaveButton
+20 button PhotographySystem/PhotoDisplay/EditButtons/RetakeButton
+10 hold W 80
+100 button PhotographySystem/CameraButtons/ShutterButton
+80 button PhotographySystem/PhotoDisplay/EditButtons/NoteButton
+10 type PhotographySystem/PhotoDisplay/NotePanel/Input An empty valley
+4 button PhotographySystem/PhotoDisplay/NotePanel/AcceptButton
+10 button PhotographySystem/PhotoDisplay/EditButtons/SaveButton
+20 button PhotographySystem/PhotoDisplay/EditButtons/DoneButton
+40 button UI/PhotoAlbumButton
+20 button HandbookStateManager/Title
+20 button HandbookStateManager/Tabs/PhotosTab
");
            CloseCheats(); // T, held to open them, would end the intro that the settings' difficulty skipped
            // How far each shot has developed on the polaroid, as last seen before it was put away.
            float developed = 0f;
            System.Action watch = () =>
            {
                var preview = GameObject.Find("PhotographySystem/PhotoDisplay/Preview");
                if (preview && preview.activeInHierarchy) developed = preview.GetComponent<UnityEngine.UI.RawImage>().color.a;
            };
            EngineLoop.OnUpdate += watch;
            string summary;
            try { summary = Host.Program.Run("--input", file, "--frames", "970", "--dt", "0.05", "--data", DataPath); }
            finally { EngineLoop.OnUpdate -= watch; }

            Assert.Contains("buildings=Turbine:2", summary);
            Assert.Contains("errors=0 exceptions=0", summary);
            Assert.Equal(1f, developed, 3); // a shot fades in until it is fully shown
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

        [Fact]
        public void TwoPhotosDeletedWithYesInOneSessionLeaveTheThirdAndTheNextSessionsAlbumOpens()
        {
            // host/play/photo-album.txt: three photos; the album deletes the first photo page's first and the second page's.
            var play = Path.Combine(Repository(), "host", "play");
            var summary = Host.Program.Run("--input", Path.Combine(play, "photo-album.txt"), "--frames", "1240", "--dt", "0.05", "--data", DataPath);

            Assert.EndsWith("errors=0 exceptions=0", summary);
            Assert.EndsWith("_Photo_1.png", Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Photos", "Images"))));
            var photos = JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "Photos", "Data", "Photos.save")))["Photos"];
            Assert.Equal(new[] { "An empty valley" }, photos.Select(p => (string)p["Description"]));
            // Each deleted photo is cleared on its page (picture, note, stamps), its dialogs gone; the one left keeps its own.
            var displays = Object.FindObjectsOfType<Photography.Display.PhotoItemDisplay>(true);
            var deleted = displays.Where(d => d.RawImage.texture == null).ToArray();
            Assert.Equal(new[] { "Photos1", "Photos2" }, deleted.Select(d => d.transform.parent.name).OrderBy(n => n));
            foreach (var display in deleted)
            {
                Assert.Equal("", display.transform.Find("Description").GetComponent<TMP_Text>().text);
                Assert.Empty(display.GetComponentsInChildren<Photography.PhotoStamp>());
                Assert.False(display.transform.Find("postDeleteDialog").gameObject.activeSelf);
            }
            Assert.Equal("An empty valley", displays.Except(deleted).Single().transform.Find("Description").GetComponent<TMP_Text>().text);

            // The next session (photo-album-2.txt): the album, built from the saved photos, shows the one left.
            EngineLoop.Reset();
            summary = Host.Program.Run("--input", Path.Combine(play, "photo-album-2.txt"), "--frames", "420", "--dt", "0.05", "--data", DataPath);

            Assert.EndsWith("errors=0 exceptions=0", summary);
            var shown = Assert.Single(Object.FindObjectsOfType<Photography.Display.PhotoItemDisplay>(true));
            Assert.Equal("Photos1", shown.transform.parent.name);
            Assert.Equal("An empty valley", shown.transform.Find("Description").GetComponent<TMP_Text>().text);
            Assert.NotNull(shown.RawImage.texture);
        }
    }
}
