/*
 * Places saved photos onto handbook photo pages, two per page. BuildPhotoPages queues the given
 * pages in order and destroys the displays spawned by any earlier build. It then reloads photo
 * items through a new PhotoContentSaver and walks them in pairs. Each pair gets cloned
 * PhotoItemDisplay objects, each carrying stamp child objects built from the photo's stamp
 * metadata with the StampParams asset, and the pair is handed to the next queued page. Photos left
 * over once the page queue is empty are not placed.
 */
using System.Collections.Generic;
using Photography;
using Photography.Display;
using Photography.FileIO;
using Photography.Stamps;
using UnityEngine;

namespace Handbook.Content
{
    public class PhotoContentManager : MonoBehaviour
    {
        /// <summary>
        /// Path relative to a Resources folder; Resources.Load returns null when nothing is found
        /// there, which StampParamsAvailable checks.
        /// </summary>
        private const string StampParamsAssetPath = "Stamps/Stamps";
        public GameObject stampImagePrefab;
        public PhotoItemDisplay photoItemDisplay;

        private PhotoContentSaver photoContentSaver;    
        private StampParams stampParams;
        private Queue<PhotoPageComponent> photoPagesQueue = new Queue<PhotoPageComponent>();
        private List<PhotoItem> loadedPhotos = new List<PhotoItem>();
        private List<PhotoItemDisplay> spawnedPhotoDisplays = new List<PhotoItemDisplay>();

        private void Awake()
        {
            photoContentSaver = new PhotoContentSaver();
            stampParams = Resources.Load<StampParams>(StampParamsAssetPath);
            StampParamsAvailable();
        }

        public void BuildPhotoPages(List<PhotoPageComponent> pages)
        {
            // An empty page list returns before BuildQueue, so displays from a previous build are
            // kept.
            if(pages.Count == 0)
            {
                LogErrorMessage("[PhotoContentManager] ERROR: No photo pages included in HandbookStateManager.");
                return;
            }
            
            BuildQueue(pages);
            AddPhotosToPages();
        }
        
        private void AddPhotosToPages()
        {
            photoContentSaver = new PhotoContentSaver();
            loadedPhotos = photoContentSaver.RebuildPhotoItems();
            
            // Steps two photos at a time. With 5 photos and 2 pages, page one gets photos 0 and 1,
            // page two gets 2 and 3, and photo 4 is dropped when the queue runs out.
            for(int i = 0; i < loadedPhotos.Count; i+= 2)
            {
                if(photoPagesQueue.Count <= 0)
                {
                    break;
                }
                
                PhotoPageComponent pageComponent = photoPagesQueue.Dequeue();
                PhotoItem topItem = loadedPhotos[i];
                
                // The page is already dequeued, so a missing prefab still uses up one page per
                // pair.
                if(photoItemDisplay == null)
                {
                    LogErrorMessage("[PhotoContentManager] ERROR: photoItemDisplay prefab is null. Unable to build photo pages.");
                    continue;
                }
                
                PhotoItemDisplay topPhotoItemDisplay = SpawnPhotoItemDisplay(topItem);
                PhotoItemDisplay bottomPhotoItemDisplay = null;

                // Check that there is a secondary image available.
                if (loadedPhotos.Count > i +1)
                {
                    // Get the bottom item.
                    PhotoItem bottomItem = loadedPhotos[i + 1];
                    
                    // Spawn the prefab and add it to the page component.
                    bottomPhotoItemDisplay = SpawnPhotoItemDisplay(bottomItem);
                }

                // i feeds the page titles, so i = 2 labels them Photo 3 and Photo 4.
                pageComponent.AddPhotoDisplayItem(topPhotoItemDisplay, bottomPhotoItemDisplay, i);
            }
        }

        private PhotoItemDisplay SpawnPhotoItemDisplay(PhotoItem photoItem)
        {
            if (photoItemDisplay == null || photoItem == null)
            {
                LogErrorMessage("PhotoContentManager Prefab for photoItemDisplay or PhotoItem is null. Cant build photo page");
                return null;
            }

            PhotoItemDisplay newPhotoItemDisplay = Instantiate(photoItemDisplay);
            // Tracked right after instantiation so the next BuildQueue destroys it.
            spawnedPhotoDisplays.Add(newPhotoItemDisplay);
            newPhotoItemDisplay = SetPhotoItemOnPageDetails(newPhotoItemDisplay, photoItem);

            return newPhotoItemDisplay;
        }
        
        private void BuildQueue(List<PhotoPageComponent> pages)
        {
            photoPagesQueue.Clear();

            // Unity's overloaded null check skips displays already destroyed elsewhere.
            foreach (PhotoItemDisplay spawnedDisplay in spawnedPhotoDisplays)
            {
                if (spawnedDisplay != null)
                {
                    Destroy(spawnedDisplay.gameObject);
                }
            }
            spawnedPhotoDisplays.Clear();

            foreach(var page in pages)
            {
                photoPagesQueue.Enqueue(page);
            }
        }

        /// <summary>
        /// Sets the photo details, then adds one stamp child under the display for each stamp
        /// metadata entry. Without StampParams the photo is returned without stamps. Unknown stamp
        /// IDs are skipped, and so are instantiated prefabs lacking a PhotoStamp component.
        /// </summary>
        private PhotoItemDisplay SetPhotoItemOnPageDetails(PhotoItemDisplay displayPhoto, PhotoItem photoItem)
        {
            if (photoItem == null || displayPhoto == null)
            {
                LogErrorMessage("PhotoContentManager] Photo item or Display photo are null! can not build photo pages.");
                return null;
            }

            displayPhoto.SetDetailPhotoItem(photoItem);
            
            if (StampParamsAvailable() == false)
            {
                return displayPhoto;
            }

            foreach (StampMetaData stampMetaData in photoItem.StampMetaDatas)
            {
                StampCondition stampCondition = stampParams.FindStampCondition(stampMetaData.StampID);
                
                if(stampCondition == null)
                {
                    LogErrorMessage("[StampParams] ERROR: A stamp ID can not be found.");
                    continue;
                }
                
                PhotoStamp stampToAdd = Instantiate(stampImagePrefab, displayPhoto.transform).GetComponent<PhotoStamp>();
                
                if(stampToAdd == null)
                {
                    continue;
                }
                
                stampToAdd.UpdateStampWithMetaData(stampCondition, stampMetaData);
            }

            return displayPhoto;
        }

        private bool StampParamsAvailable()
        {
            if(stampParams != null)
            {
                return true;
            }
            LogErrorMessage("ERROR: Unable to find : StampParams. [LoadImagesExample] will not function. Check the file path Stamps/Stamps");
            return false;
        }    

        private void LogErrorMessage(string message)
        { 
        }
    }
}
