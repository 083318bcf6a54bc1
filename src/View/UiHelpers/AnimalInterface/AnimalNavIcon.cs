/*
 * Acts as a selectable animal portrait in the navigation bar: its border colour shows the default,
 * hover or highlighted state. A click plays a press pulse and tells AnimalGoalPopup to switch to
 * this animal. The _isSelected flag, set through SetSelected, keeps hover and exit from
 * overwriting the highlight.
 */
using DG.Tweening;
using Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalNavIcon : AnimalPortraitIcon, IPointerClickHandler
    {
        [SerializeField] private Image border;
        [SerializeField] private Color defaultColour;
        [SerializeField] private Color hoverColour;
        [SerializeField] private Color highlightedColour;

        public AnimalType AnimalTypeType => animalType;

        private bool _isSelected;

        public void SetSelected(bool isSelected)
        {
            _isSelected = isSelected;
            border.color = isSelected ? highlightedColour : defaultColour;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The icon snaps to 85% scale and eases back to full size over 0.3 seconds as press
            // feedback.
            transform.localScale = Vector3.one * 0.85f;
            transform.DOScale(Vector3.one, 0.3f)
                .SetEase(Ease.OutExpo);
            
            MonoSingleton<AnimalGoalPopup>.Instance.ClickNavButton(animalType);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            // A selected icon keeps its highlight colour while hovered.
            if (_isSelected)
            {
                return;
            }
            border.color = hoverColour;
        }
        
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            if (_isSelected)
            {
                return;
            }
            border.color = defaultColour;
        }

        public void SetIsPresent(bool isPresent)
        {
            // Alpha 0 hides the portrait while the icon keeps its place in the layout; the white
            // tint leaves the sprite's colours unchanged.
            icon.color = new Color(1,1,1, isPresent ? 1 : 0);
        }
    }
}
