/*
 * Turns the enclosing Handbook to the assigned page when this object is clicked, using the
 * unforced TurnToPage overload that plays a sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace View.HandbookPrototype
{
    public class HandbookLink : MonoBehaviour, IPointerClickHandler
    {
        public HandbookPage TargetPage;
        private Handbook _book;

        private void Awake()
        {
            _book = GetComponentInParent<Handbook>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _book.TurnToPage(TargetPage);
        }
    }
}
