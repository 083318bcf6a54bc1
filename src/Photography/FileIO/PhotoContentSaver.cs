/*
 * Stores photos under the application's persistent data path. Each image goes to a PNG in one
 * folder, and its metadata is kept in a single JSON index file in another. Saving reads the index,
 * skips a UID already present, appends the entry and writes the index before writing the PNG.
 * Rebuilding reads the index and loads each PNG back into a RenderTexture. Deleting removes the
 * entry, rewrites the index, then deletes the PNG.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Photography.FileIO
{
    public class PhotoContentSaver
    {
        private const string PhotoImagesDirectory = "Photos/Images";
        private const string PhotoSaveDirectory = "Photos/Data";
        private const string PhotosSaveName = "Photos.save";

        private const string DefaultImageName = "Terra-nil_Photo_";
        private const string Png = ".png";
        
        private string photoImageSavePathRoot;
        private string photoMetaDataSavePathRoot;
        private string photoMetaDataSavePath;
        private PhotoMetaDataSave photoMetaDataSave;
        
        public PhotoContentSaver()
        {
            photoImageSavePathRoot = Path.Combine(Application.persistentDataPath, PhotoImagesDirectory);
            photoMetaDataSavePathRoot = Path.Combine(Application.persistentDataPath, PhotoSaveDirectory);
            photoMetaDataSavePath = Path.Combine(photoMetaDataSavePathRoot, PhotosSaveName);
            
            // The constructor creates both folders and reads or creates the index; a save or a
            // delete reads it again, since every instance holds its own in-memory copy.
            ValidateAndInitialize();
        }
        
        public void SavePhotoItem(PhotoItem photoItem)
        {
            SavePhotoAndMetaData(photoItem);
        }

        public List<PhotoItem> RebuildPhotoItems()
        {
            var photoMetaSave = GetPhotoMetaSave();
            var photoItems = new List<PhotoItem>();
            // Each entry loads its PNG from disk; an entry whose image file is missing is skipped.
            foreach (var photo in photoMetaSave.Photos)
            {
                var pngPath = Path.Combine(photoImageSavePathRoot , photo.PngFileName);
                if (!File.Exists(pngPath))
                {
                    continue;
                }
                // The texture comes back at a fixed 1024x1024 from LoadPngAsTexture, whatever size
                // the PNG was saved at.
                var photoItem = new PhotoItem(LoadPngAsTexture(pngPath), photo.DateTime, photo.Description, photo.StampMetaData, photo.UID);
                photoItems.Add(photoItem);
            }

            return photoItems;
        }

        /// <summary>
        /// Matches by UID. When an entry is removed, the callback, if given, is invoked with true;
        /// when nothing matches, the method returns without invoking it.
        /// </summary>
        public void DeletePhotoItem(PhotoItem photoItem, Action<bool> callback)
        {
            var photoMeta = new PhotoMetaData();
            // The index is read again: another saver may have written it since this one was built.
            photoMetaDataSave = GetPhotoMetaSave();
            // Because the element type is a struct, Find returns a default PhotoMetaData when no
            // UID matches.
            photoMeta = photoMetaDataSave.Photos.Find(p => p.UID == photoItem.UID);
            if (photoMeta.UID == string.Empty)
            {
                return;
            }
           
            if (!photoMetaDataSave.Photos.Contains(photoMeta))
            {
                return;
            }
            
            photoMetaDataSave.Photos.Remove(photoMeta);
            // The index is rewritten before the PNG is touched, so a missing image file still
            // leaves the entry removed and only logs an error.
            ToJsonAndWrite(photoMetaDataSave, photoMetaDataSavePath);
            Debug.Log($"Photo {photoMeta.UID} meta data deleted");

            var imageSavePath = Path.Combine(photoImageSavePathRoot , photoMeta.PngFileName);
            if (File.Exists(imageSavePath))
            {
                File.Delete(imageSavePath);
                Debug.Log($"Photo {photoMeta.UID} png deleted");
            }
            else
            {
                Debug.LogError($"PhotoContentSaver Error: File not found at path {imageSavePath}");
            }

            callback?.Invoke(true);
        }

        /// <summary>
        /// Replaces the index with an empty one, then deletes each file in the image folder. An
        /// IOException stops the loop and is only written to the console, so some PNGs may remain
        /// while the index is already empty.
        /// </summary>
        public void DeleteAllPhotosAndData()
        {
            InitNewSave(photoMetaDataSavePath);
            try
            {
                string[] files = Directory.GetFiles(photoImageSavePathRoot);
                foreach (string filePath in files)
                {
                    File.Delete(filePath);
                }
            }
            catch(IOException ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// The PNG name is chosen here, before the UID check in SavePhotoAndMetaData, so a
        /// duplicate still computes a name but writes nothing.
        /// </summary>
        private static PhotoMetaData GenerateMetaData(PhotoItem data, string rootPath)
        {
            return new PhotoMetaData()
            {
                Description = data.Description,
                DateTime = data.DateAndTime,
                PngFileName = GenerateName(rootPath),
                StampMetaData = data.StampMetaDatas,
                UID = data.UID
            };
        }

        /// <summary>
        /// Checks for path validity, then tries to get the existing Metadata, creates new if doesn't exist
        /// </summary>
        private void ValidateAndInitialize()
        {
            if (!Directory.Exists(photoImageSavePathRoot))
            {
                Directory.CreateDirectory(photoImageSavePathRoot);
            }
            if (!Directory.Exists(photoMetaDataSavePathRoot))
            {
                Directory.CreateDirectory(photoMetaDataSavePathRoot);
            }
            
            // An existing index is read as it is; otherwise an empty one is written, so later
            // reads of the path find a file.
            if (File.Exists(photoMetaDataSavePath))
            {
                photoMetaDataSave = GetPhotoMetaSave();
                return;
            }
            
            InitNewSave(photoMetaDataSavePath);
        }

        private void SavePhotoAndMetaData(PhotoItem photoItem)
        {
            var metaData = GenerateMetaData(photoItem, photoImageSavePathRoot);
            // The index is read again, as in DeletePhotoItem.
            photoMetaDataSave = GetPhotoMetaSave();
            // A UID already in the index means this call writes neither metadata nor image.
            if (CheckPhotoExisted(metaData))
            {
                return;
            }
            
            // Metadata is written first, so if SaveAsPng writes nothing, for example with a null
            // texture, the index holds an entry with no PNG, which RebuildPhotoItems skips.
            AppendNewPhotoMetaData(metaData);
            SaveAsPng(photoItem.Data.RenderTex, Path.Combine(photoImageSavePathRoot , metaData.PngFileName));
        }

        private void AppendNewPhotoMetaData(PhotoMetaData newMetaData)
        {
            if (photoMetaDataSave == null) //This shouldn't happen if ValidateAndInitialise() is working
            {
                Debug.LogError("[PhotoContentSaver] WARNING: Critical error, photoMetaDataSave is null");
                return;
            }
            
            photoMetaDataSave.Photos.Add(newMetaData);
            ToJsonAndWrite(photoMetaDataSave, photoMetaDataSavePath);
        }

        private bool CheckPhotoExisted(PhotoMetaData newPhoto)
        {
            if (photoMetaDataSave == null) //This shouldn't happen if ValidateAndInitialise() is working
            {
                Debug.LogError("[PhotoContentSaver] WARNING: Critical error, photoMetaDataSave is null");
                return false;
            }

            foreach (var photo in photoMetaDataSave.Photos)
            {
                if (photo.UID == newPhoto.UID)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Reads the pixels back through ConvertToTexture2D and writes the PNG bytes, replacing any
        /// file already at the path.
        /// </summary>
        private void SaveAsPng(RenderTexture rawTexture, string path)
        {
            if(rawTexture == null || path == string.Empty) return;
            var byteArray = ConvertToTexture2D(rawTexture).EncodeToPNG();
            File.WriteAllBytes(path,  byteArray);
        }
        
        private void InitNewSave(string savePath)
        {
            photoMetaDataSave = new PhotoMetaDataSave();
            ToJsonAndWrite(photoMetaDataSave, savePath);
        }
        
        private void ToJsonAndWrite(object objectToSave, string path)
        {
            // JsonUtility serialises public fields only, so the index file holds Photos and
            // VersionNumber.
            string jsonString = JsonUtility.ToJson(objectToSave);
            var encodedBytes = Encoding.UTF8.GetBytes(jsonString);
            File.WriteAllBytes(path, encodedBytes);
        }

        private PhotoMetaDataSave GetPhotoMetaSave()
        {
            // Throws if the index file is absent; it depends on the constructor having created it.
            byte[] encodedBytes = File.ReadAllBytes(photoMetaDataSavePath);
            return JsonUtility.FromJson<PhotoMetaDataSave>(Encoding.UTF8.GetString(encodedBytes));
        }
        
        /// <summary>
        /// The counter starts at the number of files already in the folder and steps up until the
        /// name is free. Example: with indices 0, 1 and 3 present the count is 3, index 3 is taken,
        /// so index 4 is used.
        /// </summary>
        private static string GenerateName(string path)
        {
            var index = Directory.GetFiles(path).Length;
            var name = $"{DefaultImageName}{index}{Png}";
            while (File.Exists(Path.Combine(path, name)))
            {
                index++;
                name = $"{DefaultImageName}{index}{Png}";
            }
            return name;
        }
        
        //Source: https://stackoverflow.com/questions/36463146/load-png-from-file-to-image-component-unity-5-3-runtime
        private RenderTexture LoadPngAsTexture(string path) {
            byte[] fileData = File.ReadAllBytes(path);
            // LoadImage resizes this texture to the PNG's own dimensions, and the Blit below
            // scales it into the fixed 1024x1024 target.
            var tex = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
            tex.LoadImage(fileData);
            tex.Apply();
            
            // RenderTexture.active is saved and restored around the Blit, so the caller's render
            // target is left unchanged.
            var currentRenderTexture = RenderTexture.active;
            RenderTexture rendTexture = new RenderTexture(1024, 1024, 24, RenderTextureFormat.ARGB32);
            RenderTexture.active = rendTexture;
            Graphics.Blit(tex, rendTexture);
            RenderTexture.active = currentRenderTexture;
            return rendTexture;
        }

        /// <summary>
        /// ReadPixels copies from the active RenderTexture, so the source is made active for the
        /// read and the previous one is restored afterwards.
        /// </summary>
        private Texture2D ConvertToTexture2D(RenderTexture rawTexture)
        {
            var previousRt = RenderTexture.active;
            
            Texture2D tex = new Texture2D(rawTexture.width, rawTexture.height, TextureFormat.ARGB32, false);
            RenderTexture.active = rawTexture;
            tex.ReadPixels(new Rect(0, 0, rawTexture.width, rawTexture.height),0,0);
            tex.Apply();
            RenderTexture.active = previousRt;
            
            return tex;
        }
    }
}
