/*
 * Runs camera mode: turning it on and off, taking a photo, handing it to PhotoDisplay, and saving
 * it. Awake gathers or adds the capture, stamp-checker and description-checker components, finds
 * the flash and display among the children, subscribes to RetakePhoto and wires the buttons.
 * SetCameraPower is the single switch for entering and leaving camera mode. It toggles the
 * overlay, hides the game UI canvas, changes tile selection, resets the display and tells
 * CameraController. TakePhoto builds a PhotoItem from the captured data, fills in stamps and
 * description, and shows it. SaveImage later collects the placed stamps' metadata onto that item
 * and writes it out.
 */
using System.Linq;
using Framework;
using Photography.FileIO;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Handlers.Selection;
using View.UiHelpers;

namespace Photography
{
    public class PhotographySystem : MonoBehaviour
    {
        [Header("Buttons")]
        [SerializeField] private Button powerButton;
        [SerializeField] private Button shutterButton;
        [SerializeField] private Button closeCameraButton;
        [SerializeField] private Button endCameraButton;
        [SerializeField] private Button saveImageButton;

        [Header("Overlays")]
        [SerializeField] private GameObject cameraMaskOverlay;
        [SerializeField] private GameObject cameraButtons;
        
        private const string MainSceneName = "Main";

        private CameraFlash cameraFlash;
        private PhotoDisplay photoDisplay;
        private CameraImageCapture imageCapture;
        /// <summary>
        /// The last photo taken; SaveImage works on it and does nothing while it is null.
        /// </summary>
        private PhotoItem currentPhotoItem;
        private StampConditionChecker stampConditionChecker;
        private Descriptions.PhotoDescriptionChecker descriptionConditionChecker;
        /// <summary>
        /// Camera mode flag; only SetCameraPower writes it.
        /// </summary>
        private bool cameraActive;
        private PhotoContentSaver photoSaver;

        public bool CameraActive => cameraActive;

        private void Awake()
        {
            imageCapture = gameObject.GetOrAddComponent<CameraImageCapture>();
            stampConditionChecker = gameObject.GetOrAddComponent<StampConditionChecker>();
            descriptionConditionChecker = gameObject.GetOrAddComponent<Descriptions.PhotoDescriptionChecker>();
            cameraFlash = GetComponentInChildren<CameraFlash>();
            // PhotoDisplay is required among the children, since the next line and SetCameraPower
            // use it directly.
            photoDisplay = GetComponentInChildren<PhotoDisplay>();
            photoSaver = new PhotoContentSaver();
            photoDisplay.RetakePhoto += OnRetakePhoto;
            InitButtonListeners();
        }

