using System.Collections.Generic;
using UnityEngine;
using System; 
using Controller;
using Data;
using Model.Buildings.Tier3;
using Model.Commands;
using QFSW.QC;

namespace Model.State {
    [Serializable]
    public class ClimateState {
        
        [NonSerialized] private MissionData _mission;
        
        [SerializeField] private ClimateBlackboard climateBlackboard;
        public ClimateMapDataState mapData;
        /// <summary>
        /// Values are internal, from 0 to 1000. They are not saved directly and go through
        /// climateParameterSaveStates instead.
        /// </summary>
        [NonSerialized] public Dictionary<ClimateParameter, float> ClimateParameters;
        public bool hasPlayedEarthquake;
        public bool hasRadioactivitySpawned;
        public bool hasPlayedRisingLake;
        public bool hasReplacedLakeFloor;

        // Time in seconds until the next "climate cycle" occurs
        private float _weatherCycleTimer = 0f;
        // How long it takes in seconds for the climate "cycle" to complete
        private float _totalCycleTime = 300f; // 5 minutes
        
        // how climate meters are serialized - a bit more cumbersome but still workable.
        [SerializeField] private float weatherTimerSerialized;
        [SerializeField] public List<ClimateParameterSaveState> climateParameterSaveStates;
        
        public bool IsClimateRestored => ClimateBlackboard.GetValue("WeatherRestored");
        
        public ClimateBlackboard ClimateBlackboard => climateBlackboard;
        public ClimateMapDataState MapData => mapData;
        public float WeatherCycleTimer => _weatherCycleTimer;
        public float TotalCycleTime => _totalCycleTime;

        
        public ClimateState() { }

        public ClimateState(MissionData missionData) {
            _mission = missionData;
            InitClimateComponents();
            climateBlackboard = new ClimateBlackboard();
            mapData = new ClimateMapDataState(missionData);
        }

        private void InitClimateComponents() {
            if (_mission == null) {
                Debug.LogError("Tried to init climate state for null mission");
                return;
            }
            ClimateParameters = new Dictionary<ClimateParameter, float>();
            foreach (ClimateParameterStartingState startingState in _mission.climateData.parametersPresent) {
                // Starting values are given in display units and converted to the 0 to 1000 scale.
                // For display min -50 and max 50, a start of 10 stores 600.
                ClimateParameters.Add(startingState.parameter, ConvertValue1To1000Range(startingState.startingVal, startingState.parameter));
            }
        }

        public ClimateState GetCopyOfState() {
            // No condition re-evaluation happens, and the blackboard copy skips the saved list.
            // Save is needed before serializing.
            return new ClimateState() {
                ClimateParameters = new Dictionary<ClimateParameter, float>(this.ClimateParameters),
                _mission = this._mission,
                climateBlackboard = this.climateBlackboard.GetCopy(),
                mapData = this.mapData.GetCopy(),
                hasPlayedEarthquake = this.hasPlayedEarthquake,
                hasRadioactivitySpawned = this.hasRadioactivitySpawned,
                hasPlayedRisingLake = this.hasPlayedRisingLake,
                hasReplacedLakeFloor = this.hasReplacedLakeFloor
                // we don't save the timer; that way, refreshing from a save starts at 0 again.
            };
        }

        public void RefreshClimateParameters(GameState gameState) {

            if (ClimateParameters.ContainsKey(ClimateParameter.Toxicity)) {
                int wastelandCount = gameState.mapState.CountOfType(Type.Wasteland)
                                   + gameState.mapState.CountOfType(Type.DirtyOcean)
                                   + gameState.mapState.CountOfType(Type.DirtySnow);
                // Toxicity is the polluted share of all tiles scaled to 1000. 50 bad tiles of 400
                // gives 125.
                int totalTiles = gameState.mapState.size * gameState.mapState.size;
                SetClimateParameter(ClimateParameter.Toxicity, Mathf.RoundToInt((float) wastelandCount / totalTiles * 1000), false);
            }
            
            if (ClimateParameters.ContainsKey(ClimateParameter.Radioactivity)) {
                int radCount = gameState.mapState.RadCount;
                // Min of 24 rads (representing unpolluted background rads), max of 999
                SetClimateParameter(ClimateParameter.Radioactivity, 24 + (radCount * 0.75f), false);
            }
        }

        public void SetClimateParameter(ClimateParameter climateParameter, float newValue, bool isDeserializing) {
            if (ClimateParameters.ContainsKey(climateParameter)) {
                // Parameters the mission does not have are ignored silently.
                ClimateParameters[climateParameter] = Mathf.Clamp(newValue, 0, 1000);
                
                // While loading, thresholds are not re-run, so the blackboard's saved values and
                // payouts are not set twice.
                if (!isDeserializing) {
                    // evaluate climate thresholds with the new climate state
                    ReevaluateClimateThresholdConditions();
                }
            }
        }

