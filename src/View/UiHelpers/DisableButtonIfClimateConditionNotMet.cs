/*
 * Added at runtime to buttons of buildings with climate effectiveness ranges, it checks the
 * current climate every frame for that building. It turns the button off while the result is
 * CantBuild and back on once it is anything else.
 */
using Controller;
using Data;
using Lib;
using Model.Buildings;
using Model.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;

namespace View.UiHelpers
{
    public class DisableButtonIfClimateConditionNotMet : MonoBehaviour
    {
        [SerializeField] private BuildingData data;
        [SerializeField] private string key;

        [SerializeField] private Image border, icon;
        
        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
        }

        /// <summary>
        /// Builds a fresh building of the button's type only to read its data for the climate
        /// checks.
        /// </summary>
        public void Init(BuildingButton buildingButton)
        {
            data = BuildingFactory.CreateBuilding(buildingButton.GetComponent<TypeComponent>().type).BuildingData;
            border = buildingButton.border;
            icon = buildingButton.icon;
        }

        private void Update()
        {
            // Only the change that matters is checked: an enabled button looks for CantBuild, and
            // a disabled one looks for any other result.
            if (_button.enabled)
            {
                var output = ClimateEffectivenessHelper.EvaluateCurrentClimate(data);
                if (output == Model.ClimateEffectivenessRange.CantBuild)
                {
                    _button.enabled = false;
                    border.color = new Color(0.1f, 0.1f, 0.15f);
                    icon.color = Color.grey;
                    GetComponent<UiTweener>().enabled = false;
                }
            }
            else
            {
                if (ClimateEffectivenessHelper.EvaluateCurrentClimate(data) != Model.ClimateEffectivenessRange.CantBuild)
                {
                    _button.enabled = true;
                    border.color = Color.white;
                    icon.color = Color.white;
                    GetComponent<UiTweener>().enabled = true;
                }
            }
        }
    }
}
