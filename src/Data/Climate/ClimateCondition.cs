/*
 * Holds a set of climate thresholds that must all hold at once, plus the key and value it sets,
 * its reward and how it is shown. Evaluate checks each ClimateThreshold in list order against a
 * passed ClimateState and stops at the first failure. The two string methods join the thresholds'
 * text forms, one for the inspector and one for display.
 */
using System.Collections.Generic;
using Controller;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace Data.Climate
{
    [System.Serializable]
    public class ClimateCondition
    {
        public List<ClimateThreshold> requiredThresholds;
        public string keyWhenTrue;
        public bool valueToSet;
        public bool showOnInterface = true;
        [HideInInspector] public Sprite icon;
        public string effectStringKey;
        public int resourceRewardWhenCompleted;

        /// <summary>
        /// An empty requiredThresholds list passes. A Radioactivity threshold fails outright until
        /// the live game state from GameController reports radioactivity spawned, whatever the
        /// passed state holds.
        /// </summary>
        public bool Evaluate(Model.State.ClimateState climateState)
        {
            foreach (ClimateThreshold threshold in requiredThresholds)
            {
                if (threshold.parameter == ClimateParameter.Radioactivity)
                {
                    ClimateState liveClimateState = MonoSingleton<GameController>.Instance.GameState.climateState;
                    if (!liveClimateState.hasRadioactivitySpawned)
                    {
                        return false;
                    }
                }
                
                if (!threshold.Evaluate(climateState)) 
                    return false;
            }
            return true;
        }
        
        public string EvalInspectorName()
        {
            string thresholds = "";
            foreach (ClimateThreshold threshold in requiredThresholds)
            {
                thresholds += threshold.GetDebugStringForm() + " ";
            }
            // Each threshold adds its debug form plus a space, and key, value and reward frame
            // them, e.g. "Set X to True | ... | 10".
            return $"Set {keyWhenTrue} to {valueToSet} | {thresholds} | {resourceRewardWhenCompleted}" ;
        }

        public string GetConditionsString(Model.State.ClimateState climateState)
        {
            string thresholds = "";
            foreach (ClimateThreshold threshold in requiredThresholds)
            {
                thresholds += threshold.GetStringForm() + " " ;
            }

            return thresholds;
        }
    }
}
