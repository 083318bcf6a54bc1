/*
 * Holds the player's loadout: three tier rows of slots plus four tag counters drawn as progress
 * circles. AddBuilding checks CanAddBuilding, places a copy of the pool button at the front of its
 * tier row while hiding one slot, and increments the counter for each tag the building carries.
 * ReleaseBuilding reverses those steps and tells the pool to restore its button. _occupiedIndex
 * and _loadedBuildings record what is placed, and CanAddBuilding reads both, which the pool also
 * uses to grey out buttons.
 */
using System.Collections.Generic;
using Data;
using DG.Tweening;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace WorldMap.UiHelpers
{

    public class LoadoutPanel : MonoSingleton<LoadoutPanel>
    {
        public BuildingPool buildingPool;
        [SerializeField] protected Transform[] tierParents;
        [SerializeField] protected Image placeholderImage;

        [SerializeField] private ProgressCircles powerCircles;
        [SerializeField] private ProgressCircles biomeCircles;
        [SerializeField] private ProgressCircles recyclingCircles;
        [SerializeField] private ProgressCircles utilityCircles;
        [SerializeField] private Button doneButton;
        [SerializeField] private Button playButton;
        [SerializeField] private Button clearButton;

        /// <summary>
        /// For each tier row, the sibling index of the last placed copy; -1 means the row is empty,
        /// and copies occupy indices 0 up to this value.
        /// </summary>
        private int[] _occupiedIndex;

        private List<BuildingData> _loadedBuildings;

        public override void Awake()
        {
            base.Awake();
            
            _occupiedIndex = new int[3];
            // Starting at -1 makes the first add land at index 0 and hide the row's last child.
            _occupiedIndex[0] = _occupiedIndex[1] = _occupiedIndex[2] = -1;

            _loadedBuildings = new List<BuildingData>();
        }

        private void Start()
        {
        }

        private bool CanAddBuilding(BuildingData buildingData)
        {
            // Returns -1 for data with no tier flag, which skips the row check below.
            var tierInt = GetBuildingTier(buildingData);

            if (_loadedBuildings.Contains(buildingData))
                return false;

            // A tier row is full when the slot the next add would hide already holds a placed copy.
            if (tierInt > 0)
            {
                var row = tierParents[tierInt - 1];
                // For a row of 6 slots: when empty, occupied is -1 and childCount 6, so child
                // 6+1-2 = 5 is a slot and the add is allowed. After six adds, occupied is 5 and
                // childCount 12, so child 5 is the sixth copy and the row is full. This relies on
                // slot children having no BuildingPoolItem.
                if (row.GetChild(row.childCount - _occupiedIndex[tierInt - 1] - 2).GetComponent<BuildingPoolItem>() != null)
                    return false;
            }

            if (buildingData.tags.HasFlag(BuildingData.Tags.Biodiversity))
            {
                // A counter blocks only when isLimit is set and maximumCircles is reached. Tags
                // are checked separately, so a building with two tags must fit under both limits.
                if (biomeCircles.isLimit
                    && biomeCircles.FilledCircles >= biomeCircles.maximumCircles)
                {
                    return false;
                }
            }

            if (buildingData.tags.HasFlag(BuildingData.Tags.Power))
            {
                if (powerCircles.isLimit
                    && powerCircles.FilledCircles >= powerCircles.maximumCircles)
                {
                    return false;
                }
            }

            if (buildingData.tags.HasFlag(BuildingData.Tags.Utility))
            {
                if (utilityCircles.isLimit
                    && utilityCircles.FilledCircles >= utilityCircles.maximumCircles)
                {
                    return false;
                }
            }

            if (buildingData.tags.HasFlag(BuildingData.Tags.Recycling))
            {
                if (recyclingCircles.isLimit
                    && recyclingCircles.FilledCircles >= recyclingCircles.maximumCircles)
                {
                    return false;
                }
            }

            return true;
        }

        public bool CanAddBuilding(BuildingPoolItem building)
        {
            return CanAddBuilding(building.buildingData);
        }

        public bool AddBuilding(BuildingPoolItem building)
        {
            var tierInt = GetBuildingTier(building.buildingData);

            if (!CanAddBuilding(building))
                return false;

            // On the first add with 6 slots, occupied goes from -1 to 0 and child 6-0-1 = 5 is
            // hidden. The next add hides child 7-1-1 = 5 again, which is now the fifth slot
            // because the first copy sits at index 0.
            _occupiedIndex[tierInt - 1]++;

            tierParents[tierInt - 1].GetChild(tierParents[tierInt - 1].childCount - _occupiedIndex[tierInt - 1] - 1).gameObject.SetActive(false);
            var placed = Instantiate(building, tierParents[tierInt - 1]);
            placed.transform.SetSiblingIndex(_occupiedIndex[tierInt - 1]);

            // Resets the hover outline and lock scale the copy may have inherited from the hovered
            // source button; eventData is never read.
            placed.OnPointerExit(null);
            placed.PlayFlashVisual();

            if (placed.buildingData.tags.HasFlag(BuildingData.Tags.Biodiversity))
            {
                biomeCircles.FilledCircles++;
            }

            if (placed.buildingData.tags.HasFlag(BuildingData.Tags.Power))
            {
                powerCircles.FilledCircles++;
            }

            if (placed.buildingData.tags.HasFlag(BuildingData.Tags.Utility))
            {
                utilityCircles.FilledCircles++;
            }

            if (placed.buildingData.tags.HasFlag(BuildingData.Tags.Recycling))
            {
                recyclingCircles.FilledCircles++;
            }

            _loadedBuildings.Add(building.buildingData);
            
            // Sort siblings
            var buildings = new List<BuildingPoolItem>(tierParents[tierInt - 1].GetComponentsInChildren<BuildingPoolItem>());
            buildings.Sort();

            for (var i = 0; i < buildings.Count; i++)
            {
                buildings[i].transform.SetSiblingIndex(i);
            }

            CheckLoadoutComplete();

            return true;
        }

        private void CheckLoadoutComplete()
        {
        }

        public void ReleaseBuilding(BuildingPoolItem building)
        {
            var tierInt = GetBuildingTier(building.buildingData);
            
            // Computed before the decrement, while the destroyed copy still counts as a child,
            // because Destroy takes effect later in the frame. With two copies in a 6-slot row,
            // childCount 8 and occupied 1 give child 6, the slot the second add hid.
            tierParents[tierInt - 1].GetChild(tierParents[tierInt - 1].childCount - _occupiedIndex[tierInt - 1] - 1).gameObject.SetActive(true);
            Destroy(building.gameObject);
            _occupiedIndex[tierInt - 1]--;
            
            if (_loadedBuildings.Contains(building.buildingData))
                _loadedBuildings.Remove(building.buildingData);

            if (building.buildingData.tags.HasFlag(BuildingData.Tags.Biodiversity))
            {
                biomeCircles.FilledCircles--;
            }

            if (building.buildingData.tags.HasFlag(BuildingData.Tags.Power))
            {
                powerCircles.FilledCircles--;
            }

            if (building.buildingData.tags.HasFlag(BuildingData.Tags.Utility))
            {
                utilityCircles.FilledCircles--;
            }

            if (building.buildingData.tags.HasFlag(BuildingData.Tags.Recycling))
            {
                recyclingCircles.FilledCircles--;
            }

            // The pool re-enables and flashes every button with this data and redraws the current
            // page.
            buildingPool.UnuseBuilding(building.buildingData);

            CheckLoadoutComplete();
        }

        private int GetBuildingTier(BuildingData buildingData)
        {
            if (buildingData.tags.HasFlag(BuildingData.Tags.Tier1))
                return 1;
            if (buildingData.tags.HasFlag(BuildingData.Tags.Tier2))
                return 2;
            if (buildingData.tags.HasFlag(BuildingData.Tags.Tier3))
                return 3;

            return -1;
        }

        public void Clear()
        {
            foreach (var building in GetComponentsInChildren<BuildingPoolItem>())
            {
                ReleaseBuilding(building);
            }

            CheckLoadoutComplete();
        }

        private void OnEnable()
        {
            transform.localScale = Vector3.one * 0.1f;
            transform.DOScale(Vector3.one, 0.15f).SetEase(Ease.OutBack);
        }

        public void LoadBuildingSet(Type[] buildingTypes)
        {
            // Replaces the loaded list with data matched by buildingType against the pool's
            // buttons and skips types with no match; rows, slots and counters are left unchanged.
            _loadedBuildings = new List<BuildingData>();
            foreach (var type in buildingTypes)
            {
                var building = GetBuildingDataFromType(type);
                if (building)
                    _loadedBuildings.Add(building);
            }
        }

        private BuildingData GetBuildingDataFromType(Type type)
        {
            foreach (var buildingButton in buildingPool.BuildingPoolItems)
            {
                if (buildingButton.buildingData.buildingType == type)
                    return buildingButton.buildingData;
            }

            return null;
        }
    }
}
