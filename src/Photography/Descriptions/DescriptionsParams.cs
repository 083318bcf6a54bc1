/*
 * Holds the list of description assets and, from a set of candidates, picks the one whose
 * NumberOfConstraints is highest. The list can be filled by loading every DescriptionCondition
 * found under a Resources folder.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Photography.Descriptions
{
    [CreateAssetMenu(fileName = "Description", menuName = "Description/Deascription Params", order = 1)]
    public class DescriptionsParams : SerializedScriptableObject
    {
        public List<DescriptionCondition> DescriptionConditions;
        private const string DescriptionsPath = "PhotoDescriptions/PhotoDescriptionConditions";
        
        private void AutoFullAllAvailableConditions()
        {
            // An empty result only logs a warning and keeps the existing list rather than clearing
            // it.
            var fileList =  Resources.LoadAll<DescriptionCondition>(DescriptionsPath).ToList();
            if (fileList.Count == 0)
            {
                Debug.LogWarning("[DescriptionsParams] Unable to auto populate list. Check path " + DescriptionsPath);
                return;
            }
            this.DescriptionConditions = fileList;
        }

        /// <summary>
        /// Expects a non-empty list, since the first entry is the starting choice. Example: counts
        /// 3, 5, 5 return the third entry, because the &gt;= comparison lets a later equal count
        /// replace the current pick.
        /// </summary>
        public DescriptionCondition GetDescriptionWithMostConditions(List<DescriptionCondition> possibleConditions)
        {
            var useCondition = possibleConditions[0];
            
            for (int i = 1; i < possibleConditions.Count; i++)
            {
                if (possibleConditions[i].NumberOfConstraints >= useCondition.NumberOfConstraints)
                {
                    useCondition = possibleConditions[i]; // If there's a tie, the thing added later will always win
                }
            }
            return useCondition;
        }
    }
}
