/*
 * Maps each movement mode and behaviour step to the animation reference an animal plays, and
 * checks that an asset holds every clip the animal's behaviours need. GetReference resolves idle
 * and the four turn steps to fixed slots of the mode's entry, and resolves every other step by its
 * step name. ValidateClips matches those other steps by runtime type instead. Validate walks the
 * idle, interaction and regular behaviour lists of an animal config for one mode, asks
 * ValidateClips about each step that has an animation, and stops at the first failure. Both
 * methods index references by mode, so a mode missing from the dictionary throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using View.Animals;

namespace Data
{
    [CreateAssetMenu(fileName = "New Animal Animation Reference Sheet", menuName = "Terra Nil/Animals/New Animal Animation Reference Sheet")]
    public class AnimalBehaviourAnimationSheet : SerializedScriptableObject
    {
        /// <summary>
        /// Selects which animal config GetReference reads. Unknown only logs a warning, and the
        /// lookup still runs with it.
        /// </summary>
        public Model.AnimalType animalType;
        
        [OdinSerialize]
        public Dictionary<BehaviourMode, BehaviourModeAnimationSheetEntry> references;
    
        public BehaviourAnimationReference GetReference(BehaviourMode mode, BehaviourStep step)
        {
            if (animalType == Model.AnimalType.Unknown)
            {
                Debug.LogWarning($"Animation sheet animal type was {animalType}. " +
                                 $"If you are having generator issues, this probably needs to be set to the correct animal");
            }

            // The config supplies the mode's idle behaviour, and the name of that behaviour's
            // first step also counts as idle below.
            AnimalConfig config = AnimalsPrefabHolder.Instance.animalConfigs[animalType];

            // A step counts as idle if it has the literal name Idle or shares the name of the
            // first step of the mode's idle behaviour, so that behaviour needs at least one step.
            if (step.GetNameForStep() == "Idle" || 
                step.GetNameForStep() == config.behaviourLists.behaviourLists[mode].idle.behaviourSteps[0].GetNameForStep())
                return references[mode].idle;
            
            if(step.GetNameForStep() == "TurnTowards")
                return references[mode].turn;

            if (step.GetNameForStep() == "TurnTowardsStationary")
                return references[mode].turnStationary;

            if (step.GetNameForStep() == "TurnTowardsStationary90")
                return references[mode].turnStationary90;

            if (step.GetNameForStep() == "TurnTowardsStationary180")
                return references[mode].turnStationary180;

            // Any other step is matched by name against animationList. Find returns the default
            // value when nothing matches, so no error is raised here.
            return references[mode].animationList.Find(x => x.step.GetNameForStep() == step.GetNameForStep());
        }

        public bool Validate(BehaviourMode mode, Model.AnimalType animalTypeType)
        {
            // The config comes from the animalTypeType argument, not from this sheet's animalType
            // field.
            AnimalBehaviourList behaviourList =  AnimalsPrefabHolder.Instance.animalConfigs[animalTypeType].GetBehaviourListForMode(mode)                         ;
            

            if (references[mode].idle == null)
                return false;
            if (references[mode].turn == null)
                return false;
            // Air mode needs only idle and turn. Every other mode also needs all three stationary
            // turns, each with exactly two clips.
            if (mode != BehaviourMode.Air && references[mode].turnStationary == null)
                return false;
            if (mode != BehaviourMode.Air && references[mode].turnStationary.clips.Count != 2)
                return false;
            if (mode != BehaviourMode.Air && references[mode].turnStationary90 == null)
                return false;
            if (mode != BehaviourMode.Air && references[mode].turnStationary90.clips.Count != 2)
                return false;
            if (mode != BehaviourMode.Air && references[mode].turnStationary180 == null)
                return false;
            if (mode != BehaviourMode.Air && references[mode].turnStationary180.clips.Count != 2)
                return false;
            
            // Only steps that report an animation are checked, and the first failing step ends the
            // walk with false.
            foreach (BehaviourStep step in behaviourList.idle.behaviourSteps)
            {
                if (step.HasAnimation() && !ValidateClips(mode, step))
                    return false;
            }
            
            foreach (AnimalBehaviour b in behaviourList.InteractionBehaviours)
            {
                foreach (BehaviourStep step in b.behaviourSteps)
                {
                    if (step.HasAnimation() && !ValidateClips(mode, step))
                        return false;
                }
            }

            foreach (BehaviourContainer b in behaviourList.behaviours)
            {
                foreach (BehaviourStep step in b.behaviour.behaviourSteps)
                {
                    if (step.HasAnimation() && !ValidateClips(mode, step))
                        return false;
                }
            }
            
            return true;
        }
        
        public bool ValidateClips(BehaviourMode mode, BehaviourStep step)
        {
            // Idle only needs its slot to be set, and its clip count is not limited.
            if (step.GetNameForStep() == "Idle")
            {
                if (references[mode].idle == null)
                    return false;
                _ = references[mode].idle.clips.Count;
                return true;
            }
            
            if (step.GetNameForStep() == "TurnTowards")
            {
                if (references[mode].turn == null)
                    return false;
                if (references[mode].turn.clips.Count != 2)
                    return false; 
                return true;
            }
            
            if (step.GetNameForStep() == "TurnTowardsStationary")
            {
                if (references[mode].turnStationary == null)
                    return false;
                if (references[mode].turnStationary.clips.Count != 2)
                    return false;
                return true;
            }
            
            if (step.GetNameForStep() == "TurnTowardsStationary90")
            {
                if (references[mode].turnStationary90 == null)
                    return false;
                if (references[mode].turnStationary90.clips.Count != 2)
                    return false;
                return true;
            }
            
            if (step.GetNameForStep() == "TurnTowardsStationary180")
            {
                if (references[mode].turnStationary180 == null)
                    return false;
                if (references[mode].turnStationary180.clips.Count != 2)
                    return false;
                return true;
            }

            // Steps other than idle and turns are matched here by runtime type, whereas
            // GetReference matches them by name. A step passes here only if an entry of the same
            // class exists.
            if (!references[mode].animationList.Any(r => r.step.GetType() == step.GetType()))
            {
                Debug.Log($"About to log an error for step {step.GetNameForStep()}");
                return false;
            }
            
            if(references[mode].animationList.Find(r => r.step.GetType() == step.GetType()).clips == null)
                return false;
            
            // A matched entry needs at least one clip, while turn slots need exactly two.
            if(references[mode].animationList.Find(r => r.step.GetType() == step.GetType()).clips.Count < 1)
                return false;

            return true;
        }
    
    }
}
