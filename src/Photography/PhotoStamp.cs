/*
 * Drives one stamp image on the photo: it sets the sprite and colour from a StampCondition and
 * either records or restores where the stamp sits. ApplyStampDetails is for a freshly placed stamp
 * and builds a StampMetaData from the stamp's id and transform. UpdateStampWithMetaData works the
 * other way, placing the stamp from saved metadata.
 */
using Photography.Stamps;
using UnityEngine;
using UnityEngine.UI;

namespace Photography
{
    [RequireComponent(typeof(Image))]
    public class PhotoStamp : MonoBehaviour
    {
        private Image stampImage;
        
        public StampMetaData StampMetaData;

        private void Awake()
        {
            stampImage = GetComponent<Image>();
        }

        public void ApplyStampDetails(StampCondition detail)
        {
            stampImage.sprite = detail.StampImage;
            stampImage.color = detail.StampColor;
            GenerateStampMetaData(detail.UID);
        }

        private void GenerateStampMetaData(string stampGuid)
        {
            StampMetaData = new StampMetaData();
            StampMetaData.StampID = stampGuid;
            // Position comes from the parent, which is the anchor the stamp was instantiated
            // under; rotation is the stamp's own world rotation as Euler angles.
            StampMetaData.StampPosition = transform.parent.localPosition;
            StampMetaData.StampRotation = transform.rotation.eulerAngles;
        }

        public void UpdateStampWithMetaData(StampCondition detail, StampMetaData stampMetaData)
        {
            // Fetched again here in case this runs before Awake has set it.
            if (stampImage == null)
            {
                stampImage = GetComponent<Image>();
            }
            stampImage.sprite = detail.StampImage;
            stampImage.color = detail.StampColor;
            
            this.transform.localPosition = stampMetaData.StampPosition;
            this.transform.localRotation = Quaternion.Euler(stampMetaData.StampRotation);
        }
    }
}
