/*
 * Added at runtime to the rocket silo's building button, it turns the button off once the rocket
 * silo or any rocket stage is among the placed special buildings. It only checks while the button
 * is on, so nothing in this component turns it back on.
 */
using Controller;
using Model;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;

namespace View.UiHelpers
{
    public class DisableButtonIfAnyRocketStagePlaced : MonoBehaviour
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
            if (_button.enabled)
            {
                if (AnyRocketStagePlaced())
                {
                    DisableButton();
                }
            }
        }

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

        /// <summary>
        /// Turns off the button component and its tweener, darkens the border and greys the icon.
        /// </summary>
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
