/*
 * One button of the TimeControl panel found among its parents. A click selects it through
 * TimeControl, which calls ShowSelected on every button to set the border and the ColorHandler tab
 * colors. Hovering shows the border; leaving hides it again unless this is the selected button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using View.Handlers;

namespace View.UiHelpers
{
    public class TimeControlButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image buttonBackground;
        [SerializeField] private Image border;
        private TimeControl _timeControl;

        private void Awake()
        {
            // GetComponentInParent checks this object first, then its ancestors.
            _timeControl = GetComponentInParent<TimeControl>();
        }

        public void Select()
        {
            _timeControl.Select(this);
        }
        
        public void ShowSelected(bool isSelected)
        {
            border.enabled = isSelected;
            buttonBackground.color = isSelected ? MonoSingleton<ColorHandler>.Instance.tabSelectedColor : MonoSingleton<ColorHandler>.Instance.tabDefaultColor;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Select();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            border.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_timeControl.SelectedButton != this)
            {
                border.enabled = false;
            }
        }
    }
}
