/*
 * Runs a paged grid of building buttons that feeds the loadout, showing eighteen buttons per page
 * with only the current page active. Clicking an available button passes it to
 * LoadoutPanel.AddBuilding, and when the loadout hands a building back, UnuseBuilding restores the
 * matching buttons. After each change, UpdatePillsAndBuildings recomputes the pill highlight,
 * which buttons are visible, their states and the prev/next buttons. Unlocking takes two steps:
 * UnlockBuilding stores the data and opens a confirmation box, and ConfirmUnlock later flashes the
 * matching button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using DG.Tweening;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace WorldMap.UiHelpers
{

    public class BuildingPool : MonoBehaviour
    {
        private const int BUILDING_PER_PAGE = 18;

        [SerializeField] protected Transform buildingDataParent;
        [SerializeField] protected BuildingPoolItem buildingItem;
        [SerializeField] protected FilterButton[] filterButtons;
        [SerializeField] protected Transform pagePillParent;
        [SerializeField] protected BuildingPoolPagePill pagePillPrefab;
        [SerializeField] protected Button nextButton;
        [SerializeField] protected Button prevButton;
        [SerializeField] protected Button clearButton;
        [SerializeField] protected LoadoutPanel loadoutPanel;
        [SerializeField] protected InfoPanel infoPanel;
        [SerializeField] protected Image selection;
        [SerializeField] protected ConfirmationBox confirmation;

        /// <summary>
        /// All managed buttons in page order, so index i belongs to page i / 18. These lists are
        /// created in Awake, and every other method assumes Awake has run.
        /// </summary>
        private List<BuildingPoolItem> _buildingPoolItems;
        private int _currentPage;
        /// <summary>
        /// One pill per page, matched by list index, which SetPageFromPill uses directly as the
        /// page number.
        /// </summary>
        private List<BuildingPoolPagePill> _pagePills;

        private BuildingData _selectedItemForUnlock;

        public List<BuildingPoolItem> BuildingPoolItems => _buildingPoolItems;

        private void Awake()
        {
            _buildingPoolItems = new List<BuildingPoolItem>();
            _pagePills = new List<BuildingPoolPagePill>();

            selection.enabled = false;
        }

        private void OnEnable()
        {
            transform.localScale = Vector3.one * 0.1f;
            transform.DOScale(Vector3.one, 0.15f).SetEase(Ease.OutBack);

            RefreshData();
        }

        private void OnDisable()
        {
            infoPanel.gameObject.SetActive(false);
        }

        public void ClearFilters()
        {
            // SetToggle changes only each button's flag and look, so clearing any number of
            // filters triggers just the one RefreshData below.
            foreach (var filter in filterButtons)
            {
                filter.SetToggle(false);
            }
            
            RefreshData();
        }

        public void ReleaseBuilding(BuildingPoolItem building)
        {
            // The page is redrawn even when the add is refused, because an accepted add can fill a
            // tier row or a tag limit and so disable other buttons as well.
            if(loadoutPanel.AddBuilding(building))
            {
                building.SetState(BuildingPoolItem.ButtonState.Disabled);
            }

            UpdatePillsAndBuildings();
        }

        public void UnuseBuilding(BuildingData building)
        {
            // Every button with matching data is restored and flashed, whereas FlashButtonForData
            // stops at the first match.
            foreach (var button in _buildingPoolItems)
            {
                if (button.buildingData == building)
                {
                    button.SetState(BuildingPoolItem.ButtonState.Unlocked);
                    button.PlayFlashVisual();
                }
            }

            UpdatePillsAndBuildings();
        }

        public void RefreshData(FilterButton clickedButton = null)
        {
        }

        public void ShowInfoPanel(BuildingPoolItem item)
        {
            selection.enabled = true;
            // Uses the item's world position, so the highlight lands correctly for buttons in the
            // pool and for copies in the loadout rows.
            selection.transform.position = item.transform.position;
            infoPanel.gameObject.SetActive(true);
        }

        public void Unselect()
        {
            selection.enabled = false;
            infoPanel.gameObject.SetActive(false);
        }

        public void PrevPage()
        {
            SetPage(_currentPage - 1);
        }

        public void NextPage()
        {
            SetPage(_currentPage + 1);
        }

        private void SetPage(int newPage)
        {
            // For example, 40 buttons give ceil(40 / 18) = 3 pages, so the page stays between 0
            // and 2 and NextPage on page 2 leaves it there.
            _currentPage = Mathf.Clamp(newPage, 0, Mathf.CeilToInt(_buildingPoolItems.Count / (float)BUILDING_PER_PAGE) - 1);

            UpdatePillsAndBuildings();
        }

        public void ConfirmUnlock()
        {
            RefreshData();

            // PlayFlashVisual also sets the matching button to Unlocked.
            FlashButtonForData(_selectedItemForUnlock);
        }

        private void FlashButtonForData(BuildingData buildingData)
        {
            // If they purchased from the building pool button, flash it
            foreach (var button in _buildingPoolItems)
            {
                if (button.buildingData == buildingData)
                {
                    button.PlayFlashVisual();
                    break;
                }
            }
        }

        public void UnlockBuilding(BuildingData building)
        {
            // Stored before the box opens so that ConfirmUnlock knows which building the answer
            // applies to.
            _selectedItemForUnlock = building;

            confirmation.Show();
        }

        public void SetPageFromPill(BuildingPoolPagePill pill)
        {
            var index = _pagePills.IndexOf(pill);
            if(index >= 0)
            {
                SetPage(index);
            }
        }

        private void UpdatePillsAndBuildings()
        {
            var maxPages = Mathf.CeilToInt(_buildingPoolItems.Count / (float)BUILDING_PER_PAGE);
            
            // Setup page pills
            for (var i = 0; i < _pagePills.Count; i++)
            {
                var pagePill = _pagePills[i];
                pagePill.SetSelected(i == _currentPage);
            }
            
            // Setup buildings buttons
            for (var i = 0; i < _buildingPoolItems.Count; i++)
            {
                var poolItem = _buildingPoolItems[i];

                // Page p shows indices p*18 through p*18+17 (page 1 shows buttons 18 to 35) and
                // deactivates every other button.
                poolItem.gameObject.SetActive(i >= _currentPage * BUILDING_PER_PAGE && i < (_currentPage + 1) * BUILDING_PER_PAGE);
                
                // Don't display as disabled if the building is locked
                if(poolItem.gameObject.activeSelf && poolItem.State != BuildingPoolItem.ButtonState.Locked)
                    poolItem.SetState(loadoutPanel.CanAddBuilding(poolItem) ? BuildingPoolItem.ButtonState.Unlocked : BuildingPoolItem.ButtonState.Disabled);
            }
            
            // Setup prev and next
            prevButton.interactable = _currentPage > 0;
            nextButton.interactable = (_currentPage < maxPages - 1);

            // Both buttons need a MakeTransparentIfButtonDisabled component, and CheckButton runs
            // after interactable is set so the look follows the new value.
            prevButton.GetComponent<MakeTransparentIfButtonDisabled>().CheckButton();
            nextButton.GetComponent<MakeTransparentIfButtonDisabled>().CheckButton();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
