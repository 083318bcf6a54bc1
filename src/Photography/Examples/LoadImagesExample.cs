/*
 * Example component that reads every saved photo back from disk, builds a scaled display for each
 * under a root object, then recreates that photo's stamps. Stamp definitions come from a
 * StampParams asset loaded from Resources in Awake, which also logs an error straight away if that
 * asset is missing.
 */
using System.Collections.Generic;
using Photography.Display;
using Photography.FileIO;
using Photography.Stamps;
using UnityEngine;

namespace Photography.Examples
{
    public class LoadImagesExample : MonoBehaviour
    {
        [SerializeField] private float photoDisplayScale = 0.5f;
        [SerializeField] private GameObject photoItemDisplay;
        [SerializeField] private GameObject photosRoot;

        [SerializeField] private GameObject stampImagePrefab;

        private PhotoContentSaver saver;

        private StampParams stampParams;
        private const string StampParamsAssetPath = "Stamps/Stamps";

        private void Awake()
        {
            saver = new PhotoContentSaver();
            stampParams = Resources.Load<StampParams>(StampParamsAssetPath);
            StampParamsAvailable();
        }
        
        public void LoadImagesAndRebuildStamps()
        {
            List<PhotoItem> photoItems = saver.RebuildPhotoItems();
            if(photoItems.Count <= 0) return;

            foreach (var photoItem in photoItems)
            {
                PhotoItemDisplay photoDisplay = Instantiate(photoItemDisplay, photosRoot.transform).GetComponent<PhotoItemDisplay>();
                if(photoDisplay == null) continue;
                
                photoDisplay.SetDetails(photoItem.RawTexture, photoItem.Description);
                photoDisplay.transform.localScale = Vector3.one * photoDisplayScale;
                
                // This returns rather than continuing: with no StampParams, only the first photo
                // gets a display, and that display has no stamps.
                if(StampParamsAvailable() == false) return;
                
                foreach (var stampData in photoItem.StampMetaDatas)
                {
                    // A stamp ID that the asset does not know is skipped without any log.
                    var stampInfo = stampParams.FindStampCondition(stampData.StampID);

                    if(stampInfo == null) continue;
                    
                    // Each stamp is parented to its photo display, which is how
                    // PhotoItemDisplay.ClearPhoto later finds and hides them.
                    PhotoStamp stamp = Instantiate(stampImagePrefab, photoDisplay.transform).GetComponent<PhotoStamp>();
                    if(stamp == null) continue;
                    
                    stamp.UpdateStampWithMetaData(stampInfo, stampData);
                }
                
            }
        }

        private bool StampParamsAvailable()
        {
            if (stampParams != null) return true;
            
            Debug.LogError($"ERROR: Unable to find : StampParams. [{nameof(LoadImagesExample)}] will not function. Check the file path {StampParamsAssetPath}");
            return false;
        }

    }
}
