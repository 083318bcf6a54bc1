/*
 * Plans and runs ground movement from the last queued position to the controller's target along a
 * path from the herd. Planning fixes the start at tile height, sizes the duration by path length
 * and move speed, and reserves the path's positions. At run time the animal steers toward points
 * sampled by normalized time.
 */
using Controller.Map;
using UnityEngine;
using Utils;
using View.Handlers;
using Random = UnityEngine.Random;

namespace View.Animals
{
    public class MoveTowardsTarget : BehaviourStep
    {
        public override bool PlanningStep(BehaviourController bc)
        {
            AnimalBehaviourDebug.StartNewBehaviourPlanningStepMessage(bc, this);
            
            var lastPosition = bc.GetLastPositionInExecutionQueue();
            // Animal is flying last move, use default height of its current tile
            lastPosition = new Vector3(lastPosition.x, MonoSingleton<MapController>.Instance.GetAnimalHeightFromTile(MonoSingleton<MapController>.Instance.GetGameplayTile(lastPosition.x, lastPosition.z), bc.AnimalConfig), lastPosition.z); 

            // Uses the controller's target as it stands when planning runs.
            var targetPosition = bc.targetPosition;
            
            var path = bc.Animal.CurrentHerd.GetMovementPathSpline(bc.Animal, lastPosition, targetPosition);

            // No path from the herd means the move cannot be planned.
            if (path == null)
            {
                return false;
            }
            
            // The base duration is length over move speed. For example, 6 units at speed 2 takes
            // 3.
            var length = path.CalculateLength(0, 1, 0.5) / (bc.MoveSpeed);

            // When no movement is already active in planning and the planning mode has a start
            // curve, half that curve's duration is added. For example, 3 plus half of 1 gives 3.5.
            if (!bc.executionQueue.MovementIsActiveInPlanning && bc.AnimalConfig.GetBehaviourListForMode(bc.executionQueue.GetCurrentPlanningBehaviourMode()).startCurve != null)
            {
                length += bc.AnimalConfig.GetBehaviourListForMode(bc.executionQueue.GetCurrentPlanningBehaviourMode()).startCurve.duration * 0.5f;
            }
            
            // The path must be reservable for the whole duration, or planning fails with nothing
            // queued.
            if (!MonoSingleton<AnimalsHandler>.Instance.ReservePositions(bc.Animal, path, length, bc.executionQueue.PlanningTimer))
            {
                return false;
            }

            bc.executionQueue.Add(new BehaviourExecution(this, bc, length, path));

            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            var length = bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength();
            
            // Clamping keeps the next division from dividing zero by zero, and the result reduces
            // to MoveSpeed.
            if (length < 0.001f)
            {
                length = 0.001f;
            }

            bc.executionQueue.GetCurrentExecution().movementStep = length / (length / bc.MoveSpeed);
        }

        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            var offset = MonoSingleton<AnimalsHandler>.Instance.behaviourOffset;
            
            // Progress is timer over duration, shifted by the shared offset to aim slightly ahead.
            var offsetPos = (double) (bc.CurrentBehaviourStepTimer / bc.executionQueue.GetCurrentBehaviourStepDuration()) + offset;
            var pos = bc.GetNextTargetPosition(offsetPos);

            bc.MoveAndRotTowardsPos(pos, 100);
        }

        public override string GetNameForStep()
        {
            return "Move";
        }
    }
}
