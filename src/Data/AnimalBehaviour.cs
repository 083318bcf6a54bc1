/*
 * Asset that pairs a behaviour type with the ordered steps an animal runs for that behaviour.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using View.Animals;

namespace Data
{
    [CreateAssetMenu(fileName = "New Animal Behaviour", menuName = "Terra Nil/Animals/New Animal Behaviour")]
    public class AnimalBehaviour : SerializedScriptableObject
    {
        
        public BehaviourType type;


        /// <summary>
        /// Unity's serializer skips this list, and Odin's serializer stores it instead.
        /// </summary>
        [NonSerialized, OdinSerialize]
        public List<BehaviourStep> behaviourSteps;
    }
}
