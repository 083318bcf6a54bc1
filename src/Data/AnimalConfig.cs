/*
 * Asset gathering one animal species' settings: prefabs, scale and herd ranges, the tile types it
 * may spawn on and walk over, spawn weighting and requirements, and its behaviour, animation and
 * audio settings.
 */
using Model;
using Sirenix.OdinInspector;
using UnityEngine;
using View.Animals;

namespace Data
{
    [CreateAssetMenu(fileName = "New Animal Behaviour", menuName = "Terra Nil/Animals/New Animal Config")]
    public class AnimalConfig : SerializedScriptableObject
    {
        public Sprite animalObservatoryIcon;
        public Sprite hiddenIcon;
        public Animal[] prefabs;

        public Framework.FloatRange scale;
        public Framework.IntRange herdSize;
        public int maxHerdsOnMap;
        
        [Space(10), Header("Tiles")] 
        public Type[] spawnableTypes;
        public Type[] walkableTypes;
        
        [Space(5), Header("Alternative Movement Mode"), Tooltip("Settings for alternative movement modes APART from flying (i.e. land animals that can swim)")]
        public bool hasAltmode;
        public BehaviourMode altmode;
        public Type[] altmodeWalkableTypes;

        [Space(10), Header("Spawning Parameters")]
        [Tooltip("When selecting animals to spawn, animals with a higher rarity weight will be prioritised")]
        public float rarityWeight;
        /// <summary>
        /// Checked through AnimalRequirements.EvaluateRequirements, which fails when the asset's
        /// list is null or empty.
        /// </summary>
        [Tooltip("The requirements for which tiles an animal lure must have within range for this animal to spawn")]
        public AnimalRequirements spawnRequirements;
        [Tooltip("Should this animal spawn to an InteractionSlot?")]
        public bool spawnsToInteractionSlot;
        public InteractionSlotTag spawnSlotTag;
        
        [Space(10), Header("Behaviours")]
        public AnimalBehaviourLists behaviourLists;
        public AnimalBehaviourSettings behaviourSettings;
        public AnimalBehaviourAnimationSheet animationSheet;
        
        [Space(10), Header("Audio")]
        public float idleSoundChance;
        public float secondsBetweenIdleSoundEval;

        /// <summary>
        /// Indexes the behaviourLists asset's dictionary directly, so a mode without a list throws
        /// KeyNotFoundException, and a null behaviourLists asset throws NullReferenceException.
        /// </summary>
        public AnimalBehaviourList GetBehaviourListForMode(BehaviourMode mode)
        {
            return behaviourLists.behaviourLists[mode];
        }
    }
}
