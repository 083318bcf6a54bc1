/*
 * Shows a handbook hint once per building type after the player has placed enough of it.
 * UpdateBuildingPlacementCount counts placements made outside the tutorials. TryShowHintMessage
 * shows a non-blocking message only when all of these hold: the cooldown has expired, the count is
 * high enough, hints are enabled or forced for preset 1, any required building exists, and the
 * profile has not recorded the hint. TriggerOnDeselect removes an open message after 5 seconds.
 * Counts live only in memory, while the shown state is saved in the player profile.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Framework;
using Global;
using Model;
using Model.Buildings;
using UnityEngine;
using Utils;
using View.UiHelpers.Panels;

namespace View.Handlers
{
    public class HintHandler : MonoSingleton<HintHandler>
    {
        /// <summary>
        /// Placement count per building type. Either public method adds a zero entry the first time
        /// it sees a type.
        /// </summary>
        private Dictionary<Type, int> _placementCount;

        private FlexibleTextDialog _hintMessage;

        /// <summary>
        /// Hint cooldown in seconds. It starts at 0, so the first hint can show at once; Update
        /// keeps lowering it below zero.
        /// </summary>
        private float _hintTimer;
        private const float HintInterval = 15f;

        public override void Awake()
        {
            base.Awake();
            _placementCount = new Dictionary<Type, int>();
            _hintTimer = 0;
        }

        private void Update()
        {
            _hintTimer -= Time.deltaTime;
        }

        public void UpdateBuildingPlacementCount(Type placedBuilding)
        {
            if (!_placementCount.ContainsKey(placedBuilding))
                _placementCount[placedBuilding] = 0;
            // The entry is created before the tutorial checks, so later lookups never miss. During
            // a tutorial only the increment is skipped.
            if (TutorialController.Instance.TutorialInProgress) return;
            if (TutorialControllerAnimals.AnimalTutorialInProgress) return;
            if (TutorialControllerClimate.ClimateTutorialInProgress) return;
            _placementCount[placedBuilding]++;
        }

        public void TryShowHintMessage(Type placedBuilding)
        {
            if (!_placementCount.ContainsKey(placedBuilding))
                _placementCount[placedBuilding] = 0;
            if (_hintTimer <= 0 && PlacementCountCorrectForType(placedBuilding) && ShouldShowHintForType(placedBuilding) &&
                !HasShownHintForType(placedBuilding))
            {
                // The hint is marked shown and the cooldown restarts even when no hint string
                // exists, so such types also use up the 15 seconds. A hint at time t blocks any
                // other until t + 15.
                _hintTimer = HintInterval;
                CampaignStateManager.Instance.PlayerProfileState.MarkAsHintDisplayed(placedBuilding);
                CampaignStateManager.Instance.SaveCurrentPlayerProfile();

                if (StringsController.Instance.ContainsKey($"Building.{placedBuilding}.HandbookHint"))
                {
                    _hintMessage = MessageHandler.Instance.ShowMessageNonBlocking("Ui.MenuContent.HintTitle",
                        $"Building.{placedBuilding}.HandbookHint");
                }
            }
        }

        public void TriggerOnDeselect()
        {
            if (_hintMessage)
            {
                _hintMessage.RemoveAfter(5f);
                _hintMessage = null;
            }
        }

        private bool PlacementCountCorrectForType(Type type)
        {
            // Creates a building through the factory only to read its BuildingData. A negative
            // threshold falls back to 2. A threshold of 3 passes from the third counted placement
            // onward.
            BuildingData data = BuildingFactory.CreateBuilding(type).BuildingData;
            if (data.countToPlaceBeforeShowHint < 0)
                return _placementCount[type] >= 2;
            return _placementCount[type] >= data.countToPlaceBeforeShowHint;
        }

        private bool ShouldShowHintForType(Type type)
        {
            BuildingData data = BuildingFactory.CreateBuilding(type).BuildingData;
            
            // Hints show when they are enabled in the profile, or when the building forces them
            // and the difficulty preset index is 1.
            var show = CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableHints
                || (data.forceShowHintOnNormalDifficulty && CampaignStateManager.Instance.PlayerProfileState.difficultyState.presetIndex == 1);
            
            // Type.None means no other building is required; otherwise the hint waits until the
            // mission has that building.
            if (show && data.showHintRequiresOtherBuilding != global::Model.Type.None)
            {
                if (!CampaignStateManager.Instance.GameState.MissionData.HasBuilding(data.showHintRequiresOtherBuilding))
                {
                    show = false;
                }
            }
            
            return show;
        }

        private bool HasShownHintForType(Type type)
        {
            return CampaignStateManager.Instance.PlayerProfileState.HasShownHintFor(type);
        }
    }
}
