/*
 * Added at runtime to the air recycler's building button, it sets the button's state every frame.
 * The button is off while an air recycler or any rocket stage is placed, and otherwise on only
 * once the game reports that the recyclers are ready to leave. The off state turns the button
 * component and its tweener off, darkens the border and greys the icon.
 */
using Controller;
using Model;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;

namespace View.UiHelpers
{
    public class DisableAirRecyclerButton : MonoBehaviour
    {
        [SerializeField] private Image border;
        [SerializeField] private Image icon;

        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
        }

        /// <summary>
        /// The border and icon come from the building button, because this component is added in
        /// code.
        /// </summary>
        public void Init(BuildingButton buildingButton)
        {
            border = buildingButton.border;
            icon = buildingButton.icon;
        }

        private void Update()
        {
            // When an air recycler or rocket stage is found, the early return skips the readiness
            // check for this frame.
            if (_button.enabled)
            {
                if (GameController.Instance.GameState.specialBuildingsPlaced.Contains(Type.AirRecyclerStation) || AnyRocketStagePlaced())
                {
                    DisableButton();
                    return;
                }
            }

            // Checked every frame whatever the current state, so the button follows the readiness
            // result straight away.
            if (GameController.Instance.AreRecyclersReadyToLeave() && AllowForPrimaryBlockConditions())
            {
                EnableButton();
            }
            else
            {
                DisableButton();
            }
        }

        private bool AllowForPrimaryBlockConditions()
        {
            return !GameController.Instance.GameState.specialBuildingsPlaced.Contains(Type.AirRecyclerStation) && !AnyRocketStagePlaced();
        }
        
        /// <summary>
        /// Counts the rocket silo itself or any type reported as a rocket stage.
        /// </summary>
        private bool AnyRocketStagePlaced()
        {
            foreach (var specialBuilding in GameController.Instance.SpecialBuildingsPlaced)
            {
                if (specialBuilding == Type.RocketSilo || specialBuilding.IsRocketStage())
                {
                    return true;
                }
            }
            return false;
        }

        private void DisableButton()
        {
            _button.enabled = false;
            border.color = new Color(0.1f, 0.1f, 0.15f);
            icon.color = Color.grey;
            GetComponent<UiTweener>().enabled = false;
        }

        private void EnableButton()
        {
            _button.enabled = true;
            border.color = Color.white;
            icon.color = Color.white;
            GetComponent<UiTweener>().enabled = true;
        }
    }
}
