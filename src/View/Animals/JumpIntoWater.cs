/*
 * Plans and plays a jump from the last queued position to the target position, landing in water
 * mode. PlanningStep reserves the take-off spot for the animation and the landing spot, builds a
 * spline between them, and switches the planning mode and height so that later queued steps start
 * from the landing. At run time the animal waits until the jump timestamp, then moves straight
 * toward the spline's end. When the step duration is reached it snaps to that end and the water
 * mode is set.
 */
using Controller.Map;
using Framework;
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Animals
{
    public class JumpIntoWater : BehaviourStep
    {
        /// <summary>
        /// Total step time. It is also the reserved time of the take-off spot and the duration of
        /// the execution.
        /// </summary>
        [Tooltip("The total length of the animation")]
        public float animationLength;

        /// <summary>
        /// jumpTimestamp and landingTimestamp bound the window in which the animal travels. Their
        /// difference divides the distance in StartBehaviourStep.
        /// </summary>
        [Tooltip("The timestamp when the jump itself happens in the animation")]
        public float jumpTimestamp;

        [Tooltip("The timestamp when the water landing happens in the animation")]
        public float landingTimestamp;

        public override bool PlanningStep(BehaviourController bc)
        {
            // Starts from the last spline sample in the queue, so the jump begins where earlier
            // queued movement ends.
            var startPos = bc.GetLastSplineSampleInExecutionQueue().position;

            // The take-off spot must be reservable for the whole animation; otherwise planning
            // fails before anything is queued.
            if (!MonoSingleton<AnimalsHandler>.Instance.ReservePosition(bc.Animal, startPos, animationLength, bc.executionQueue.PlanningTimer))
            {
                return false;
            }

            // The landing point keeps the target's x and z but takes the animal height of the tile
            // under it.
            var endPos = new Vector3(bc.targetPosition.x, MonoSingleton<MapController>.Instance.GetAnimalHeightFromTile(MonoSingleton<MapController>.Instance.GetGameplayTile(bc.targetPosition.x, bc.targetPosition.z), bc.AnimalConfig), bc.targetPosition.z);

            var jumpSpline = MonoSingleton<AnimalsHandler>.Instance.CreateSplineBetweenPositions(startPos, endPos);
            
            // Draws the spline as segments sampled every 0.1 for 5 seconds, magenta up to 0.3 and
            // cyan after. This only draws and does not affect movement.
            for (double i = 0; i < 1; i += 0.1)
            {
                var color = Color.magenta;
                if (i > 0.3)
                    color = Color.cyan;
               
                Debug.DrawLine(jumpSpline.EvaluatePosition(i), jumpSpline.EvaluatePosition(i + 0.1), color, 5);
            }
            
            // If the landing spot cannot be reserved for 8, planning fails and this step is not
            // queued.
            if (!MonoSingleton<AnimalsHandler>.Instance.ReservePosition(bc.Animal, endPos, 8, bc.executionQueue.PlanningTimer))
            {
                return false;
            }

            // Later planned steps start from the landing tile's height and in water mode, so they
            // must follow this step in the queue.
            bc.planningHeight = MonoSingleton<MapController>.Instance.GetAnimalHeightFromTile(MonoSingleton<MapController>.Instance.GetGameplayTile(endPos.x, endPos.z), bc.AnimalConfig);
            bc.executionQueue.SetPlanningBehaviourMode(GetNewBehaviourMode());
            bc.executionQueue.Add(new BehaviourExecution(this, bc, animationLength, jumpSpline));

            return true;
        }
        
        public override void StartBehaviourStep(BehaviourController bc)
        {
            // Reads the landing point back from the spline stored in the current execution.
            bc.targetPosition = bc.executionQueue.GetCurrentExecution().curveMovement.spline.EvaluatePosition(1);
            // This stores a speed rather than a time: distance divided by the airborne window. For
            // example, 3 units with the jump at 0.4 and the landing at 1.0 gives 5 units per
            // second.
            bc.currentBehaviourDuration = Vector3.Distance(bc.AnimalTransform.position,
                                              bc.targetPosition) / (landingTimestamp - jumpTimestamp);
        }

        public override bool EvaluateCompletion(BehaviourController bc)
        {
            // Uses the duration stored in the execution, which PlanningStep set to
            // animationLength.
            if (bc.CurrentBehaviourStepTimer >= bc.executionQueue.GetCurrentExecution().duration)
            {
                bc.SetBehaviourMode(GetNewBehaviourMode());
                // Snapping to the spline end removes any gap left by the per-frame MoveTowards
                // updates.
                bc.AnimalTransform.position = bc.executionQueue.GetCurrentExecution().curveMovement.spline.EvaluatePosition(1);
                return true;
            }
            
            EvaluateAnimationEndOffset(bc);
            
            return false;
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            // The animal holds still until the step timer reaches jumpTimestamp, then moves in a
            // straight line toward the landing point rather than along the spline.
            if (bc.CurrentBehaviourStepTimer >= jumpTimestamp)
            {
                if (Vector3.Distance(bc.AnimalTransform.position, bc.targetPosition) > 0.001f)
                {
                    // The per-frame distance is the stored speed times the frame time, and
                    // MoveTowards never passes the target.
                    var movementStep = bc.currentBehaviourDuration * Time.deltaTime;
                    bc.AnimalTransform.position = Vector3.MoveTowards(bc.AnimalTransform.position,
                        bc.targetPosition, movementStep);
                }
            }
        }

        public override string GetNameForStep()
        {
            return "JumpIntoWater";
        }

        /// <summary>
        /// A non-interruptable mode transition, so the jump always finishes once started.
        /// </summary>
        public override bool Interruptable()
        {
            return false;
        }

        public override bool IsModeTransition()
        {
            return true;
        }

        private BehaviourMode GetNewBehaviourMode()
        {
            return BehaviourMode.Water;
        }
    }
}
