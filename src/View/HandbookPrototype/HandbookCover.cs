/*
 * Animates the handbook cover between open and closed by rotating a spine bone and a cover bone
 * and sliding the object along x, and keeps IsOpen, which Handbook.NextPage checks. A click on the
 * cover, when the book allows turning, asks for page 0 and then toggles the cover. Open and Close
 * also ask for page 0 without forcing it, so that request is dropped if a flip is running.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Framework;

namespace View.HandbookPrototype
{
    public class HandbookCover : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Transform spineBone;
        [SerializeField]
        private Transform coverBone;

        [SerializeField]
        private float openX;

        [SerializeField]
        private float closedX;

        public Handbook Book;

        public bool IsOpen { get; private set; }

        void Start()
        {
            IsOpen = coverBone.localRotation.eulerAngles.z < -45.0f;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Ignored during a flip or while a one-input block is pending.
            if (Book.CanTurn())
            {
                Book.TurnToPage(0);

                if (IsOpen)
                {
                    Close();
                }
                else
                {
                    Open();
                }
            }
        }

        public void Open(bool immediate = false)
        {
            Book.TurnToPage(0, immediate);

            if (immediate)
            {
                spineBone.localRotation = coverBone.localRotation = Quaternion.Euler(0, 0, -90);
                transform.localPosition = transform.localPosition.WithX(openX);
            }
            else
            {
                spineBone.DOLocalRotate(new Vector3(0, 0, -90), .5f);
                coverBone.DOLocalRotate(new Vector3(0, 0, -90), .5f);
                transform.DOLocalMove(transform.localPosition.WithX(openX), .30f);
            }

            // Set as soon as the move starts, not when the 0.5 s bone tweens and the 0.3 s slide
            // finish.
            IsOpen = true;
        }

        /// <summary>
        /// Reverse of Open: the bones return to zero rotation and x goes to closedX, and IsOpen
        /// clears at once.
        /// </summary>
        public void Close(bool immediate = false)
        {
            Book.TurnToPage(0, immediate);

            if (immediate)
            {
                spineBone.localRotation = coverBone.localRotation = Quaternion.identity;
                transform.localPosition = transform.localPosition.WithX(closedX);
            }
            else
            {
                spineBone.DOLocalRotate(Vector3.zero, .5f);
                coverBone.DOLocalRotate(Vector3.zero, .5f);
                transform.DOLocalMove(transform.localPosition.WithX(closedX), .30f);
            }

            IsOpen = false;
        }

    }
}
