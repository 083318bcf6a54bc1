/*
 * Shows one photo in the UI as a raw image plus description text, with stamp children and a delete
 * control supplied by the required DeletePhotoHandbookComponent on the same object. Awake makes
 * sure the object has its own Canvas and GraphicRaycaster, and Start turns on sorting override at
 * order 1, so the draw order is set here rather than inherited. SetDetailPhotoItem stores the
 * PhotoItem that the delete flow later reads back through the PhotoItem property.
 */
using BitCode.Extensions;
using Photography.FileIO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Photography.Display
{
    [RequireComponent(typeof(DeletePhotoHandbookComponent))]
    public class PhotoItemDisplay : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private RawImage rawImage;

        private PhotoItem photoItem;
        private Canvas canvas;
        private GraphicRaycaster graphicRayCaster;
        private DeletePhotoHandbookComponent _deletePhotoHandbookComponent;

        public RawImage RawImage => rawImage;
        public PhotoItem PhotoItem => photoItem;

        void Awake()
        {
            //Getting the OrderInLayer issue fixed with Photos, particularly in the handbook
            //For some reason we set the canvas to (2,1) at some point and have it snap back to Default (0,1)
            //(Seems to be slightly non-deterministic, sometimes breaks, sometimes doesn't)
            canvas = gameObject.GetOrAddComponent<Canvas>();
            graphicRayCaster = gameObject.GetOrAddComponent<GraphicRaycaster>();
            _deletePhotoHandbookComponent = GetComponent<DeletePhotoHandbookComponent>();
        }
        
        void Start()
        {
            canvas.overrideSorting = true;
            canvas.sortingOrder = 1;
        }

        public void ShowDeleteButton()
        {
            if (_deletePhotoHandbookComponent != null)
            {
                _deletePhotoHandbookComponent.ShowDeleteButton(true);
            }
        }

        public void HideAll()
        {
            _deletePhotoHandbookComponent.HideAll();
        }

        public void SetDetailPhotoItem(PhotoItem photoItem)
        {
            this.photoItem = photoItem;
            SetDetails(photoItem.RawTexture, photoItem.Description);
        }

        /// <summary>
        /// The stored PhotoItem is left in place, so a delete can still read it after the display
        /// is cleared. Stamps are only deactivated, not destroyed.
        /// </summary>
        public void ClearPhoto()
        {
            rawImage.texture = null;
            descriptionText.text = string.Empty;
            var stamps = GetComponentsInChildren<PhotoStamp>();
            foreach (var photoStamp in stamps)
            {
                photoStamp.gameObject.SetActive(false);
            }
        }
        
        public void SetDetails(RenderTexture texture, string description)
        {
            // A null texture keeps whatever image is already shown, while the description text is
            // always replaced.
            if (texture != null)
            {
                rawImage.texture = texture;
            }

            descriptionText.text = description;
        }
    }
}
