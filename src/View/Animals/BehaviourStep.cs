/*
 * Defines one step of an animal behaviour, which runs in two phases. PlanningStep may choose
 * targets on the controller and adds a BehaviourExecution for the step to the controller's
 * execution queue, or returns false to refuse. The other hooks act on the controller while that
 * queued execution runs. By default a step completes once the controller's step timer reaches the
 * duration recorded for the current execution, and it can start the next step's animation early by
 * animationEndOffset seconds. Subclasses override the virtual hooks to change planning,
 * completion, animation and interruption.
 */
using Controller.Map;
using System;
using UnityEngine;
using Utils;

namespace View.Animals
{
    [Serializable]
    public class BehaviourStep
    {
        [Tooltip("The animation for the next behaviour step (if any) will start playing when there is this much time left of this behaviour step.\n\nIf this value needs to be very high (more than a couple of seconds) we should consider splitting up the behaviour step or changing the animation/transition instead." )]
        public float animationEndOffset;

        /// <summary>
        /// Default planning accepts the step every time: it logs and enqueues an execution for this
        /// step, then returns true.
        /// </summary>
        public virtual bool PlanningStep(BehaviourController bc) 
        {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            bc.executionQueue.Add(new BehaviourExecution(this, bc));

            return true; 
        }
        public virtual void StartBehaviourStep( BehaviourController bc ) { }
        /// <summary>
        /// The step is done once the timer reaches the current execution's duration; for example,
        /// with a duration of 3 s a timer of 3.02 s returns true. Until then, each call checks
        /// whether the next animation should start early.
        /// </summary>
        public virtual bool EvaluateCompletion( BehaviourController bc ) 
        {
            if (bc.CurrentBehaviourStepTimer >= bc.executionQueue.GetCurrentBehaviourStepDuration())
            {
                return true;
            }
            EvaluateAnimationEndOffset(bc);
            return false;
        }

        public virtual void EvaluateAnimationEndOffset( BehaviourController bc, bool includeBehaviourModeChange = false, BehaviourMode bmToChangeTo = BehaviourMode.Land )
        {
            // An offset of 0 or less turns the early start off. With a duration of 3 s and an
            // offset of 0.5 s, the next behaviour's animation bools are set once the timer reaches
            // 2.5 s, as long as HasStartedNextAnim is still false.
            if (animationEndOffset > 0 && !bc.HasStartedNextAnim && bc.CurrentBehaviourStepTimer >= bc.executionQueue.GetCurrentBehaviourStepDuration() - animationEndOffset)
            {
                // When asked, the behaviour mode is switched before the next behaviour's bools are
                // set and synced, so the sync runs under the new mode.
                if (includeBehaviourModeChange)
                {
                    Debug.Log(bc.Animal.gameObject.name + ": EvaluateAnimationEndOffset in " + this.GetNameForStep() + " is changing behaviour mode to " + bmToChangeTo.ToString());
                    bc.SetBehaviourMode(bmToChangeTo);
                }
                bc.SetAndSyncBehaviourAndAnimBoolsForNextBehaviour();
            }
        }

        public virtual void RunBehaviourStepUpdate( BehaviourController bc ) { }

        public virtual bool DelayBehaviourAnims() { return false; }
        /// <summary>
        /// Clears the queued behaviour first and then finishes the current one.
        /// </summary>
        public virtual void StopBehaviour( BehaviourController bc ) 
        {
            bc.ClearBehaviourQueue();
            bc.FinishBehaviour();
        }

        public virtual string GetNameForStep() { return string.Empty; }

        public virtual bool Interruptable() { return true; }
        public virtual bool HasAnimation() { return true; }
        public virtual bool IsModeTransition() { return false; }

        public virtual void ForceStartAnim(BehaviourController bc)
        {
            // Depends on the step name matching an animator state name.
            bc.Animal.animator.Play(GetNameForStep());
        }

        public virtual bool IsValidDefaultIdle()
        {
            return false;
        }

        /// <summary>
        /// A step without an animation always qualifies as an interaction step. An animated step
        /// qualifies only if a subclass overrides CanBeInteractionStep to return true, since the
        /// base returns false.
        /// </summary>
        public bool IsValidInteractionStep()
        {
            if (!HasAnimation())
            {
                return true;
            }
            return CanBeInteractionStep();
        }

        public virtual bool CanBeInteractionStep()
        {
            return false;
        }
    }
}