        public void ChangeClimate(ClimateImpact climateImpact) {
            if (climateImpact.climateImpacts == null) {
                return;
            }
            foreach (ClimateImpact.ClimatePair climatePair in climateImpact.climateImpacts) {
                ChangeClimateParameter(climatePair.climateParameter, climatePair.f);
            }
        }

        public void ChangeClimateParameter(ClimateParameter climateParameter, float delta) {
            // This relies on the implicit bool conversion of the scriptable-object reference,
            // which is false for null or destroyed ones.
            if (!climateParameter) {
                Debug.LogError($"Could not find climate parameter {climateParameter}");
                return;
            }
            
            if (ClimateParameters.ContainsKey(climateParameter)) {
                ClimateParameters[climateParameter] = Mathf.Clamp(ClimateParameters[climateParameter] + delta, 0, 1000);
                // evaluate climate thresholds with the new climate state
                ReevaluateClimateThresholdConditions();
            }
        }
        
        /// <summary>
        /// utility to convert our representation of values (800-1000) back into engineer values/ what the player sees on screen.
        /// For example, earth's temperature today is 15 degrees, but our internal value is ~600.
        /// The situation is reversed for Polar: Temperature is currently -15 degrees, but our internal value is ~250;
        /// so we have to invert back to what the player sees on screen. 
        /// </summary>
        /// <param name="value">the 1000 range value we should invert to our current climate state normalization </param>
        /// <param name="parameter">the scriptable object to find min/max bounds</param>
        /// <returns></returns>
        public int ConvertValue1To1000Range(float value, ClimateParameter parameter) {
            float parameterRange = parameter.maxDisplayValue - parameter.minDisplayValue;
            // This is the inverse of GetPlayerFacingValue, and it is not clamped. A value outside
            // the display range gives a result below 0 or above 1000.
            return Mathf.RoundToInt((value - parameter.minDisplayValue) / parameterRange * 1000);
        }

        /// <summary>
        /// Can be used to check if we are tracking a specific climate param. Such as "oxygen"
        /// </summary>
        /// <param name="climateParameter">string of climate param we are checking for</param>
        /// <returns></returns>
        public bool HasClimateParameter(ClimateParameter climateParameter) {
            return ClimateParameters.ContainsKey(climateParameter);
        }

        private void ReevaluateClimateThresholdConditions() {
            // Conditions only ever set their key and are never reset here, so a key stays as set
            // after the condition stops holding.
            foreach (Data.Climate.ClimateCondition condition in _mission.climateData.climateConditions) {
                if (condition.Evaluate(this)) {
                    climateBlackboard.SetValue(condition.keyWhenTrue, condition.valueToSet);
                    // figure out if a command should be put in to pay out
                    if (condition.resourceRewardWhenCompleted > 0) {
                        // This queues each key for payout once until it is recorded as paid. It
                        // may be queued again while unpaid, so duplicates are possible.
                        if (!climateBlackboard.paidOutThresholds.Contains(condition.keyWhenTrue)) {
                            climateBlackboard.toPayOut.Add(condition.keyWhenTrue);
                        }
                    }
                    
                }
            }
        }

        public int GetPlayerFacingValue(ClimateParameter climateParameter) {
            // Internal 600 with display -50..50 gives 0.6 * 100 - 50 = 10.
            return Mathf.RoundToInt((ClimateParameters[climateParameter] / 1000f) * (climateParameter.maxDisplayValue-climateParameter.minDisplayValue) + climateParameter.minDisplayValue);
        }

        public string GetDisplayValue(ClimateParameter climateParameter) {
            return (Mathf.RoundToInt((ClimateParameters[climateParameter] / 1000f) * (climateParameter.maxDisplayValue-climateParameter.minDisplayValue) + climateParameter.minDisplayValue) + climateParameter.unit);
        }
        
        public float GetNormalizedValue(ClimateParameter climateParameter) {
            return (ClimateParameters[climateParameter]  / 1000f);
        }

        public string GetDisplayValue(ClimateParameter climateParameter, int value) {
            return (Mathf.RoundToInt((value / 1000f) * (climateParameter.maxDisplayValue - climateParameter.minDisplayValue) + climateParameter.minDisplayValue) + climateParameter.unit);
        }

        public string GetDeltaDisplayValue(ClimateParameter climateParameter, float value) {
            // This gives only the span without the offset, so a delta of 100 on a 100-wide range
            // shows "+10". Zero shows "0".
            return (Mathf.RoundToInt((value / 1000f) * (climateParameter.maxDisplayValue - climateParameter.minDisplayValue)).ToString("+#;-#;0") + climateParameter.unit);
        }

        // This function is used for the "cycle" where the weather updates every so often, rather than every tile change.
        // Diminishing Earth Science and the building requirements are done elsewhere (probably)
        public void IncrementWeatherCycleTimer(float amount) {
            _weatherCycleTimer += amount;
            
            // The timer wraps to 0 rather than carrying the remainder, so the overshoot is lost.
            if (_weatherCycleTimer > _totalCycleTime) {
                _weatherCycleTimer = 0;
            }
        }

