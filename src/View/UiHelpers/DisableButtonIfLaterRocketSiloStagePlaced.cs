/*
 * Keeps a rocket-silo-stage button on only while its stage is the next one to build. Each frame it
 * finds the furthest placed stage in the stage list, and the button is on only when its own
 * position in that list is one past it. The off state turns the button and its tweener off,
 * darkens the border and greys the icon.
 */
using Controller;
using Framework;
using Lib;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;

namespace View.UiHelpers
{
    public class DisableButtonIfLaterRocketSiloStagePlaced : MonoBehaviour
    {
        /// <summary>
        /// Ordered list of stages; the next stage to build comes after the furthest one placed.
        /// </summary>
        private readonly Model.Type[] _siloStages = new[] {Model.Type.RocketSilo};

        [SerializeField] private Model.Type myRocketSiloStage;
        [SerializeField] private Image border;
        [SerializeField] private Image icon;

        private Button _button;
        private int _currentApplicableIndex;
        private int _myIndex;

        private void Awake()
        {
            _button = GetComponent<Button>();
        }

        public void Init(BuildingButton buildingButton)
        {
            myRocketSiloStage = buildingButton.GetComponent<TypeComponent>().type;
            // The button's position in the stage list, compared each frame with the next position
            // to build.
            _myIndex = _siloStages.IndexOf(myRocketSiloStage);
            border = buildingButton.border;
            icon = buildingButton.icon;
        }

        private void Update()
        {
            RefreshCurrentIndex();
            if (_button.enabled)
            {
                if (_currentApplicableIndex != _myIndex)
                {
                    DisableButton();
                }
            }
            else
            {
                if (_currentApplicableIndex == _myIndex)
                {
                    EnableButton();
                }
            }
        }

        /// <summary>
        /// Starts at -1, so with no stage placed the next position is 0. Example: with only
        /// RocketSilo, which is at position 0, placed, the next position becomes 1, so a button at
        /// position 0 turns off.
        /// </summary>
        private void RefreshCurrentIndex()
        {
            int i = -1;
            foreach (var specialBuilding in GameController.Instance.SpecialBuildingsPlaced)
            {
                if (_siloStages.Contains(specialBuilding))
                {
                    if (_siloStages.IndexOf(specialBuilding) > i)
                    {
                        i = _siloStages.IndexOf(specialBuilding);
                    }
                }
            }

            _currentApplicableIndex = i + 1;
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
