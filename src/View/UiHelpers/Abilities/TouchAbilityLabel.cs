/*
 * Builds an ability from a power aimed at a building and shows its cost and description in one
 * text label. Show activates the label and Hide deactivates it.
 */
using Controller;
using Global;
using Model.Abilities;
using TMPro;
using UnityEngine;
using Utils;
using View.Buildings;

namespace View.UiHelpers.Abilities
{
    public class TouchAbilityLabel : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI descriptionText;

        public Ability Ability => _ability;
        
        Ability _ability;

        StringsController stringsController;

        void Awake()
        {
            stringsController = MonoSingleton<StringsController>.Instance;
        }

        public void Show(ViewBuilding targetBuilding, Model.Power power)
        {
            // The ability is rebuilt on every Show, so Ability always holds the most recent power
            // and target.
            _ability = AbilityFactory.CreateAbility(power, targetBuilding);
            
            string costText = $"<sprite name=resourcesTextSprite>{_ability.Data.Cost}";
            if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.
                    difficultyState.enableZenMode) {
                // In zen mode the cost is blanked, but the newline below is kept, so the
                // description starts on the second line.
                costText = "";
            }
            descriptionText.text = $"{costText}\n{_ability.GetDescription()}";
            // SetUpFont hands back the component to use, so the field is reassigned.
            descriptionText = stringsController.SetUpFont(descriptionText, true);

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
