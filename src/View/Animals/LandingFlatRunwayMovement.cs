/*
 * Moves an animal along a ground path supplied at construction, at its normal move speed and
 * without its own animation. Planning reserves the positions along the path for the computed
 * duration. Each update samples the path by normalized time and steers toward that point.
 */
using Dreamteck.Splines;
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals
{
    public class LandingFlatRunwayMovement : BehaviourStep
    {
        /// <summary>
        /// A fixed path supplied by the constructor, planned and followed as given.
        /// </summary>
        private readonly Spline path;
        
        public LandingFlatRunwayMovement(Spline path)
        {
            this.path = path;
        }

        public override bool PlanningStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            
            // The duration is path length over move speed. For example, 6 units at speed 2 takes
            // 3.
            var duration = path.CalculateLength(0, 1, 0.5) / (bc.MoveSpeed);
            
            // A refusal fails planning and nothing is queued.
            if (!MonoSingleton<AnimalsHandler>.Instance.ReservePositions(bc.Animal, path, duration, bc.executionQueue.PlanningTimer))
            {
                return false;
            }
            
            bc.executionQueue.Add(new BehaviourExecution(this, bc, duration, path));

            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            var length = bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength();
            
            // Clamping the length keeps the division below from dividing zero by zero on a
            // degenerate path.
            if (length < 0.001f)
            {
                length = 0.001f;
            }
            
            // This reduces to MoveSpeed. For example, length 0 becomes 0.001, and 0.001 / (0.001 /
            // 2) = 2.
            bc.executionQueue.GetCurrentExecution().movementStep = length / (length / bc.MoveSpeed);
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            var offset = MonoSingleton<AnimalsHandler>.Instance.behaviourOffset;
            // Normalized progress plus the shared behaviour offset picks a point slightly ahead on
            // the spline.
            var offsetPos = (double) (bc.CurrentBehaviourStepTimer / bc.executionQueue.GetCurrentBehaviourStepDuration()) + offset;
            
            var pos = bc.GetNextTargetPosition(offsetPos);

            bc.MoveAndRotTowardsPos(pos, 100);
        }

        public override string GetNameForStep()
        {
            return "LandingFlatRunwayMovement";
        }

        /// <summary>
        /// This step plays no animation of its own.
        /// </summary>
        public override bool HasAnimation()
        {
            return false;
        }
        
        public override bool Interruptable()
        {
            return false;
        }
    }
}
