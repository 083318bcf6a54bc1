/*
 * A photo page holding up to two photo displays at a top and a bottom anchor. The anchors get a
 * random tilt and sideways shift once in Awake, and the two titles are numbered from the photos'
 * overall position. A click on a photo caches its local pose and shows it centered, unrotated and
 * at enlargedScale. The next click anywhere on the page puts it back at the cached pose. Clicks
 * that hit no photo go to the base PageComponent handler.
 */
using System.Collections.Generic;
using Photography.Display;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using View.Handlers;

namespace Handbook.Content
{
    public class PhotoPageComponent : PageComponent
    {
        private const string DefaultHeading = "Photo";
        [SerializeField] private bool randomizePositions = true;
        [SerializeField] private float defaultPhotoScale = 0.25f;
        /// <summary>
        /// Both are uniform local-scale multipliers applied through Vector3.one.
        /// </summary>
        [SerializeField] private float enlargedScale = .75f;

        [SerializeField] private TextMeshProUGUI photoTopTitle;
        [SerializeField] private TextMeshProUGUI photoBottomTitle;
        public Transform topAnchor;
        public Transform bottomAnchor;

        private PhotoItemDisplay displayPhotoTop;
        private PhotoItemDisplay displayPhotoBottom;
        private PhotoItemDisplay enlargedPhotoItemDisplay;
        /// <summary>
        /// Reused for every click and cleared before each raycast.
        /// </summary>
        private List<RaycastResult> raycastResults = new List<RaycastResult>();
        /// <summary>
        /// Local pose of the photo before enlargement, restored by ReturnPhotoToBook; each
        /// enlargement overwrites it.
        /// </summary>
        private Vector3 cachedPosition;
        private Quaternion cachedRotation;
        private bool largePhotoInFocus;
        private bool hasCenteredEnlargementPoint;
        private PhotoItemDisplay activePhotoItem;
        
        /// <summary>
        /// Tilt range in degrees and sideways shift range in local units, each applied as plus or
        /// minus this value.
        /// </summary>
        private float randomRotationVariance = 15f;
        private float randomXPositionVariance = 50f;

        public PhotoItemDisplay ActivePhotoItem => activePhotoItem;

        protected override void Awake()
        {
            base.Awake();
            // Anchors are moved before any AddPhotoDisplayItem call copies their pose onto photos.
            RandomizeAnchorPoints();
        }

        /// <summary>
        /// Needs a photo to have been enlarged first; until then enlargedPhotoItemDisplay is null.
        /// </summary>
        public void ReturnPhotoToPage()
        {
            ReturnPhotoToBook();
        }
        
        /// <summary>
        /// Reparents each non-null display to this page and copies the anchor's local position and
        /// rotation. Because these are local values, photos match the anchors only when the anchors
        /// are direct children of this page. Both titles are always set, so a page holding one
        /// photo starting at index 4 still reads Photo 5 and Photo 6.
        /// </summary>
        public void AddPhotoDisplayItem(PhotoItemDisplay photoItemDisplayTop, PhotoItemDisplay photoItemDisplayBottom, int startingIndex)
        {

            if(topAnchor == null ||bottomAnchor == null)
            {
                LogErrorMessage("PhotoPageComponent photo anchor is null, unable to assign image to photo page");
                return;
            }
            
            if(topAnchor != null && photoItemDisplayTop != null)
            {
                photoItemDisplayTop.transform.SetParent(gameObject.transform);
                SetPhotoPositionScaleRotation(photoItemDisplayTop.transform, topAnchor, defaultPhotoScale);
            }

            if (bottomAnchor != null && photoItemDisplayBottom != null)
            {
                photoItemDisplayBottom.transform.SetParent(gameObject.transform);
                SetPhotoPositionScaleRotation(photoItemDisplayBottom.transform, bottomAnchor, defaultPhotoScale);
            }

            if (photoTopTitle != null)
            {
                photoTopTitle.text = $"{DefaultHeading} {startingIndex + 1}";
            }

            if(photoBottomTitle != null)
            {
                photoBottomTitle.text = $"{DefaultHeading} {startingIndex + 2}";
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            // While a photo is enlarged, any click on the page only sends it back.
            if (largePhotoInFocus)
            {
                ReturnPhotoToBook();
                return;
            }

            // The raycast uses the ControlsHandler mouse position, and eventData keeps that value
            // for the base handler too.
            eventData.position = ControlsHandler.Instance.GetMousePosition();

            raycastResults.Clear();
            EventSystem.current.RaycastAll(eventData, raycastResults);

            for (int i = 0; i < raycastResults.Count; i++)
            {
                RaycastResult result = raycastResults[i];
                // Searching parents lets a hit on a child, such as a stamp image, still find its
                // display.
                var photoItemDisplay = result.gameObject.GetComponentInParent<PhotoItemDisplay>();

                if (photoItemDisplay != null)
                {
                    activePhotoItem = photoItemDisplay;
                    EnlargePhotoItem(photoItemDisplay);
                    return;
                }

            }

            // No photo was hit, so the click falls through to the base page behaviour.
            base.OnPointerDown(eventData);
        }

        /// <summary>
        /// Top and bottom anchors get independent draws: a tilt within ±15 degrees and an x shift
        /// within ±50.
        /// </summary>
        private void RandomizeAnchorPoints()
        {
            if(!randomizePositions)
            {
                return;
            }

            var randomRotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(-randomRotationVariance, randomRotationVariance)));
            float randomXPosition = Random.Range(-randomXPositionVariance, randomXPositionVariance);

