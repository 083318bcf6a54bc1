/*
 * A description asset that bundles four constraint objects and counts how many apply;
 * DescriptionsParams uses that count to prefer the candidate with the most constraints.
 * CountConstraints rebuilds the private list from the four fields on every call, counts each
 * constraint whose IncludeConstraint flag is set, then adds one for every entry in the model-type
 * and herd-type lists.
 */
using System.Collections.Generic;
using Photography.Descriptions.DescriptionConditions;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Photography.Descriptions
{
    [CreateAssetMenu(fileName = "Description", menuName = "Description/New Description Condition", order = 2)]
    public class DescriptionCondition : SerializedScriptableObject
    {
        [TextArea, Tooltip("This is what the condition actually is")]
        public string DescribeCondition;
        public string LocalisedKey;

        public MissionKeyConstraint MissionKey; 
        public MapTileConstraint PrimaryTileType;
        public ModelTypeConstraint ModelTypeConstraint;
        public AnimalHerdConstraint AnimalHerdConstraint;

        public int NumberOfConstraints { get; private set; }

        //List is used for condition matching but is not user facing, they can edit the individual conditions instead
        private List<ConditionConstraint> AllConditions = new List<ConditionConstraint>();
        
        /// <summary>
        /// Example: MissionKey and PrimaryTileType included, the other two not, two model types
        /// listed and a null herd list gives 2 + 2 = 4. A listed type adds to the count even when
        /// its constraint is not included.
        /// </summary>
        private void CountConstraints()
        {
            AllConditions = new List<ConditionConstraint>()
            {
                MissionKey, PrimaryTileType, ModelTypeConstraint, AnimalHerdConstraint
            };

            NumberOfConstraints = 0;
            foreach (var condition in AllConditions)
            {
                if (condition.IncludeConstraint)
                {
                    NumberOfConstraints += 1;
                }
            }

            if (ModelTypeConstraint.ModelType != null)
            {
                NumberOfConstraints += ModelTypeConstraint.ModelType.Count;
            }

            if (AnimalHerdConstraint.AnimalHerdType != null)
            {
                NumberOfConstraints += AnimalHerdConstraint.AnimalHerdType.Count;
            }
        }

    }
}
