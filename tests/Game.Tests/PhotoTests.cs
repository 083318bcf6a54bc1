/*
 * Tests PhotoContentSaver against the Photos/Images folder in the data folder. Photo makes a
 * PhotoItem over an 8×8 RenderTexture with one turbine stamp and the given UID. It sets the same
 * texture on Data.RenderTex, which the blank-photo test clears. Most tests save through one album
 * and read back through a new PhotoContentSaver, so what comes back was read from disk, and they
 * count the image files to check how many were written. The last test checks stamps and
 * descriptions separately, with checkers built on new GameObjects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Model;
using Photography;
using Photography.FileIO;
using Photography.Stamps;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The photo album on disk (PhotoContentSaver): read back, kept once, deleted; a photo's stamps and description.</summary>
    public class PhotoTests : EngineTest
    {
        string Images => Path.Combine(DataPath, "Photos", "Images");

        static PhotoItem Photo(string uid)
        {
            var texture = new RenderTexture(8, 8, 24);
            // The date and the "Photo " + uid description are fixed so they can be compared after
            // reading back.
            return new PhotoItem(texture, "2026-12-14 07:00", "Photo " + uid,
                new List<StampMetaData> { new StampMetaData { StampID = "TurbineStamp", StampPosition = new Vector3(1, 2, 0) } }, uid)
            {
                Data = new CapturedImageData { RenderTex = texture }
            };
        }

        [Fact]
        public void APhotoIsSavedReadBackByANewAlbumAndDeleted()
        {
            new PhotoContentSaver().SavePhotoItem(Photo("a"));

            var album = new PhotoContentSaver();
            var photos = album.RebuildPhotoItems();

            var photo = Assert.Single(photos);
            Assert.Equal("a", photo.UID);
            Assert.Equal("Photo a", photo.Description);
            Assert.Equal("2026-12-14 07:00", photo.DateAndTime);
            Assert.Equal("TurbineStamp", photo.StampMetaDatas.Single().StampID);
            Assert.Equal(new Vector3(1, 2, 0), photo.StampMetaDatas.Single().StampPosition);
            Assert.NotNull(photo.RawTexture);
            // One photo gives exactly one image file.
            Assert.Single(Directory.GetFiles(Images));

            // A nullable flag tells "callback not called" apart from "called with false".
            bool? deleted = null;
            album.DeletePhotoItem(photo, ok => deleted = ok);

            Assert.True(deleted);
            Assert.Empty(Directory.GetFiles(Images));
            Assert.Empty(new PhotoContentSaver().RebuildPhotoItems());
        }

        [Fact]
        public void SavingTheSamePhotoTwiceKeepsOneCopy()
        {
            var album = new PhotoContentSaver();
            var photo = Photo("a");
            album.SavePhotoItem(photo);
            album.SavePhotoItem(photo);

            // Saving the same item twice leaves one file and one entry.
            Assert.Single(Directory.GetFiles(Images));
            Assert.Single(new PhotoContentSaver().RebuildPhotoItems());
        }

        [Fact]
        public void ANewPhotoAfterADeletionDoesNotOverwriteAnImage()
        {
            var album = new PhotoContentSaver();
            album.SavePhotoItem(Photo("a"));
            album.SavePhotoItem(Photo("b"));
            // A null callback is accepted for the deletion.
            album.DeletePhotoItem(album.RebuildPhotoItems().First(p => p.UID == "a"), null);

            album.SavePhotoItem(Photo("c"));

            // After a and b are saved and a is deleted, saving c must leave two files, b's still
            // intact. The read-back order is b, then c.
            Assert.Equal(2, Directory.GetFiles(Images).Length);
            var photos = new PhotoContentSaver().RebuildPhotoItems();
            Assert.Equal(new[] { "b", "c" }, photos.Select(p => p.UID));
        }

        [Fact]
        public void DeletingAPhotoThatIsNotInTheAlbumChangesNothing()
        {
            var album = new PhotoContentSaver();
            album.SavePhotoItem(Photo("a"));
            bool called = false;

            // A UID the album does not hold never invokes the callback, not even with false.
            album.DeletePhotoItem(Photo("unknown"), _ => called = true);

            Assert.False(called);
            Assert.Single(Directory.GetFiles(Images));
            Assert.Single(new PhotoContentSaver().RebuildPhotoItems());
        }

        [Fact]
        public void DeletingEverythingEmptiesTheAlbum()
        {
            var album = new PhotoContentSaver();
            album.SavePhotoItem(Photo("a"));
            album.SavePhotoItem(Photo("b"));

            album.DeleteAllPhotosAndData();

            Assert.Empty(Directory.GetFiles(Images));
            Assert.Empty(new PhotoContentSaver().RebuildPhotoItems());
        }

        [Fact]
        public void APhotoSavedWithoutAPictureIsLeftOutAndTheOthersAreReadBack()
        {
            var album = new PhotoContentSaver();
            album.SavePhotoItem(Photo("a"));
            var blank = Photo("b");
            // With no RenderTex, photo b is saved but left out of what is read back.
            blank.Data.RenderTex = null;
            album.SavePhotoItem(blank);

            var photos = new PhotoContentSaver().RebuildPhotoItems();

            Assert.Equal(new[] { "a" }, photos.Select(p => p.UID));
        }

        /// <summary>The game's stamps and descriptions (src/Resources): the turbine's stamp needs a turbine in the shot, its
        /// description a turbine on the first mission.</summary>
        [Fact]
        public void AStampAndADescriptionFollowWhatIsInThePhotoAndWhere()
        {
            var stamps = new GameObject("Stamps").AddComponent<StampConditionChecker>();
            var descriptions = new GameObject("Descriptions").AddComponent<Photography.Descriptions.PhotoDescriptionChecker>();
            // Herds is an empty list rather than null.
            CapturedImageData Shot(Mission mission, params Model.Type[] buildings) =>
                new CapturedImageData { MissionKey = mission, Buildings = buildings.ToList(), Herds = new List<View.Animals.Herd>() };

            // The stamp is given for a turbine on TropicalIsland too, so the mission does not
            // matter for it. The shot without a turbine gets none.
            Assert.Equal("TurbineStamp", Assert.Single(stamps.FindNewStamps(Shot(Mission.TropicalIsland, Model.Type.Irrigator, Model.Type.Turbine))).UID);
            Assert.Empty(stamps.FindNewStamps(Shot(Mission.TemperateRiver, Model.Type.Irrigator)));
            // The description is a string key, given only when the mission is TemperateRiver and a
            // turbine is in the shot. Otherwise it is empty.
            Assert.Equal("Photo.Description.TemperateRiverTurbine", descriptions.GetDescription(Shot(Mission.TemperateRiver, Model.Type.Irrigator, Model.Type.Turbine)));
            Assert.Empty(descriptions.GetDescription(Shot(Mission.TropicalIsland, Model.Type.Turbine)));
            Assert.Empty(descriptions.GetDescription(Shot(Mission.TemperateRiver, Model.Type.Irrigator)));
        }
    }
}
