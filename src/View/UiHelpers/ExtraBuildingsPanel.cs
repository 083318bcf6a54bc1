/*
 * A pop-out panel of extra building buttons whose visibility is driven by its UiTweener. Every
 * panel adds itself to a static set on Awake so other popups can reach all of them. Pointer enter
 * cancels a pending hide and pointer exit schedules one after 0.1 seconds, so the pointer can
 * cross to a neighbouring element that cancels it in time.
 */
using System.Collections.Generic;
using Data;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils.UiAnimation;
using View.Handlers;

namespace View.UiHelpers
{
    public class ExtraBuildingsPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public static HashSet<ExtraBuildingsPanel> ExtraBuildingsPanels;

        [SerializeField] private Transform buttonHolder;

        private UiTweener _uiTweener;

        private void Awake()
        {
            _uiTweener = GetComponent<UiTweener>();

            if (ExtraBuildingsPanels == null)
            {
                ExtraBuildingsPanels = new HashSet<ExtraBuildingsPanel>();
            }

            ExtraBuildingsPanels.Add(this);
        }

        public void Populate(UIHandler uiHandler, params Type[] buildingTypes)
        {
            foreach (Transform child in buttonHolder)
            {
                // Destroy takes effect at the end of the frame, so the old buttons still sit under
                // buttonHolder while the new ones are added.
                Destroy(child.gameObject);
            }

            foreach (var type in buildingTypes)
            {
                var buildingButton = Instantiate(
                    ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.buildingButtonPrefab,
                    buttonHolder);
                buildingButton.Init(type, uiHandler);
                // This is set after Init, so Init runs before the button is marked as belonging to
                // an extra panel.
                buildingButton.isExtraPanelButton = true;
            }
        }

        public void Show()
        {
            _uiTweener.Show();
        }

        public void Hide()
        {
            _uiTweener.Hide(false, false);
        }

        public bool IsHidden()
        {
            return _uiTweener.IsHidden;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _uiTweener.CancelHide();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _uiTweener.HideDelayed(0.1f);
        }
    }
}