        private void Start()
        {
            // Starts with camera mode off. SetCameraPower(false) shows the power button, so the
            // next line hides it again, and it stays hidden until ToggleCameraEnabled.
            SetCameraPower(false);
            powerButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows or hides the power button used to enter camera mode; camera mode itself does not
        /// change.
        /// </summary>
        public void ToggleCameraEnabled()
        {
            if (powerButton == null)
            {
                return;
            }
            
            var result = !powerButton.gameObject.activeSelf;
            powerButton.gameObject.SetActive(result);
        }
        
        private void InitButtonListeners()
        {
            if (powerButton != null)
            {
                powerButton.onClick.AddListener(ToggleCameraPower);
            }
           
            if (closeCameraButton != null)
            {
                closeCameraButton.onClick.AddListener(TurnOffCamera);
            }
            if (endCameraButton != null)
            {
                endCameraButton.onClick.AddListener(TurnOffCamera);
            }
            if (shutterButton != null)
            {
                shutterButton.onClick.AddListener(TakePhoto);
            }

            if (saveImageButton != null)
            {
                saveImageButton.onClick.AddListener(SaveImage);
            }
        }

        /// <summary>
        /// After a retake the display is empty, so the overlay and camera buttons come back for
        /// another shot.
        /// </summary>
        private void OnRetakePhoto()
        {
            ShowOverlayMask(true);
        }

        private void ToggleCameraPower()
        {
            SetCameraPower(!cameraActive);
        }

        private void TurnOffCamera()
        {
            SetCameraPower(false);
        }

        private void SaveImage()
        {
            if (currentPhotoItem != null)
            {
                // Collects every PhotoStamp under this object, including those the stamper
                // spawned, and stores their metadata on the item before saving.
                var stmPhotoStamps = gameObject.GetComponentsInChildren<PhotoStamp>()?.ToList();

                var metaDataList = stmPhotoStamps?.Select(stmStamp => stmStamp.StampMetaData).ToList();
                currentPhotoItem.StampMetaDatas = metaDataList;
                photoSaver.SavePhotoItem(currentPhotoItem);
            }
        }

        private void SetCameraPower(bool active)
        {
            // Order: the overlay and canvas change first, then selection, then the display is
            // stopped and cleared, and the camera controller is told last.
            cameraActive = active;
            ShowOverlayMask(cameraActive);
            
            // block any in game world interactions
            UiCanvas.Instance.gameObject.SetActive(!cameraActive);

            if (active)
            {
                // Entering camera mode clears highlight and selection; leaving only tries to
                // restore the highlight, so selection stays cleared.
                SelectionHandler.Instance.DisableTileHighlight();
                SelectionHandler.Instance.DeselectAll();
            }
            else
            {
                SelectionHandler.Instance.TryEnableTileHighlight();
            }
            
            photoDisplay.CameraPowerToggled();
            photoDisplay.HidePolaroidImageAndStamp();
            
            CameraController.Instance.CameraModeToggled(cameraActive);
        }

        /// <summary>
        /// Overlay and camera buttons are shown together, and the power button always takes the
        /// opposite visibility.
        /// </summary>
        private void ShowOverlayMask(bool showOverlay)
        {
            if (cameraMaskOverlay != null)
            {
                cameraMaskOverlay.SetActive(showOverlay);
            }

            if (cameraButtons != null)
            {
                cameraButtons.SetActive(showOverlay);
            }

            if (powerButton != null)
            {
                powerButton.gameObject.SetActive(!showOverlay);
            }
        }

        private void TakePhoto()
        {
            if (cameraFlash != null)
            {
                cameraFlash.DoFlash();
            }

            if (photoDisplay != null)
            {
                // The flash fires before the capture; the new PhotoItem gets a fresh GUID string
                // as its UID.
                var imageData = imageCapture.CaptureImageData();
                currentPhotoItem = new PhotoItem(imageData.RenderTex)
                {
                    Data = imageData,
                    UID = System.Guid.NewGuid().ToString()
                };
                // Stamps are found and the description chosen before SetPhoto, which passes
                // Data.StampDetails on to the stamper.
                imageData.StampDetails = stampConditionChecker.FindNewStamps(imageData);
                currentPhotoItem.Description = descriptionConditionChecker.GetDescription(imageData);
                photoDisplay.SetPhoto(currentPhotoItem);
            }
            
            // Hides the camera overlay and buttons so the developing photo is in view; the power
            // button reappears.
            ShowOverlayMask(false);
        }


        private void OnDestroy()
        {
            if (powerButton != null)
            {
                powerButton.onClick.RemoveListener(ToggleCameraPower);
            }

            if (closeCameraButton != null)
            {
                closeCameraButton.onClick.RemoveListener(TurnOffCamera);
            }

            if (shutterButton != null)
            {
                shutterButton.onClick.RemoveListener(TakePhoto);
            }

            if (endCameraButton != null)
            {
                endCameraButton.onClick.RemoveListener(TurnOffCamera);
            }

            if (saveImageButton != null)
            {
                saveImageButton.onClick.RemoveListener(SaveImage);
            }

            if (photoDisplay != null)
            {
                photoDisplay.RetakePhoto -= OnRetakePhoto;
            }
        }

        private void OnValidate()
        {
            CheckFields();
        }

        private void CheckFields()
        {
            NullCheckFields(cameraButtons, nameof(cameraButtons));
            NullCheckFields(cameraMaskOverlay, nameof(cameraMaskOverlay));
            NullCheckFields(saveImageButton, nameof(saveImageButton));
            NullCheckFields(endCameraButton, nameof(endCameraButton));
            NullCheckFields(closeCameraButton, nameof(closeCameraButton));
            NullCheckFields(shutterButton, nameof(shutterButton));
            NullCheckFields(powerButton, nameof(powerButton));
        }

        private void NullCheckFields(object field, string fieldName)
        {
            if (field == null)
            {
                Debug.LogError($"Error in [PhotographySystem] {fieldName} is null");
            }
        }
    }
}
