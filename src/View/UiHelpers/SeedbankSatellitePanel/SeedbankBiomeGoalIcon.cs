/*
 * Shows radial progress for one biome type's seedbank count toward 100. Init sets the icon and
 * colours and empties the fill. Update then grows the fill at 0.5 per second toward count/100,
 * capped at 1, and plays the fill sound every frame it grows. For example, a count of 40 targets
 * 0.4, which the fill reaches in about 0.8 s.
 */
using DG.Tweening;
using Framework;
using Global;
using Model;
using SoundManager;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Handlers;

namespace View.UiHelpers.SeedbankSatellitePanel
{
    public class SeedbankBiomeGoalIcon : MonoBehaviour
    {
        [SerializeField] private Image fillImage;
        [SerializeField] private Image fillBackgroundImage;
        [SerializeField] private Image icon;
        [SerializeField] private Image tickIcon;

        private Type _type;

        public void Init(Type type)
        {
            _type = type;
            
            icon.sprite = ScriptableObjectSingleton<Data.UiPrefabObjectsHolder>.Instance.GetSpriteForType(type);
            var colours = MonoSingleton<ColorHandler>.Instance.GetColorsForType(type);
            // If no colours exist for the type, the images keep their existing colours.
            if (colours != null)
            {
                fillImage.color = colours.Value.fGColor;
                fillBackgroundImage.color = colours.Value.bGColor;
            }

            fillImage.fillAmount = 0;
            fillBackgroundImage.fillAmount = 1;
        }

        private void Update()
        {
            var targetValue = Mathf.Min(TargetFillValue(), 1f);
            if (fillImage.fillAmount < targetValue)
            {
                // The fill only rises and is not clamped, so it can pass the target by one frame's
                // step.
                fillImage.fillAmount += Time.deltaTime / 2f;
                ScriptableObjectSingleton<Data.AudioHolder>.Instance.radialFill.Play();
            }
            
            if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.seedbankState.GetCountForBiome(_type) >= 100
                && tickIcon.gameObject.activeInHierarchy == false)
            {
                tickIcon.gameObject.SetActive(true);
                ScriptableObjectSingleton<Data.AudioHolder>.Instance.radialFillComplete.Play();
            }
        }

        private float TargetFillValue()
        {
            return MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.seedbankState.GetCountForBiome(_type) / 100f;
        }
    }
}
