/*
 * Fills one row at Init: the biome icon, its colour, and a bar at count/maxCountReq, so 3 of 5
 * gives 0.6. The tick compares the campaign's stored count, not the count argument, and Init never
 * hides it again.
 */
using Framework;
using Global;
using Model;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Handlers;

namespace View.UiHelpers.SeedbankSatellitePanel
{
    public class SeedbankProbeInfoRow : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Image tick;
        [SerializeField] private Image fillBar;
        
        public void Init(Type type, int count, int maxCountReq)
        {
            if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.seedbankState.GetCountForBiome(type) >= maxCountReq)
            {
                tick.gameObject.SetActive(true);
            }

            icon.sprite = ScriptableObjectSingleton<Data.UiPrefabObjectsHolder>.Instance.GetSpriteForType(type);
            var colours = MonoSingleton<ColorHandler>.Instance.GetColorsForType(type);
            if (colours != null)
            {
                fillBar.color = colours.Value.fGColor;
            }

            fillBar.fillAmount = (float)count / maxCountReq;
        }
    }
}
