/*
 * Handles one page dot: clicking it asks the parent BuildingPool to show the page matching the
 * dot's position in the pool's pill list. Hovering tweens the dot to a hover colour and enlarges
 * it, and exiting returns it to the colour saved in _previousColour. SetSelected, called on every
 * pool redraw, also updates that saved colour, so leaving hover after a page change lands on the
 * new selection colour.
 */
using DG.Tweening;
using Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WorldMap.UiHelpers
{

    public class BuildingPoolPagePill : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] protected Image image;
        [SerializeField] protected Color selectedPillColour;
        [SerializeField] protected Color unselectedPillColour;
        [SerializeField] protected Color hoverPillColour;
        [SerializeField] protected float hoverScale;

        private BuildingPool _buildingPool;
        private Color _previousColour;
        private bool _isSelected;

        private void Awake()
        {
            // The pill must sit under a BuildingPool, or clicks have no pool to call.
            _buildingPool = GetComponentInParent<BuildingPool>();

            _previousColour = image.color;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _previousColour = image.color;
            image.DOColor(hoverPillColour, 0.1f);
            transform.localScale = hoverScale * Vector3.one;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            image.DOColor(_previousColour, 0.1f);
            transform.localScale = Vector3.one;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _buildingPool.SetPageFromPill(this);
        }

        public void SetSelected(bool selected, bool animate = true)
        {
            image.DOColor(selected ? selectedPillColour : unselectedPillColour, 0.1f);

            // Punches only on the change from unselected to selected, so redraws on the same page
            // don't replay the effect.
            if (selected && animate && !_isSelected)
            {
                image.transform.DOPunchScale(Vector3.one * 0.25f, 0.3f, 10, 1);
            }

            _previousColour = selected ? selectedPillColour : unselectedPillColour;
            _isSelected = selected;
        }
    }
}
