/*
 * Shows a mission's restoration progress on a handbook button and turns the enclosing Handbook to
 * that mission's page on request. UpdateButton reads the saved progress and shows a percentage
 * while it is between 0 and 1, and a stamp once it reaches 1. Pointer enter and exit show and hide
 * a hover image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Framework;
using Global;
using Model;
using Utils;
using Controller;

namespace View.HandbookPrototype
{
    public class HandbookMissionButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private TextMeshProUGUI progressText;
        [SerializeField]
        private Image stamp;
        [SerializeField]
        private Image hover;

        public Mission mission;

        private Handbook _handbook;

        public void UpdateButton()
        {
            float progress = CampaignStateManager.Instance.PlayerProfileState.metaProgressState.GetMissionCompletionData(mission, true).GetRestorationProgress();

            // Values at or below 0 show neither. The format rounds to whole percent: 0.374 shows
            // 37, and 0.996 shows 100 but still takes the percentage branch because it is below 1.
            if (progress > 0)
            {
                if (progress < 1)
                {
                    progressText.gameObject.SetActive(true);
                    // Turkish text puts the smaller percent sign before the number instead of
                    // after it.
                    if (!StringsController.Instance.IsTurkish)
                    {
                        progressText.text = string.Format("{0:0}<size=0.5em>%</size>", progress * 100f);
                    }
                    else
                    {
                        progressText.text = string.Format("<size=0.5em>%</size>{0:0}", progress * 100f);
                    }
                    
                    stamp.gameObject.SetActive(false);
                }
                else
                {
                    progressText.gameObject.SetActive(false);
                    stamp.gameObject.SetActive(true);
                }
            }
            else
            {
                progressText.gameObject.SetActive(false);
                stamp.gameObject.SetActive(false);
            }
        }

        public void TurnToMissionPage()
        {
            // The Handbook is looked up on first use and cached. Without one the call does
            // nothing, and no tier is highlighted either way.
            if (_handbook == null)
            {
                _handbook = GetComponentInParent<Handbook>();
            }

            if (_handbook != null)
            {
                _handbook.OpenToPage(mission);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hover.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hover.enabled = false;
        }
    }
}