        public void Serialize() {
            weatherTimerSerialized = _weatherCycleTimer;
            climateBlackboard.Save();
            // also save climate parameters + their values out.
            climateParameterSaveStates = new List<ClimateParameterSaveState>();
            foreach (KeyValuePair<ClimateParameter, float> keyValuePair in ClimateParameters) {
                climateParameterSaveStates.Add(new ClimateParameterSaveState() {
                    paramName = keyValuePair.Key.name,
                    value = keyValuePair.Value
                });
            }
        }

        public void Deserialize(MissionData missionData) {
            _mission = missionData;
            InitClimateComponents();
            foreach (var climateParameterSaveState in climateParameterSaveStates) {
                // Saved values are matched by asset name, so renaming a ClimateParameter asset
                // breaks old saves.
                SetClimateParameter((ClimateParameter) Framework.ScriptableEnum.GetValue(typeof(ClimateParameter), climateParameterSaveState.paramName), climateParameterSaveState.value, true);
            }
            // The blackboard is rebuilt from its saved list after the parameters, since the
            // thresholds were not re-run during loading.
            climateBlackboard.Load();
            // restore the climate timer as well.
            _weatherCycleTimer = weatherTimerSerialized;
        }
    }

    [Serializable]
    public struct ClimateParameterStartingState {
        public ClimateParameter parameter;
        public int startingVal;

        // HACK: this type of structure really isn't conducive to validation, but its kinda the only way w/o developing a tons of complexity
        private bool Validate() {
            if (parameter == null) {
                return false;
            }

            // Bounds are inclusive, in display units rather than the internal 0 to 1000 range.
            return startingVal >= parameter.minDisplayValue && startingVal <= parameter.maxDisplayValue;
        }
    }

    [Serializable]
    public class ClimateBlackboard {
        
        // we serialize the blackboard as a list, and manually construct the dictionary off the list.
        // unfortunately, we can't serialize class key's, example: Dictionary<Building, bool>.
        [SerializeField] private List<ClimateBlackboardValue> blackboardValuesSerialized;
        /// <summary>
        /// This dictionary is what is queried. The list above is only filled by Save and read by
        /// Load.
        /// </summary>
        [NonSerialized] private Dictionary<string, bool> _lookupDict; 

        // this is the key that we have paid out for
        // it will be a little spotty for now; players who load their saves before this change will need to rewatch all the completion messages for thresholds
        // this makes relevant the places where SetValue is called. we need to make sure to replace these with method calls that behave correctly.
        [SerializeField] public List<string> paidOutThresholds;
        [SerializeField] public List<string> toPayOut;

        public ClimateBlackboard() {
            _lookupDict = new Dictionary<string, bool>();
            toPayOut = new List<string>();
            paidOutThresholds = new List<string>();
        }

        public ClimateBlackboard GetCopy() {
            return new ClimateBlackboard() {
                _lookupDict = new Dictionary<string, bool>(this._lookupDict),
                toPayOut = new List<string>(this.toPayOut),
                paidOutThresholds = new List<string>(this.paidOutThresholds)
            };
            
        }

        /// <summary>
        /// Saves the dictionary into list format for serialization.
        /// </summary>
        public void Save() {
            blackboardValuesSerialized = new List<ClimateBlackboardValue>();
            foreach (KeyValuePair<string,bool> keyValuePair in _lookupDict) {
                blackboardValuesSerialized.Add(new ClimateBlackboardValue() {
                key = keyValuePair.Key, value = keyValuePair.Value
                });
            }
        }

        /// <summary>
        /// Loads the dictionary into a list for us to query on.
        /// </summary>
        public void Load() {
            _lookupDict = new Dictionary<string, bool>();
            if (blackboardValuesSerialized == null) {
                blackboardValuesSerialized = new List<ClimateBlackboardValue>();
            }
            foreach (ClimateBlackboardValue blackboardValue in blackboardValuesSerialized) {
                // If a key appears twice, the later entry wins.
                _lookupDict[blackboardValue.key] = blackboardValue.value;
            }
        }

        /// <summary>
        /// When we receive the event to set a value on the blackboard, we do so here.
        /// Later go through the blackboard entries and try to make climate units to reach the state needed.
        /// (I made the takeaways 1) we should make the blackboard have some public methods to query easily
        /// and set easily - maybe a wrapper around dict.
        /// 2) we will have to refactor the model state load/save code to take these calls to set things into account
        /// </summary>
        /// <param name="key">the key to set in the Dictionary</param>
        /// <param name="value">the value for the key. </param>
        public void SetValue(string key, bool value) {
            _lookupDict[key] = value;
        }

        public bool GetValue(string key) {
            // Missing keys read as false.
            return _lookupDict.ContainsKey(key) && _lookupDict[key];
        }

        [Serializable]
        public struct ClimateBlackboardValue {
            public string key;
            public bool value;
        }
    }
}
