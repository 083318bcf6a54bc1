/*
 * Shows a captured photo as a polaroid card, animates it developing, then has the child
 * PhotoStamper stamp it, and lets the player edit its description or ask for a retake. SetPhoto
 * fills the image and labels, passes the stamp list to the stamper and starts a small state
 * machine that Update drives. Developing fades the preview in over developTime, ShowStamp waits
 * showStampDelay and then calls ApplyStamps, and None does nothing. ChangeState is the only place
 * the state changes, and it always zeroes the shared ticker. Retake and HidePolaroidImageAndStamp
 * tear the card down again, and Retake also raises RetakePhoto for the owner.
 */
using System;
using DG.Tweening;
using Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Photography
{
    public class PhotoDisplay : MonoBehaviour
    {
        [Header("Display")]
        [SerializeField] private Image polaroidBorder;
        [SerializeField] private RawImage previewImage;
        [SerializeField] private TextMeshProUGUI descriptionLabel;
        [SerializeField] private TextMeshProUGUI dateTimeLabel;

        [Header("Edit")]
        [SerializeField] private GameObject inputPanel;
        [SerializeField] private TMP_InputField inputBox;
        [SerializeField] private Button acceptDescriptionButton;
        [SerializeField] private Button cancelDescriptionButton;
        [SerializeField] private Button showNotInput;
        [SerializeField] private Button retakePhotoButton;
        [SerializeField] private GameObject editButtonsHolder;
        /// <summary>
        /// Seconds the Developing state runs before the stamp phase begins.
        /// </summary>
        [SerializeField] private float developTime = 2.0f;
        /// <summary>
        /// Seconds ShowStamp waits after the develop punch before asking the stamper to place
        /// stamps.
        /// </summary>
        [SerializeField] private float showStampDelay = 0.5f;

        /// <summary>
        /// Raised by Retake after the card is hidden; PhotographySystem subscribes in its Awake to
        /// bring the camera overlay back.
        /// </summary>
        public Action RetakePhoto;

        /// <summary>
        /// Alpha range for the develop fade: the preview starts nearly transparent and ends opaque.
        /// </summary>
        private const float EaseFrom = 0.01f;
        private const float EaseTo = 1.0f;

        /// <summary>
        /// Small scale punch played on the border when a photo arrives and on the whole display
        /// when developing finishes.
        /// </summary>
        private Vector3 punchScaleTarget = Vector3.one * 0.05f;
        private float punchScaleDuration = 0.35f;

        private PhotographySystem photographySystem;
        private PhotoStamper stamper;
        private PhotoItem currentPhoto;
        private bool developing;
        /// <summary>
        /// Seconds elapsed in the current timed state; reset by ChangeState on every transition.
        /// </summary>
        private float ticker;
        private DisplayState displayState;

        private void Awake()
        {
            // Hides labels, border, preview and edit buttons so nothing shows until SetPhoto runs.
            SetItemsEnabled(false);
            ChangeState(DisplayState.None);
        }

        private void Start()
        {
            // Both lookups happen before AddButtonListeners, because the retake listener is only
            // added once photographySystem has been found.
            photographySystem = GetComponentInParent<PhotographySystem>();
            stamper = GetComponentInChildren<PhotoStamper>();
            AddButtonListeners();
        }

        /// <summary>
        /// Cancels any develop or stamp sequence in progress by dropping back to None; the shown
        /// card itself is not hidden here.
        /// </summary>
        public void CameraPowerToggled()
        {
            ChangeState(DisplayState.None);
        }

        private void AddButtonListeners()
        {
            if (acceptDescriptionButton != null)
            {
                acceptDescriptionButton.onClick.AddListener(AcceptNoteInput);
            }
            if (cancelDescriptionButton != null)
            {
                cancelDescriptionButton.onClick.AddListener(CancelNoteInput);
            }
            if (showNotInput != null)
            {
                showNotInput.onClick.AddListener(ShowNoteInput);
            }
            // Retake is only wired when a PhotographySystem exists among the parents; the same
            // condition guards removal in OnDestroy.
            if (retakePhotoButton != null && photographySystem != null)
            {
                retakePhotoButton.onClick.AddListener(Retake);
            }
        }

        private void Retake()
        {
            // Order: clear the card and stamps, stop the state machine, then notify listeners so
            // the overlay returns over an empty display.
            HidePolaroidImageAndStamp();
            CameraPowerToggled();
            RetakePhoto?.Invoke();
        }

        /// <summary>
        /// Entry point after a capture. photo.Data must be set because the stamp list is read from
        /// it, and stamper must already have been found in Start.
        /// </summary>
        public void SetPhoto(PhotoItem photo)
        {
            currentPhoto = photo;
            // Enables the card and starts Developing, so the stamp list set two lines later is in
            // place well before ShowStamp calls ApplyStamps.
            SetPolaroidImage();
            SetTextDescriptions();
            stamper.SetStamps(photo.Data.StampDetails);
        }

        private void SetPolaroidImage()
        {
            if (polaroidBorder != null)
            {
                polaroidBorder.transform.DOPunchScale(punchScaleTarget, punchScaleDuration);
            }
            
            if (previewImage != null)
            {
                previewImage.texture = currentPhoto.RawTexture;
            }
            SetItemsEnabled(true);
            DevelopImage();
        }

        private void SetTextDescriptions()
        {
            if (descriptionLabel != null)
            {
                descriptionLabel.text = currentPhoto.Description;
            }
            if (dateTimeLabel != null)
            {
                dateTimeLabel.text = currentPhoto.DateAndTime;
            }
        }

        /// <summary>
        /// stamper is normally found in Start; it is looked up here as well so a call that arrives
        /// before this component's Start does not hit a null.
        /// </summary>
        public void HidePolaroidImageAndStamp()
        {
            if (stamper == null)
            {
                stamper = GetComponentInChildren<PhotoStamper>();
            }
            stamper.RemoveStamps();
            SetItemsEnabled(false);
        }
        
        /// <summary>
        /// The preview is toggled by its GameObject and the others by component. Hiding also drops
        /// the texture reference so no old photo lingers.
        /// </summary>
        private void SetItemsEnabled(bool enabled)
        {
            if (descriptionLabel != null)
            {
                descriptionLabel.enabled = enabled;
            }

            if (dateTimeLabel != null)
            {
                dateTimeLabel.enabled = enabled;
            }
            
            if (polaroidBorder != null)
            {
                polaroidBorder.enabled = enabled;
            }

            if (previewImage != null)
            {
                previewImage.gameObject.SetActive(enabled);
                if (!enabled)
                {
                    previewImage.texture = null;
                }
            }

            if (editButtonsHolder != null)
            {
                editButtonsHolder.SetActive(enabled);
            }
        }

        private void ShowNoteInput()
        {
            if (inputPanel != null)
            {
                inputPanel.SetActive(true);
            }

            if (inputBox != null)
            {
                // Prefills the box with the current text; currentPhoto must be set, which holds
                // once SetPhoto has run.
                inputBox.text = currentPhoto.Description;
            }
        }

        private void AcceptNoteInput()
        {
            if (currentPhoto != null)
            {
                // Writes the edit back onto the PhotoItem so a later save keeps it, then refreshes
                // the labels from it.
                currentPhoto.Description = inputBox.text;
            }
            SetTextDescriptions();
            if (inputPanel != null)
            {
                inputPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Closing without writing back leaves currentPhoto.Description untouched.
        /// </summary>
        private void CancelNoteInput()
        {
            if (inputPanel != null)
            {
                inputPanel.SetActive(false);
            }
        }

        private void Update()
        {
            switch (displayState)
            {
                case DisplayState.Developing:

                    // Example: with developTime 2 at 60 fps, ticker grows by about 0.0167 per
                    // frame, so this branch runs about 121 frames before the else fires.
                    if (ticker <= developTime)
                    {
                        ticker += Time.deltaTime;

                        // The elapsed seconds are passed to Easing.Ease with cubic ease-out
                        // between EaseFrom and EaseTo; only the alpha of the preview's existing
                        // colour changes.
                        var alpha = Easing.Ease(EaseFrom, EaseTo, ticker, EasingType.EaseOutCubic);
                        if (previewImage != null)
                        {
                            previewImage.color = previewImage.color.WithAlpha(alpha);
                        }
                    }
                    else
                    {
                        // Punches the whole display to mark the end of developing, then
                        // ChangeState zeroes ticker for the stamp delay.
                        gameObject.transform.DOPunchScale(punchScaleTarget, punchScaleDuration);
                        ChangeState(DisplayState.ShowStamp);
                    }
                    
                    break;
                case DisplayState.ShowStamp:
                    if (ticker <= showStampDelay)
                    {
                        ticker += Time.deltaTime;
                    }
                    else
                    {
                        // Hands over to PhotoStamper, which places stamps one at a time in its own
                        // Update while this display goes idle.
                        stamper.ApplyStamps();
                        ChangeState(DisplayState.None);
                    }
                    break;
                case DisplayState.None:
                default:
                    break;
            }
        }

        private void ChangeState(DisplayState newState)
        {
            // Zeroing here gives each timed state a fresh clock; every state change goes through
            // this method.
            ticker = 0.0f;
            displayState = newState;
        }

        private void DevelopImage()
        {
            ChangeState(DisplayState.Developing);
        }

        private void OnDestroy()
        {
            // Mirrors AddButtonListeners, including the photographySystem condition for the retake
            // button.
            if (acceptDescriptionButton != null)
            {
                acceptDescriptionButton.onClick.RemoveListener(AcceptNoteInput);
            }
            if (cancelDescriptionButton != null)
            {
                cancelDescriptionButton.onClick.RemoveListener(CancelNoteInput);
            }
            if (showNotInput != null)
            {
                showNotInput.onClick.RemoveListener(ShowNoteInput);
            }

            if (retakePhotoButton != null && photographySystem != null)
            {
                retakePhotoButton.onClick.RemoveListener(Retake);
            }
        }

        private void OnValidate()
        {
            // Editor-time check that logs each unassigned reference; runtime code still
            // null-checks most of them.
            CheckFields();
        }

        private void CheckFields()
        {
            NullCheckFields(polaroidBorder, nameof(polaroidBorder));
            NullCheckFields(editButtonsHolder, nameof(editButtonsHolder));
            NullCheckFields(retakePhotoButton, nameof(retakePhotoButton));
            NullCheckFields(showNotInput, nameof(showNotInput));
            NullCheckFields(cancelDescriptionButton, nameof(cancelDescriptionButton));
            NullCheckFields(acceptDescriptionButton, nameof(acceptDescriptionButton));
            NullCheckFields(inputBox, nameof(inputBox));
            NullCheckFields(inputPanel, nameof(inputPanel));
            NullCheckFields(dateTimeLabel, nameof(dateTimeLabel));
            NullCheckFields(descriptionLabel, nameof(descriptionLabel));
            NullCheckFields(previewImage, nameof(previewImage));
        }

        private void NullCheckFields(object field, string fieldName)
        {
            if (field == null)
            {
                Debug.LogError($"Error in [PhotoDisplay] {fieldName} is null");
            }
        }

        /// <summary>
        /// States run in the order Developing, ShowStamp, None. None is the idle state at start,
        /// after stamping, and after any reset.
        /// </summary>
        private enum DisplayState
        {
            Developing,
            ShowStamp,
            None
        }
    }
}
