/*
 * Drives the delete flow for a photo in the handbook. The delete button opens a confirm dialog.
 * Yes clears the page's active display and removes its image and metadata through this component's
 * own PhotoContentSaver. The saver's callback then opens a post-delete dialog, and its Okay button
 * calls ReturnPhotoToPage on the enclosing PhotoPageComponent. Awake wires the four buttons and
 * hides both dialogs and the delete button; OnDestroy removes the same listeners.
 */
using Handbook.Content;
using Photography.Display;
using UnityEngine;
using UnityEngine.UI;

namespace Photography.FileIO
{
    public class DeletePhotoHandbookComponent : MonoBehaviour
    {
        [SerializeField] private Button deleteButton;
        [SerializeField] private GameObject confirmDialog;
        [SerializeField] private GameObject postDeleteDialog;

        [SerializeField] private Button yesButton;
        [SerializeField] private Button noButton;
        [SerializeField] private Button okayButton;
        
        private PhotoContentSaver photoContentSaver;
        /// <summary>
        /// Looked up among the parents on each enable until one is found, then kept.
        /// </summary>
        private PhotoPageComponent photoPageComponent;

        private void Awake()
        {
            photoContentSaver = new PhotoContentSaver();
            AddButtonListeners();
            
            ToggleGameObjectActive(confirmDialog, false);
            ToggleGameObjectActive(postDeleteDialog, false);
            ShowDeleteButton(false);
        }

        private void OnEnable()
        {
            if (photoPageComponent == null)
            {
                photoPageComponent = GetComponentInParent<PhotoPageComponent>();
            }
        }

        private void OnDestroy()
        {
            RemoveButtonListeners();
        }

        public void ShowDeleteButton(bool show)
        {
            if (deleteButton != null)
            {
                ToggleGameObjectActive(deleteButton.gameObject, show);
            }
        }

        public void HideAll()
        {
            // Needs deleteButton to be assigned, while either dialog may be left unassigned.
            ToggleGameObjectActive(deleteButton.gameObject, false);
            ToggleGameObjectActive(postDeleteDialog, false);
            ToggleGameObjectActive(confirmDialog, false);
        }
        
        private void AddButtonListeners()
        {
            if (deleteButton != null)
            {
                deleteButton.onClick.AddListener(OnDeleteClicked);
            }

            if (yesButton != null)
            {
                yesButton.onClick.AddListener(OnYesButtonClicked);
            }

            if (noButton != null)
            {
                noButton.onClick.AddListener(OnNoButtonClicked);
            }

            if (okayButton != null)
            {
                okayButton.onClick.AddListener(OnOkayButtonClicked);
            }
        }

        private void RemoveButtonListeners()
        {
            if (deleteButton != null)
            {
                deleteButton.onClick.RemoveListener(OnDeleteClicked);
            }

            if (yesButton != null)
            {
                yesButton.onClick.RemoveListener(OnYesButtonClicked);
            }

            if (noButton != null)
            {
                noButton.onClick.RemoveListener(OnNoButtonClicked);
            }

            if (okayButton != null)
            {
                okayButton.onClick.RemoveListener(OnOkayButtonClicked);
            }
        }
        
        private void OnOkayButtonClicked()
        {
            ToggleGameObjectActive(postDeleteDialog, false);
            if (!ComponentIsNull(photoPageComponent, nameof(PhotoPageComponent)))
            {
                photoPageComponent.ReturnPhotoToPage();
            }
        }

        private void OnNoButtonClicked()
        {
            ToggleGameObjectActive(confirmDialog, false);
        }

        private void OnYesButtonClicked()
        {
            // The confirm dialog is closed first, so it is dismissed even when no page or active
            // photo is found and nothing is deleted.
            ToggleGameObjectActive(confirmDialog, false);
            if(ComponentIsNull(photoPageComponent, nameof(PhotoPageComponent))) return;
            
            // The photo deleted is whichever display the page reports as active at click time.
            var photoItemDisplay = photoPageComponent.ActivePhotoItem;
            if(photoItemDisplay == null) return;

            // The display is cleared before the delete runs, and its PhotoItem can still be read
            // afterwards because ClearPhoto leaves that field set.
            photoItemDisplay.ClearPhoto();
            photoContentSaver.DeletePhotoItem(photoItemDisplay.PhotoItem, OnPhotoDeleted);
        }

        /// <summary>
        /// The saver invokes this only after removing a matching entry, so when no entry matches,
        /// the post-delete dialog never opens.
        /// </summary>
        private void OnPhotoDeleted(bool success)
        {
            ToggleGameObjectActive(postDeleteDialog, true);
        }
        
        private void OnDeleteClicked()
        {
            ToggleGameObjectActive(confirmDialog, true);
        }

        /// <summary>
        /// Null targets are ignored, so an unassigned dialog simply does nothing.
        /// </summary>
        private void ToggleGameObjectActive(GameObject targetGameObject, bool active)
        {
            if (targetGameObject != null)
            {
                targetGameObject.SetActive(active);
            }
        }

        private bool ComponentIsNull(Object component, string nameOf)
        {
            if(component != null) return false;
            return true;
        }
    }
}
