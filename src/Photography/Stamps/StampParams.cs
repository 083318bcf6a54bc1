/*
 * An asset that lists stamp definitions and looks them up by UID through a dictionary built from
 * that list. The dictionary is rebuilt whenever the asset is enabled, or on the first lookup if it
 * is not ready yet. OnValidate logs editor warnings for stamps that would be invisible or have no
 * conditions set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Photography.Stamps
{
    [CreateAssetMenu(fileName = "Stamps", menuName = "Stamps/StampParams", order = 1)]
    public class StampParams : ScriptableObject
    {
        public List<StampCondition> StampConditions;

        public Dictionary<string, StampCondition> stampConditionDictionary;
        private bool stampsReady;
        
        public bool Ready => stampsReady;

        private void OnEnable()
        {
            BuildStampDictionary();
        }

        private void BuildStampDictionary()
        {
            if (stampConditionDictionary == null)
            {
                stampConditionDictionary = new Dictionary<string, StampCondition>();
            }
            // The dictionary is cleared rather than replaced, so the same instance is reused. Null
            // list entries are skipped.
            stampConditionDictionary.Clear();
           
            foreach (var stampCondition in StampConditions)
            {
                if(stampCondition == null) continue;
                // Dictionary.Add throws on a repeated key, so each stamp in the list needs a
                // distinct UID.
                stampConditionDictionary.Add(stampCondition.UID, stampCondition);
            }

            stampsReady = true;
        }

        public StampCondition FindStampCondition(string uid)
        {
            if (!stampsReady)
            {
                BuildStampDictionary();
            }
            
            // An unknown UID returns null rather than throwing.
            if (stampConditionDictionary.TryGetValue(uid, out var value))
            {
                return value;
            }
            
            return null;
        }
        
        void OnValidate()
        {
            if (StampConditions != null)
            {
                foreach (var detail in StampConditions)
                {
                    CheckStampValues(detail, detail != null ? detail.name : string.Empty);
                }
            }
        }

        private void CheckStampValues(StampCondition detail, string name)
        {
            if (detail == null)
            {
                return;
            }
            
            if (detail.StampColor.a == 0)
            {
                Debug.LogWarning("WARNING: A stamp " + name + " inside StampParams has a 0 alpha color value and will be invisible.");
            }
            // Only the building and animal lists are checked; a stamp with either list non-empty
            // passes.
            if (detail.Buildingtype.Count == 0 
                && detail.AnimalType.Count == 0)
            {
                Debug.LogWarning("WARNING: A stamp " + name + " inside StampParams has no conditions set for it");
            }
        }

    }
}
