/*
 * Acts as a toggle for filtering the building pool. A click flips IsToggled, calls the parent
 * pool's RefreshData with this button, then redraws the toggled colour and the cross. SetToggle
 * changes the state and visuals without calling the pool, which lets ClearFilters reset every
 * button and refresh once. Outline colours follow pointer enter, down, up and exit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WorldMap.UiHelpers
{
    public class FilterButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] protected Image outline;
        [SerializeField] protected Image button;
        [SerializeField] protected TextMeshProUGUI text;
        [SerializeField] protected Image cross;
        [SerializeField] protected Color outlineNormalColour;
        [SerializeField] protected Color outlineEnterColour;
        [SerializeField] protected Color outlineDownColour;
        [SerializeField] protected Color buttonNormalColour;
        [SerializeField] protected Color buttonToggleColour;

        private BuildingPool _buildingPool;
        
        public bool IsToggled { get; private set; }

        private void Awake()
        {
            // Found once in Awake, so the button must be placed under a BuildingPool.
            _buildingPool = GetComponentInParent<BuildingPool>();
        }

        private void Start()
        {
            // Every button starts untoggled on its first Start, whatever state it was saved with.
            IsToggled = false;
            UpdateToggleVisuals();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // OnClick flips the state and notifies the pool before the visuals update, so
            // RefreshData reads the new IsToggled.
            OnClick();
            UpdateToggleVisuals();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            outline.color = outlineDownColour;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (outline != null)
                outline.color = outlineEnterColour;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (outline != null)
                outline.color = outlineNormalColour;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            outline.color = outline.color = outlineEnterColour;
        }

        public void SetToggle(bool toggled)
        {
            IsToggled = toggled;
            
            UpdateToggleVisuals();
        }

        private void UpdateToggleVisuals()
        {
            if (IsToggled)
            {
                button.color = buttonToggleColour;
                cross.enabled = true;
            }
            else
            {
                button.color = buttonNormalColour;
                cross.enabled = false;
            }
        }

        protected void OnClick()
        {
            IsToggled = !IsToggled;
            
            _buildingPool.RefreshData(this);
        }
    }

}
