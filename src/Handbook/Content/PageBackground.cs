/*
 * Holds the six page images of the handbook spread (previous, current and next pages, left and
 * right) and the two PageFold controllers. Assigning to an image property does not swap the
 * reference. It copies sprite and color onto the owned Image, or hides that Image when given null,
 * so the getter keeps returning the same owned component. FoldPage picks the left or right fold by
 * page-number parity.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Handbook.Content
{
    public class PageBackground : MonoBehaviour
    {
        [SerializeField] private PageFold leftHoverController;
        [SerializeField] private PageFold rightHoverController;
        [SerializeField] private Image currentPageRight;
        [SerializeField] private Image nextPageLeft;
        [SerializeField] private Image nextPageRight;
        [SerializeField] private Image currentPageLeft;
        [SerializeField] private Image previousPageRight;
        [SerializeField] private Image previousPageLeft;

        public Image CurrentPageRight
        {
            get => currentPageRight;
            set => CopyImage(currentPageRight, value);
        }

        public Image NextPageLeft
        {
            get => nextPageLeft;
            set => CopyImage(nextPageLeft, value);
        }

        public Image NextPageRight
        {
            get => nextPageRight;
            set => CopyImage(nextPageRight, value);
        }

        public Image CurrentPageLeft
        {
            get => currentPageLeft;
            set => CopyImage(currentPageLeft, value);
        }

        public Image PreviousPageRight
        {
            get => previousPageRight;
            set => CopyImage(previousPageRight, value);
        }

        public Image PreviousPageLeft
        {
            get => previousPageLeft;
            set => CopyImage(previousPageLeft, value);
        }

        /// <summary>
        /// Both folds stop any running animation and snap back to their start marker positions.
        /// </summary>
        public void RecalculateFoldPosition()
        {
            leftHoverController.RecalculatePositions();
            rightHoverController.RecalculatePositions();
        }

        /// <summary>
        /// Even page numbers fold the right corner, odd ones the left. For example, page 4 uses the
        /// right fold and page 5 the left; -3 % 2 is -1, so negative odd numbers also go left.
        /// </summary>
        public void FoldPage(int pageNumber, bool foldUp)
        {
            if (pageNumber % 2 == 0)
            {
                rightHoverController.FoldPage(foldUp);
            }
            else
            {
                leftHoverController.FoldPage(foldUp);
            }
        }

        /// <summary>
        /// The target image stays the one serialized here; only its enabled state, sprite and color
        /// change.
        /// </summary>
        private void CopyImage(Image image, Image value)
        {
            if (value == null)
            {
                image.enabled = false;
                return;
            }
            
            image.enabled = true;
            image.sprite = value.sprite;
            image.color = value.color;
        }
    }
}
