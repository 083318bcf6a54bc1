/*
 * Runs an idle step for a flying animal: planning asks the herd for an air path straight ahead of
 * the animal, the step ends once its timer passes duration (or the minimum idle time when duration
 * is 0), and each update steers toward the next target position. It also reports itself as a valid
 * default idle.
 */
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals
{
    public class AirIdleStep : BehaviourStep
    {
        public float duration; // 0 uses the standard minimum Idle time calculation

        /// <summary>
        /// A zero duration is kept, so the duration == 0 branch in EvaluateCompletion applies;
        /// planning only uses a short stand-in length for the air path.
        /// </summary>
        public override bool PlanningStep(BehaviourController bc)
        {
            // The path end is the current position plus forward times MoveSpeed × flightMoveFactor
            // × pathDuration; e.g. speed 2, factor 1.5 and duration 4 put it 12 units ahead, while
            // duration 0 gives 0.03 units.
            float pathDuration = duration;
            if (pathDuration == 0)
            {
                pathDuration = 0.01f;
            }
            
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);

            bc.Animal.CurrentHerd.GetAirPath(bc.Animal, bc.AnimalTransform.position, bc.AnimalTransform.position + (bc.AnimalTransform.forward * (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor * pathDuration)));
            return true;
        }
        
        public override void StartBehaviourStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartBehaviourStartStepMessage(bc, this);
        }

        public override bool EvaluateCompletion(BehaviourController bc)
        {
            if (duration == 0)
            {
                return bc.CurrentBehaviourStepTimer >= bc.GetMinIdleTime();
            }
            // Only the fixed-duration branch checks the animation end offset.
            EvaluateAnimationEndOffset(bc, false);
            return bc.CurrentBehaviourStepTimer >= duration;
        }
        
        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            double p = ((double) bc.CurrentBehaviourStepTimer / bc.executionQueue.GetCurrentBehaviourStepDuration());
            p += Utils.MonoSingleton<AnimalsHandler>.Instance.behaviourOffset;
            Vector3 pos = bc.GetNextTargetPosition(p);
            bc.MoveAndRotTowardsPosAir(pos, 90);
        }

         public override string GetNameForStep()
         {
             return "Idle";
         }

        public override bool IsValidDefaultIdle()
        {
            return true;
        }
    }
}
