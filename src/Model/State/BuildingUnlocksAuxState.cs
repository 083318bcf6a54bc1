using System;
using System.Collections.Generic;
using Model.Buildings.Tier1;
using Controller.Map;
using Framework;
using Model.Buildings;
using Model.Commands;
using UnityEngine;

namespace Model.State {
    [Serializable]
    public class BuildingUnlocksAuxState {
        // default storage for if you need to track the amount of times an ability used
        [NonSerialized]
        private Dictionary<Power, int> _abilityUseCounts;

        public bool isTrackingMoney;
        public int moneyCountLeft;
        
        public bool isTrackingRecycling;
        public int recyclingCountLeft;
        /// <summary>
        /// Type here is the game's tile type, not System.Type. Type.None is the default.
        /// </summary>
        public Type recycledTypeToTrack;

        public bool hasRemovedOneFullyEmptyDredger;

        #region GETTERS AND SETTERS

        public BuildingUnlocksAuxState() {
            isTrackingMoney = false;
            _abilityUseCounts = new Dictionary<Power, int>();
        }

        public void UseAbility(Power ability) {
            // just assume its nonused to make our lives easier interacting with climate arcs
            if (!_abilityUseCounts.ContainsKey(ability)) {
                // Unseen abilities start at 0 so the increment below gives 1 on first use.
                _abilityUseCounts[ability] = 0;
            }
            _abilityUseCounts[ability]++;
        }

        public int GetAbilityUseCount(Power ability) {
            if (_abilityUseCounts.ContainsKey(ability)) {
                return _abilityUseCounts[ability];
            }
            return 0;
        }
        
        public enum Tracked {
            MoneyEarned, TypeRecycled
        }


        /// <summary>
        /// A new call replaces the count left rather than adding to it.
        /// </summary>
        public void StartTracking(Tracked toTrack, int count, Type type = Type.None) {
            if (toTrack == Tracked.MoneyEarned) {
                isTrackingMoney = true;
                moneyCountLeft = count;
            } else if (toTrack == Tracked.TypeRecycled) {
                isTrackingRecycling = true;
                recyclingCountLeft = count;
                recycledTypeToTrack = type;
            }
        }

        /// <summary>
        /// Only the flag is cleared. The counts left keep their last value.
        /// </summary>
        public void StopTracking(Tracked toTrack, Type type = Type.None) {
            if (toTrack == Tracked.MoneyEarned) {
                isTrackingMoney = false;
            } else if (toTrack == Tracked.TypeRecycled) {
                isTrackingRecycling = false;
            }
        }

        /// <summary>
        /// This method doesn't actually update the BuildingUnlockState; it just updates the Tracked data within the BuildingUnlockAuxState. 
        /// We need this because the state will need to refresh its state with each command, so it's important for the BuildingUnlockState to basically persist its data to serialize first.
        /// Note: to call BuildingUnlockState.UpdateTrackedWithCommand, we need to make sure the BuildingUnlockState has a reference to its parent GameState.
        /// </summary>
        /// <param name="command">the command to update from</param>
        public void UpdateTrackedWithCommand(Command command) {
            // Money tracking takes precedence. While it is on, recycling is not counted even if it
            // is also tracked.
            if (isTrackingMoney) {
                if (command.currencyDelta > 0) {
                    // Only positive currency deltas count. Spending never adds back.
                    moneyCountLeft -= command.currencyDelta;
                }
            } else if (isTrackingRecycling) {
                if (command.building == null) {
                    // check if this command was a cancellation or recycling command, we look at the deltas for confirmation
                    foreach (Delta delta in command.deltas) {
                        if (delta.oldType == recycledTypeToTrack) {
                            // Each matching delta counts once, so one command removing three
                            // tracked tiles subtracts 3.
                            recyclingCountLeft -= 1;
                        }
                    }
                }
            }
        }

        //wacky inneficient workaround, okay to do cause this only happens once
        public void PreUpdateWithCommand(Command command) {
            if (command.building == null) {
                // check if this command was a cancellation or recycling command, we look at the deltas for confirmation
                foreach (Delta delta in command.deltas) {
                    if(delta.oldType == Type.UnderseaDredger) { 
                        // This must run before the command is applied, while the dredger is still
                        // on the map to be read.
                        Tile tile = MapController.Instance.MapState.GetTile(delta.x, delta.z);
                        UnderseaDredger dredger = MapController.Instance.MapState.GetBuildingAt(tile) as UnderseaDredger;
                        // A null dredger compares unequal to 0 and leaves the flag unset.
                        if(dredger?.GetRemainingDredgeCount() == 0) {
                            hasRemovedOneFullyEmptyDredger = true;
                        } 
                    }
                }
            }
        }
        
        /// <summary>
        /// The saved fields (money and recycling tracking, the dredger flag) are copied. Ability
        /// counts start fresh.
        /// </summary>
        public BuildingUnlocksAuxState GetCopyOfState() {
            return new BuildingUnlocksAuxState() {
                isTrackingMoney = this.isTrackingMoney,
                moneyCountLeft = this.moneyCountLeft,
                isTrackingRecycling = this.isTrackingRecycling,
                recyclingCountLeft = this.recyclingCountLeft,
                recycledTypeToTrack = this.recycledTypeToTrack,
                hasRemovedOneFullyEmptyDredger = this.hasRemovedOneFullyEmptyDredger
            };
        }
        #endregion
    }
}
