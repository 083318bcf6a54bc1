/*
 * Asset holding one behaviour list per movement mode, which AnimalConfig.GetBehaviourListForMode
 * reads by mode key.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using View.Animals;

namespace Data
{
    [CreateAssetMenu(fileName = "New Animal Behaviour List Holder", menuName = "Terra Nil/Animals/New Animal Behaviour List Holder")]
    public class AnimalBehaviourLists : SerializedScriptableObject
    {
        /// <summary>
        /// Odin serializes this dictionary, which Unity's serializer cannot store.
        /// </summary>
        [OdinSerialize]
        public Dictionary<BehaviourMode, AnimalBehaviourList> behaviourLists;
    }
}
