/*
 * Singleton that keeps one of its time control buttons selected. It maps the selected index to a
 * static RecyclingSpeedMultiplier of 1, 2 or 3, raises ONTimeScaleChanged with that value and
 * refreshes each button's selected look. Buttons call Select with themselves, and the static
 * multiplier lets other code read it without a reference.
 */
using System;
using Framework;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace View.UiHelpers
{
    public class TimeControl : MonoSingleton<TimeControl>
    {
        [SerializeField] private TimeControlButton[] timeControlButtons;
        /// <summary>
        /// Reset to 1 in Start, because a static value would otherwise carry over from an earlier
        /// scene.
        /// </summary>
        public static int RecyclingSpeedMultiplier = 1;
        
        private int _selection;
        public TimeControlButton SelectedButton => timeControlButtons[_selection];
        
        public delegate void TimeScaleChangeEvent(float newScale);
        public event TimeScaleChangeEvent ONTimeScaleChanged;

        private void Start()
        {
            RecyclingSpeedMultiplier = 1;
            RefreshButtons();
        }

        private void RefreshButtons()
        {
            for (int i = 0; i < timeControlButtons.Length; i++)
            {
                timeControlButtons[i].ShowSelected(i == _selection);
            }
        }
        
        public void Select(TimeControlButton button)
        {
            // IndexOf returns -1 for a button not in the array. For that index, and for any index
            // above 2, the multiplier keeps its previous value but the event still fires.
            _selection = Array.IndexOf(timeControlButtons, button);
            if (_selection == 0)
            {
                RecyclingSpeedMultiplier = 1;
            }
            else if (_selection == 1)
            {
                RecyclingSpeedMultiplier = 2;
            }
            else if (_selection == 2)
            {
                RecyclingSpeedMultiplier = 3;
            }
            ONTimeScaleChanged?.Invoke(RecyclingSpeedMultiplier);
            RefreshButtons();
        }
    }
}