            RandomiseAnchor(topAnchor, randomRotation, randomXPosition);

            randomRotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(-randomRotationVariance, randomRotationVariance)));
            randomXPosition = Random.Range(-randomXPositionVariance, randomXPositionVariance);

            RandomiseAnchor(bottomAnchor, randomRotation, randomXPosition);
        }

        private void RandomiseAnchor(Transform anchor, Quaternion newRotation, float positionOffset)
        {
            var anchorPosition = new Vector3(positionOffset, 0, 0);
            anchor.localRotation = newRotation;
            var xPosition = anchor.localPosition;
            // The shift is added to the existing x, y is kept and z is forced to 0. An anchor at
            // (-20,100,5) with offset 30 ends at (10,100,0).
            anchor.localPosition = new Vector3(xPosition.x + anchorPosition.x, xPosition.y, 0);
        }

        private void SetPhotoPositionScaleRotation(Transform photoItemDisplay, Vector3 targetPosition, Quaternion targetRotation, float targetScale)
        {
            photoItemDisplay.localPosition = targetPosition;
            photoItemDisplay.localRotation = targetRotation;
            photoItemDisplay.localScale = Vector3.one * targetScale;
        }

        private void SetPhotoPositionScaleRotation(Transform photoItemDisplay, Transform targetTransform, float targetScale)
        {
            photoItemDisplay.localPosition = targetTransform.localPosition;
            photoItemDisplay.localRotation = targetTransform.localRotation;
            photoItemDisplay.localScale = Vector3.one * targetScale;
        }

        private void ReturnPhotoToBook()
        {
            // The photo returns at defaultPhotoScale, not at whatever scale it had before
            // enlargement. ActivePhotoItem is not cleared, so it still names the last photo
            // clicked.
            enlargedPhotoItemDisplay.HideAll();
            SetPhotoPositionScaleRotation(enlargedPhotoItemDisplay.transform, cachedPosition, cachedRotation, defaultPhotoScale);
            largePhotoInFocus = false;
        }

        private void EnlargePhotoItem(PhotoItemDisplay photoItemDisplay)
        {
            if (photoItemDisplay.RawImage != null)
            {
                // The delete button is shown only for displays whose RawImage is set.
                photoItemDisplay.ShowDeleteButton();
            }

            enlargedPhotoItemDisplay = photoItemDisplay;

            var photoTransform = photoItemDisplay.transform;
            cachedPosition = photoTransform.localPosition;
            cachedRotation = photoTransform.localRotation;

            // Vector3.zero and identity place the photo at this page's local origin with no tilt.
            SetPhotoPositionScaleRotation(enlargedPhotoItemDisplay.transform, Vector3.zero, Quaternion.identity, enlargedScale);
            largePhotoInFocus = true;
        }

        private void LogErrorMessage(string message)
        {
        }
    }
}
