/*
 * Plans and plays a landing from flight onto flat ground. It picks a touchdown point 1.5 units
 * short of the target on the animal's side, flies there along an air path, then runs along the
 * ground to the target. Both paths are joined into one B-spline whose length sets the duration.
 * The ground runway is reserved first, and the air path only after that succeeds. At run time the
 * animal follows the spline by normalized time and sinks slowly toward its height. The landing
 * animation starts once the remaining time equals totalAnimationDuration, and completion lands it
 * in the default mode.
 */
using System;
using System.Linq;
using Controller.Map;
using Framework;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;
using Sirenix.Serialization;
using Dreamteck.Splines;


namespace View.Animals
{
    public class LandFlat : BehaviourStep
    {
        /// <summary>
        /// Time the landing animation needs. The whole landing must take longer than this, and the
        /// animation is started this long before the end.
        /// </summary>
        [Tooltip("The length of the entire animation")]
        public float totalAnimationDuration;

        [Tooltip("The timing for when the landing animation shows touchdown. Needs to be synced with the landing animation, with the animation determining the value here.")]
        public float animationTouchdownTimestamp;

        /// <summary>
        /// Returns false, with nothing reserved, whenever the touchdown tile is unwalkable, a path
        /// cannot be found or the landing would be too short.
        /// </summary>
        public override bool PlanningStep(BehaviourController bc)
        {
            // Steps 1.5 units back from the target toward the animal. For example, with the animal
            // at x 0 and the target at x 10 at the same height, the touchdown lands at x 8.5.
            var landingTarget = bc.targetPosition + (bc.AnimalTransform.position - bc.targetPosition).normalized * 1.5f;
            var tileAtLandingTarget = MonoSingleton<MapController>.Instance.GetGameplayTile(landingTarget.x, landingTarget.z);
            
            if (!Framework.CollectionExtensions.Contains(bc.AnimalConfig.walkableTypes, tileAtLandingTarget.type))
            {
                return false;
            }
            
            var landingTargetHeight =
                MonoSingleton<MapController>.Instance.GetAnimalHeightFromTile(tileAtLandingTarget, bc.AnimalConfig);
                
            // The touchdown point takes the animal height of its tile, so the air path ends on the
            // ground.
            landingTarget = new Vector3(landingTarget.x, landingTargetHeight, landingTarget.z);
                
            // The air path starts where the queued steps leave the animal, not at its current
            // position.
            var airPath = bc.Animal.CurrentHerd.GetAirPath(bc.Animal, bc.GetLastPositionInExecutionQueue(), landingTarget);

            if (airPath == null)
            {
                return false;
            }

            // Later planned steps start in the default mode at ground height.
            bc.executionQueue.SetPlanningBehaviourMode(bc.AnimalConfig.behaviourSettings.defaultBehaviourMode);
            bc.planningHeight = landingTargetHeight;
            
            var runwayMovementSpline = bc.Animal.CurrentHerd.GetMovementPathSpline(bc.Animal, landingTarget, bc.targetPosition);

            if (runwayMovementSpline == null)
            {
                return false;
            }
            
            // The air points followed by the runway points form one B-spline, made uniform so that
            // normalized time maps evenly along it.
            var runwaySplineLandingPath = new Spline(Spline.Type.BSpline);
            var allSplinePoints = airPath.points.ToList();
            allSplinePoints.AddRange(runwayMovementSpline.points);

            runwaySplineLandingPath.points = allSplinePoints.ToArray();
            runwaySplineLandingPath.MakeUniform();
            
            // Check if we have time to do the top down pathing in the amount of time we have. Give it a tiny bit of leniency, so landings might end later than expected, due to the way the timer works
            var duration =
                runwaySplineLandingPath.CalculateLength() / 
                (bc.MoveSpeed * bc.AnimalConfig.behaviourSettings.flightMoveFactor * 0.75f);

            // The landing must outlast the animation. For example, with length 12, move speed 2
            // and flight factor 2, the duration is 12 / 3 = 4, which passes only if
            // totalAnimationDuration is below 4.
            if (duration <= totalAnimationDuration)
            {
                return false;
            }
            
            // Only the ground runway is reserved against other animals' positions, and a refusal
            // fails planning.
            if (!MonoSingleton<AnimalsHandler>.Instance.ReservePositions(bc.Animal, runwayMovementSpline, duration, bc.executionQueue.PlanningTimer))
            {
                return false;
            }
            
            // The air path is reserved without checking the result.
            MonoSingleton<AnimalsHandler>.Instance.ReserveAirPath(bc.Animal, airPath, duration, bc.executionQueue.PlanningTimer);
            var execution = new BehaviourExecution(this, bc, duration, runwaySplineLandingPath);
            // Keeps the touchdown point with the execution for later use.
            execution.storedPosition = landingTarget;
            bc.executionQueue.Add(execution);

            return true;
        }
        
