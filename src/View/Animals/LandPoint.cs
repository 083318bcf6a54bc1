using Framework;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;
using Sirenix.Serialization;

namespace View.Animals
{
    /// <summary>
    /// Landing on a point: fly the air path straight to the target, then play the touchdown part of
    /// the animation there.
    /// </summary>
    public class LandPoint : BehaviourStep
    {
        [Tooltip("The timing for when the landing animation shows touchdown. Needs to be synced with the landing animation, with the animation determining the value here.")]
        public float animationTouchdownTimestamp;

        [Tooltip("The time the animation needs after touchdown")]
        public float totalAnimationDuration;

        public override bool PlanningStep(BehaviourController bc)
        {
            var path = bc.Animal.CurrentHerd.GetAirPath(bc.Animal, bc.GetLastPositionInExecutionQueue(), bc.targetPosition);

            if (path == null)
            {
                return false;
            }
            
            // Uniform spacing keeps the time-to-progress mapping at an even speed.
            path.MakeUniform();
            // Check if we have time to do the top down pathing in the amount of time we have. Give it a tiny bit of leniency, so landings might end later than expected, due to the way the timer works
            var duration =
                path.CalculateLength() / 
                (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor) + (totalAnimationDuration - animationTouchdownTimestamp);

            // Rejects paths too short to fit the landing animation.
            if (duration <= totalAnimationDuration)
            {
                return false;
            }
            
            MonoSingleton<AnimalsHandler>.Instance.ReserveAirPath(bc.Animal, path, duration, bc.executionQueue.PlanningTimer);
            var execution = new BehaviourExecution(this, bc, duration, path);
            bc.executionQueue.Add(execution);

            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            bc.behaviourTargetReached = false;
            // Speed covers the path in the flight part only, excluding the post-touchdown time.
            bc.executionQueue.GetCurrentExecution().movementStep = bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength() / (bc.executionQueue.GetCurrentBehaviourStepDuration() - (totalAnimationDuration - animationTouchdownTimestamp));
        }

        public override bool EvaluateCompletion(BehaviourController bc)
        {
            if (bc.CurrentBehaviourStepTimer >= bc.executionQueue.GetCurrentBehaviourStepDuration())
            {
                var t = bc.AnimalTransform;
                // Snaps to the path end so the animal finishes exactly on the target.
                t.position = bc.executionQueue.GetCurrentExecution().curveMovement.endPos;
                    
                // Make sure that the mode is ground when you land
                bc.SetBehaviourMode(bc.AnimalConfig.behaviourSettings.defaultBehaviourMode);
                
                return true;
            }

            if (bc.HasStartedAnim)
            {
                EvaluateAnimationEndOffset(bc, true, bc.AnimalConfig.behaviourSettings.defaultBehaviourMode);
            }
            return false;
        }
        
        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            var airBehaviourOffset = MonoSingleton<AnimalsHandler>.Instance.airBehaviourOffset;
            // Flight window only, so progress reaches 1 at touchdown.
            var animTime = (bc.executionQueue.GetCurrentBehaviourStepDuration() - (totalAnimationDuration - animationTouchdownTimestamp));
            var behaviourPos = ((double) (bc.CurrentBehaviourStepTimer) / animTime) + airBehaviourOffset;
            
            var target = Vector3.zero;
            
            if (behaviourPos < 1)
            {
                target = bc.GetNextTargetPosition(behaviourPos);
                bc.MoveAndRotTowardsPosAir(target, 90);
            }
            else
            {
                // Overshot it. Go back to ground behaviour to land a tiny bit off if needed
                target = bc.GetNextTargetPosition(1);
                // Don't use air, as the actual animal's height might not immediately match with the target position, due to it being above a tile, slightly under it?)
                bc.MoveTowardPos(target);
            }
            
            // Starts the landing animations. Needs to start a bit earlier in case the bird is stuck in the air, just straight up so we can just give it a small amount of leftover time to fix itself in
            if (!bc.HasStartedAnim && bc.CurrentBehaviourStepTimer >= (bc.executionQueue.GetCurrentBehaviourStepDuration() - totalAnimationDuration - 0.25f))
            {
                bc.SetAndSyncBehaviourAndAnimBoolsForCurrentBehaviour();
                ForceStartAnim(bc);
            }
        }

        public override string GetNameForStep()
        {
            return "LandPoint";
        }

        public override bool DelayBehaviourAnims()
        {
            return true;
        }

        public override bool Interruptable()
        {
            return false;
        }
        
        public override bool IsModeTransition()
        {
            return true;
        }
    }
}
