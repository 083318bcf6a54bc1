using UnityEngine;
using UnityEngine.EventSystems;

namespace View.HandbookPrototype
{
    /// <summary>
    /// A tab sticking out of the book; clicking it turns the book to the page it marks. The book
    /// clones each tab for the page's back and for both edges of the spread.
    /// </summary>
    public class HandbookTab : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Where the clone for the back of the page is attached.
        /// </summary>
        public Transform BackPage;

        public HandbookPage TargetPage { get; private set; }

        public void SetTargetPage(HandbookPage page)
        {
            TargetPage = page;
        }

        /// <summary>
        /// Moves the tab under the given transform, keeping where it is on screen; null leaves it
        /// where it is.
        /// </summary>
        public void Attach(Transform parent)
        {
            if (parent != null)
                transform.SetParent(parent, true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (TargetPage == null)
                return;
            var book = TargetPage.GetComponentInParent<Handbook>();
            if (book != null)
                book.TurnToPage(TargetPage);
        }
    }
}
