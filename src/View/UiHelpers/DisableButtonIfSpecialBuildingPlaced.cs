/*
 * Added at runtime to buttons of single-instance buildings, it turns the button off once a
 * building of that type is placed and on again once none is. A water recycler button also stays
 * off while an air recycler is placed. The off state turns the button and its tweener off, darkens
 * the border and greys the icon.
 */
using Controller;
using Lib;
using Model;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;

namespace View.UiHelpers
{
    public class DisableButtonIfSpecialBuildingPlaced : MonoBehaviour
    {
        [SerializeField] private Type typeToDetect;
        [SerializeField] private Image border;
        [SerializeField] private Image icon;

        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
        }

        /// <summary>
        /// The detected type comes from the button's own type component, so each button watches for
        /// its own building.
        /// </summary>
        public void Init(BuildingButton buildingButton)
        {
            typeToDetect = buildingButton.GetComponent<TypeComponent>().type;
            border = buildingButton.border;
            icon = buildingButton.icon;
        }

        private void Update()
        {
            // Both checks can fire in the same frame; turning the button off twice has no further
            // effect.
            if (_button.enabled)
            {
                if(GameController.Instance.GameState.specialBuildingsPlaced.Contains(typeToDetect))
                {
                    Disable();
                }

                if(typeToDetect == Type.WaterRecyclerStation
                    && GameController.Instance.GameState.specialBuildingsPlaced.Contains(Type.AirRecyclerStation))
                {
                    Disable();
                }
            }
            else
            {
                if(!GameController.Instance.GameState.specialBuildingsPlaced.Contains(typeToDetect))
                {
                    // With no water recycler placed, a placed air recycler still keeps the water
                    // recycler button off.
                    if(typeToDetect == Type.WaterRecyclerStation
                        && GameController.Instance.GameState.specialBuildingsPlaced.Contains(Type.AirRecyclerStation))
                    {
                        return;
                    }

                    Enable();
                }
            }
        }

        private void Enable()
        {
            _button.enabled = true;
            border.color = Color.white;
            icon.color = Color.white;
            GetComponent<UiTweener>().enabled = true;
        }

        private void Disable()
        {
            _button.enabled = false;
            border.color = new Color(0.1f, 0.1f, 0.15f);
            icon.color = Color.grey;
            GetComponent<UiTweener>().enabled = false;
        }
    }
}
