/*
 * Plans and runs an idle period for an animal. PlanningStep reserves the spot where the queued
 * steps will leave the animal and adds a timed execution. StartBehaviourStep extends the
 * reservation of the animal's current spot, and RunBehaviourStepUpdate keeps animals with a forced
 * movement speed drifting forward. EvaluateCompletion ends the step once the step timer reaches
 * the duration.
 */
using System;
using Controller;
using UnityEngine;
using Utils;
using View.Handlers;
using Random = UnityEngine.Random;

namespace View.Animals
{
    public class IdleStep : BehaviourStep
    {
        /// <summary>
        /// Idle length. When zero, planning uses 5 and completion waits for GetMinIdleTime instead.
        /// </summary>
        public float duration;

        [Tooltip("The speed an animal will move at if it is required to move in its current behaviour mode (flying animals, swimming animals that cannot stop, etc.)\n\nAround 0.25 should result in chill movement, but adapt depending on the behaviour it has.")]
        public float forcedMovementSpeed;

        public override bool PlanningStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);

            // A local copy, so the zero default applies to this plan without changing the field.
            float duration = this.duration;

            if (duration == 0)
            {
                duration = 5;
            }

            // Reserves where the animal will stand after every step already queued, not where it
            // stands now.
            var lastPosition = bc.GetLastPositionInExecutionQueue();

            if (bc.executionQueue.PlanningTimer > 0)
            {
                // With a positive planning timer the spot is reserved ahead in time and may be
                // refused. A refusal returns false and queues nothing.
                if (MonoSingleton<AnimalsHandler>.Instance.ReservePosition(bc.Animal, lastPosition, duration, bc.executionQueue.PlanningTimer))
                {
                    bc.executionQueue.Add(new BehaviourExecution(this, bc, duration));
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // With no planning time ahead the spot is reserved in place without checking the
                // result, so this branch always queues.
                MonoSingleton<AnimalsHandler>.Instance.ReserveIdlePositionInPlace(bc.Animal, lastPosition, duration);
                bc.executionQueue.Add(new BehaviourExecution(this, bc, duration));
            }

            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartBehaviourStartStepMessage(bc, this);

            var currentTime = MonoSingleton<GameController>.Instance.playTime.ToIntFloor();

            // Only extends the reservation when it would end later than the one already held. For
            // example, play time 12 and duration 3.7 compare 15.7 against the stored value and
            // store 15.
            if (currentTime + duration > bc.LastCurrentPositionReservation)
            {
                bc.LastCurrentPositionReservation = currentTime + duration.ToIntFloor();
                MonoSingleton<AnimalsHandler>.Instance.ReserveCurrentSpot(bc.Animal, duration);
            }
        }

        public override bool EvaluateCompletion(BehaviourController bc)
        {
            // A zero duration defers to the controller's minimum idle time rather than to the 5
            // used while planning.
            if (duration == 0)
            {
                return bc.CurrentBehaviourStepTimer >= bc.GetMinIdleTime();
            }

            EvaluateAnimationEndOffset(bc, includeBehaviourModeChange: false);

            return bc.CurrentBehaviourStepTimer >= duration;
        }
        
        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            // Only a positive forcedMovementSpeed moves the animal each update; zero or below
            // leaves it still.
            if (forcedMovementSpeed > 0)
            {
                bc.ForcedMoveForwards(forcedMovementSpeed);
            }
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
