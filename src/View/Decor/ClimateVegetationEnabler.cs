/*
 * Waits for a named flag on the climate blackboard and then switches on decoration objects once.
 * Start polls EnableLoop every 0.33 seconds after a random delay of 0.33 to 3 seconds, and each
 * poll returns early while the flag is false or a building is selected. The first poll that gets
 * past both checks enables objects in one of three modes (a random group, groups matched to this
 * object's Y rotation, or the fixed toEnable list) and then stops the polling.
 */
using System;
using System.Collections.Generic;
using Controller;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;
using View.Decor;
using View.Handlers;
using View.Handlers.Selection;
using Random = UnityEngine.Random;

namespace View.Decor {
    public class ClimateVegetationEnabler : SerializedMonoBehaviour {
        
        [SerializeField]
        private string thresholdToWatch;

        [SerializeField]
        private GameObject[] toEnable;

        [SerializeField]
        private bool useRandomGroup;

        [SerializeField]
        private List<GameObjectGroup> groups;

        [SerializeField]
        private bool useSpecificYRotation = false;

        [SerializeField]
        private bool randomGroupInRotation;

        [SerializeField]
        private List<GameObjectGroupWithFloat> yRotGroups;

        [SerializeField]
        private bool mustBeAboveNum;
        [SerializeField]
        private float mustBeAbove;

        [SerializeField]
        private bool hasCondition;
        
        [OdinSerialize]
        private ClimateDecorConditions.ClimateDecorCondition condition;
        

        void Start() {
            InvokeRepeating(nameof(EnableLoop), Random.Range(0.33f,3), 0.33f);
        }

        void EnableLoop() {
            if (!MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.GetValue(thresholdToWatch)) return;

            if (MonoSingleton<SelectionHandler>.Instance && MonoSingleton<SelectionHandler>.Instance.CurrentlySelectedBuilding) {
                return;
            }

            if (useRandomGroup) {
                // Random.Range with ints excludes the upper bound, so each group has an equal
                // chance.
                GameObject[] rgo = groups[Random.Range(0, groups.Count)].toEnable;
                foreach (GameObject go in rgo) {
                    go.SetActive(true);
                }

            } else if (useSpecificYRotation) {
                foreach (GameObjectGroupWithFloat ygwf in yRotGroups) {
                    // eulerAngles reports Y between 0 and 360, so a group meant for a quarter turn
                    // to the left needs f of 270, not -90.
                    if (Mathf.Approximately(transform.rotation.eulerAngles.y, ygwf.f)) {
                        // Passes when mustBeAboveNum is off or Y is at least mustBeAbove, so a
                        // height exactly equal to mustBeAbove is accepted.
                        if (!mustBeAboveNum || !(transform.position.y < mustBeAbove)) {
                            if (!hasCondition || condition.CheckValidity(gameObject)) {
                                if (randomGroupInRotation) {
                                    ygwf.toEnable[Random.Range(0, ygwf.toEnable.Length)].SetActive(true);
                                } else {
                                    GameObject[] rgo = ygwf.toEnable;
                                    foreach (GameObject go in rgo) {
                                        go.SetActive(true);
                                    }
                                }
                            }
                        }
                    }
                }
                
            } else {
                // In this branch mustBeAbove is compared with the Y position, as in the rotation branch.
                if (!mustBeAboveNum || !(transform.position.y < mustBeAbove)) {
                    foreach (GameObject go in toEnable) {
                        go.SetActive(true);
                    }
                }
            }

            // Polling stops after the first pass through the modes even when no rotation group
            // matched or the height test failed, so nothing gets enabled later.
            CancelInvoke(nameof(EnableLoop));
        }

        [System.Serializable]
        struct GameObjectGroup {
            public GameObject[] toEnable;
        }

        [System.Serializable]
        struct GameObjectGroupWithFloat {
            public float f;
            public GameObject[] toEnable;
        }
    }
}