        public override void StartBehaviourStep(BehaviourController bc)
        {
            bc.behaviourTargetReached = false;
            // The per-update movement distance is the full spline length over the step duration.
            bc.executionQueue.GetCurrentExecution().movementStep = bc.executionQueue.GetCurrentExecution().curveMovement.spline.CalculateLength() / bc.executionQueue.GetCurrentBehaviourStepDuration();
        }

        public override bool EvaluateCompletion(BehaviourController bc)
        {
            // At the end, the animal is set to the default mode and kept on walkable ground.
            if (bc.CurrentBehaviourStepTimer >= bc.executionQueue.GetCurrentBehaviourStepDuration())
            {
                // Make sure that the mode is ground when you land
                bc.SetBehaviourMode(bc.AnimalConfig.behaviourSettings.defaultBehaviourMode);

                var t = bc.AnimalTransform;

                var tileAtPosition = MonoSingleton<MapController>.Instance.GetGameplayTile(t.position.x, t.position.z);
                
                // Overshot it. Go back to the expected landing position. This shouldn't be an issue much in the end, but there are just cases where it can give a buggy result
                if (!Framework.CollectionExtensions.Contains(bc.AnimalConfig.walkableTypes, tileAtPosition.type))
                {
                    // Falls back to the end of the stored curve when the animal stopped over an
                    // unwalkable tile.
                    t.position = bc.executionQueue.GetCurrentExecution().curveMovement.endPos;
                }

                return true;
            }

            // Runs the animation end check only after RunBehaviourStepUpdate has started the
            // landing animation.
            if (bc.HasStartedAnim)
            {
                EvaluateAnimationEndOffset(bc, true, bc.AnimalConfig.behaviourSettings.defaultBehaviourMode);
            }
            return false;
        }
        
        public override void RunBehaviourStepUpdate(BehaviourController bc)
        {
            var offset = MonoSingleton<AnimalsHandler>.Instance.behaviourOffset;
            // Normalized progress plus a shared offset samples slightly ahead. For example, a
            // timer of 2 of 4 with an offset of 0.05 gives 0.55.
            var offsetPos = ((double) (bc.CurrentBehaviourStepTimer) / (bc.executionQueue.GetCurrentBehaviourStepDuration())) + offset;
            
            var pos = bc.GetNextTargetPosition(offsetPos);
            bc.MoveAndRotTowardsPosAirStrictHeight(pos, 90);

            var t = bc.AnimalTransform;
            // Above the path the animal sinks at 0.2 units per second, and below it the animal
            // snaps up at once. This keeps the descent gradual and stops it from dipping into the
            // ground.
            if (t.position.y > pos.y)
            {
                var p = t.position;
                t.position = new Vector3(p.x, p.y - 0.2f * Time.deltaTime, p.z);
            } 
            else if (t.position.y < pos.y)
            {
                var p = t.position;
                t.position = new Vector3(p.x, pos.y, p.z);
            }

            // Starts the landing animations
            if (!bc.HasStartedAnim && bc.CurrentBehaviourStepTimer >= bc.executionQueue.GetCurrentBehaviourStepDuration() - totalAnimationDuration)
            {
                // Switches to the default mode before syncing the animator bools, so the animation
                // matches ground behaviour. For example, with a duration of 4 and an animation of
                // 1.5, this fires at a timer of 2.5.
                bc.SetBehaviourMode(bc.AnimalConfig.behaviourSettings.defaultBehaviourMode);
                bc.SetAndSyncBehaviourAndAnimBoolsForCurrentBehaviour();
                ForceStartAnim(bc);
            }
        }

        public override string GetNameForStep()
        {
            return "LandFlat";
        }

        /// <summary>
        /// Returning true pairs with the explicit ForceStartAnim call above, which starts the
        /// landing animation late in the step.
        /// </summary>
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
