/*
 * Drives one animal's behaviour frame by frame. It picks an AnimalBehaviour for the current mode,
 * using weights and cooldowns. It plans that behaviour's steps into an execution queue, then runs
 * those steps one by one while it moves, turns and switches animator bools. Init must run first;
 * EvaluateCurrentBehaviour is then called each frame and advances through IsBehaviourStepDone,
 * MoveToNextBehaviourStepIfValid and FinishBehaviour, which falls back to idle or picks again.
 * StartNewBehaviour clears position reservations and rebuilds the queue through
 * StepThroughPlanning. The nested queue indexes its planned executions by the controller's current
 * step, and the movement helpers read its durations and splines to shape speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Dreamteck.Splines;
using Framework;
using Model;
using UnityEngine;
using Utils;
using Utils.AStar;
using View.Handlers;
using View.Tiles.Gameplay;
using Random = UnityEngine.Random;

namespace View.Animals
{
    /// <summary>
    /// Holds the per-animal behaviour state. The nested AnimalBehaviourExecutionQueue reads and
    /// writes this state directly, so the two classes are used as one unit.
    /// </summary>
    [Serializable]
    public class BehaviourController
    {
        private Animal _animal;
        private AnimalConfig _animalConfig;
        private Transform _animalTransform;
        private BehaviourControllerAnimalSettings animalSettings;
        /* Behaviour and Behaviour Step Management */
        private BehaviourMode _currentBehaviourMode;
        private AnimalBehaviour _currentBehaviour;
        /// <summary>
        /// Index into executionQueue of the step now running. It is reset to 0 both when a new
        /// behaviour starts and when the queue runs out.
        /// </summary>
        private int _currentBehaviourStep;
        /// <summary>
        /// Set by PickNewBehaviourForMode and cleared only when planning succeeds. While it is set,
        /// EvaluateCurrentBehaviour only nudges the animal forward, and MoveTowardPos uses a fixed
        /// speed of 0.25.
        /// </summary>
        public bool isPickingNewBehaviour;
        public AnimalBehaviourExecutionQueue executionQueue;
        /* Behaviour Step variables */
        private float _currentBehaviourTimer;
        /// <summary>
        /// Seconds since the current step started. It is compared against the start and end
        /// movement curve durations.
        /// </summary>
        private float _currentBehaviourStepTimer;
        /// <summary>
        /// Counts consecutive planning failures. It is reset only when a non-idle behaviour plans
        /// successfully, so failed attempts that fall back to idle keep adding up.
        /// </summary>
        private int _attemptedBehavioursIterator;
        /// <summary>
        /// Once the failure count exceeds this value (that is, on the 51st failure in a row), the
        /// animal is removed instead of retrying.
        /// </summary>
        private int _maxIterationsBeforeDestructionFallback = 50;
        public float currentBehaviourDuration;

        public bool behaviourTargetReached;

        public bool OverridenInterruptable;
        public bool OverridenInterruptableState;

        //behaviour cooldown timer
        private Dictionary<AnimalBehaviour, float> cooldownTimers;

        /// <summary>
        /// Whole second of playTime at which ForcedMoveForwards last tried to reserve a position.
        /// This limits reservation attempts to one per second.
        /// </summary>
        private int lastReservationCheckSecond;
        /// <summary>
        /// Set when ForcedMoveForwards fell back to the left-curving target. It is reset as soon as
        /// the straight-ahead point is walkable again.
        /// </summary>
        private bool autoMoveCurved;
        
        public int LastCurrentPositionReservation;

        public Animal Animal => _animal;
        public AnimalConfig AnimalConfig => _animalConfig;
        public Transform AnimalTransform => _animalTransform;

        /// <summary>
        /// Move speed already scaled by the animal's size in Init. The turn values below are passed
        /// through from config unchanged.
        /// </summary>
        public float MoveSpeed => animalSettings.MoveSpeed;
        public float TurnSpeed => animalSettings.TurnLength;

        public float NinetyTurnTime => animalSettings.NinetyTurnTime;
        public float OneEightyTurnTime => animalSettings.OneEightyTurnTime;

        // Bools
        private float _evaluateNewBehaviourTimer;
        /// <summary>
        /// A queued behaviour takes priority in FinishBehaviour. While this flag is set,
        /// StartNewBehaviour does not plan the idle tail.
        /// </summary>
        private bool hasBehaviourQueued;
        private AnimalBehaviour queueBehaviour;

        //interaction behaviour
        public AnimalInteractionSlot currentInteractionSlot;

        public BehaviourMode CurrentBehaviourMode => _currentBehaviourMode;
        public AnimalBehaviour CurrentBehaviour => _currentBehaviour;
        public int CurrentBehaviourStep => _currentBehaviourStep;
        public float CurrentBehaviourStepTimer => _currentBehaviourStepTimer;

        //movement variables
        public Vector3 targetPosition;
        public Vector3 tempTargetPosition;
        public Vector3 targetDirection;
        public float planningHeight;
        public float adjustedToHeight;

        /// <summary>
        /// Bank (roll) angle in degrees used while flying. It moves by 0.25 per call, limited to
        /// between -25 and 25.
        /// </summary>
        private float currentZRotTarget;
        /// <summary>
        /// Seconds during which a blocked ground animal has not moved at all. ForcedMoveForwards
        /// removes the animal once this passes 2.
        /// </summary>
        private float stuckCounter;

        //animator bool control
        private Dictionary<string, bool> behaviourBools;
        
        /// <summary>
        /// Tells callers whether the animator bools were switched ahead of time for the upcoming
        /// step.
        /// </summary>
        public bool HasStartedNextAnim => _hasStartedNextAnim;
        public bool HasStartedAnim => _hasStartedAnim;

        //Turning
        public bool turningLeft;
        /// <summary>
        /// Total angle for an on-the-spot turn. RotateOnSpot spreads it over the current step's
        /// duration.
        /// </summary>
        public float angleToTurn;
        /// <summary>
        /// Handshake flag. SetAndSyncBehaviourAndAnimBoolsForNextBehaviour sets it, and the next
        /// StartNewBehaviourStep turns it into _hasStartedAnim, so the bools already set are not
        /// reset.
        /// </summary>
        private bool _hasStartedNextAnim;
        private bool _hasStartedAnim;

        public void Init(Animal animal, AnimalType animalTypeType)
        {
            _animal = animal;
            _animalConfig = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.animalConfigs[animalTypeType];
            _animalTransform = _animal.transform;
            targetPosition = _animalTransform.position;
            // Example: scale 1.2, average scale 1.0 and sizeSpeedFactor 0.5 give 1 + 0.2 × 0.5 =
            // 1.1. A base moveSpeed of 2 then becomes 2.2.
            float sizeSpeedAdjust = 1 + (_animalTransform.localScale.x -
                                         _animalConfig.scale.AverageValue) * _animalConfig.behaviourSettings.sizeSpeedFactor;
            animalSettings = new BehaviourControllerAnimalSettings(_animalConfig.behaviourSettings.moveSpeed * sizeSpeedAdjust,
                _animalConfig.behaviourSettings.turnLength, _animalConfig.behaviourSettings.airTurnLength,
                _animalConfig.behaviourSettings.ninetyDegreeTurnDuration,
                _animalConfig.behaviourSettings.oneEightyDegreeTurnDuration);
            
            adjustedToHeight = 0;
            // adjustedToHeight is zeroed first, so this call grows the scale by the full spawn
            // height times 0.025.
            AdjustScaleToHeight();
            SetBehaviourMode(AnimalConfig.behaviourSettings.defaultBehaviourMode);
            
            // The queue constructor reads AnimalConfig, so _animalConfig must be assigned before
            // this line.
            executionQueue = new AnimalBehaviourExecutionQueue(this);

            //Setup behaviour bools
            behaviourBools = new Dictionary<string, bool>();
            List<AnimalBehaviour> behaviours = new List<AnimalBehaviour>();
            // Gathers every distinct behaviour across all mode lists (idle, interaction and
            // weighted entries), so each one gets its animator bools and a cooldown entry.
            foreach (AnimalBehaviourList list in _animalConfig.behaviourLists.behaviourLists.Values)
            {
                if (!behaviours.Contains(list.idle))
                {
                    behaviours.Add(list.idle);
                }

                foreach (AnimalBehaviour interactionBehaviours in list.InteractionBehaviours)
                {
                    if (!behaviours.Contains(interactionBehaviours))
                    {
                        behaviours.Add(interactionBehaviours);
                    }
                }

                foreach (BehaviourContainer container in list.behaviours)
                {
                    if (!behaviours.Contains(container.behaviour))
                    {
                        behaviours.Add(container.behaviour);
                    }
                }
            }

            for (int i = 0; i < behaviours.Count; i++)
            {
                for (int j = 0; j < behaviours[i].behaviourSteps.Count; j++)
                {
                    
                    // One bool per distinct step name that has an animation. Steps that share a
                    // name share one animator parameter.
                    if (!behaviourBools.ContainsKey(behaviours[i].behaviourSteps[j].GetNameForStep()))
                    {
                        
                        if (behaviours[i].behaviourSteps[j].HasAnimation())
                        {
                            behaviourBools.Add(behaviours[i].behaviourSteps[j].GetNameForStep(), false);
                            // A TurnTowards step also gets a TurnTowardsStationary bool, so the
                            // animator can tell the turning variants apart.
                            if (behaviours[i].behaviourSteps[j].GetNameForStep() == "TurnTowards" && !behaviourBools.ContainsKey("TurnTowardsStationary"))
                            {
                                behaviourBools.Add("TurnTowardsStationary", false);
                            }
                        }
                    }
                }
            }

            // initialise the timeDictionary with 0
            cooldownTimers = new Dictionary<AnimalBehaviour, float>();
            // A start time of 0 means a behaviour with cooldown 10 cannot be picked before
            // playTime reaches 10.
            foreach (AnimalBehaviour behaviour in behaviours)
            {
                cooldownTimers.Add(behaviour, 0);
            }


            // With no behaviour set and nothing queued, this starts the mode's idle behaviour on
            // the ground. In Air mode it picks a weighted behaviour instead.
            FinishBehaviour();
            // Starts the Idle state at a random point in its cycle, so animals spawned together
            // are out of phase.
            _animal.animator.Play("Idle", 0, Random.Range(0f, 1f));
            Animal.UpdateAnimationRandomiser();
        }

        public void EvaluateCurrentBehaviour()
        {
            // PickNewBehaviourForMode has not yet finished planning. Animals that must keep moving
            // in this mode creep forward meanwhile, and timers do not advance.
            if (isPickingNewBehaviour)
            {
                if (MustMoveInCurrentMode())
                {
                    ForcedMoveForwards(0.25f);
                }
                //Wait For picking of behaviour this way makes sure that a behaviour is picked next to run
                return;
            }

            if (IsIdling())
            {
                // While idling, the idle steps are not advanced here. The only way out is this
                // random pick, or a queued behaviour through FinishBehaviour.
                if (ShouldPickNewActionWhileIdling())
                {
                    PickNewBehaviourForMode(_currentBehaviourMode);
                }
            }
            else
            {
                _animal.UpdateCurrentTile();
                if (IsBehaviourStepDone())
                {
                    // Past the last step, the step index wraps to 0 and FinishBehaviour decides
                    // what follows.
                    if (!MoveToNextBehaviourStepIfValid())
                    {
                        FinishBehaviour();
                    }
                }
            }

            // Runs after any switch above, so a newly started step gets its first update in the
            // same frame.
            executionQueue.GetCurrentExecutionStep().RunBehaviourStepUpdate(this);
            _currentBehaviourTimer += Time.deltaTime;
            _currentBehaviourStepTimer += Time.deltaTime;
        }


        public bool IsBehaviourStepDone()
        {
            return executionQueue.GetCurrentExecutionStep().EvaluateCompletion(this);
        }

        public bool MoveToNextBehaviourStepIfValid()
        {
            // The increment happens before the bound check. When the queue is exhausted the index
            // goes back to 0 and false is returned.
            _currentBehaviourStep++;
            if (_currentBehaviourStep >= executionQueue.Count())
            {
                _currentBehaviourStep = 0;
                return false;
            }

            StartNewBehaviourStep();
            return true;
        }

        public void FinishBehaviour()
        {
            if (hasBehaviourQueued)
            {
                // hasBehaviourQueued is still true during this call, so StartNewBehaviour skips
                // the idle tail. It is cleared only afterwards.
                StartNewBehaviour(queueBehaviour);
                ClearBehaviourQueue();
                return;
            }

            // An idle behaviour that finishes keeps running on the ground. Air mode never counts
            // as idling, so it always reaches the pick below.
            if (IsIdling())
            {
                return;
            }

            if (CurrentBehaviourMode != BehaviourMode.Air)
            {
                //behaviour duration was canceled, continue to idle instead of rebuilding it
                if (CurrentBehaviour && CurrentBehaviour.type==GetIdleBehaviourForCurrentMode().type && _currentBehaviourTimer>0)
                {
                    // The idle behaviour is re-entered while keeping its elapsed time. Time
                    // already spent counts toward the minimum idle time in
                    // ShouldPickNewActionWhileIdling.
                    StartDefaultIdleBehaviourPreserveTimer();
                    return;
                }
                StartNewBehaviour(GetIdleBehaviourForCurrentMode());
            }
            else
            {
                PickNewBehaviourForMode(CurrentBehaviourMode);
            }
        }
        
        /// <summary>
        /// Saves the timer before StartNewBehaviour zeroes it, and writes it back afterwards.
        /// </summary>
        public void StartDefaultIdleBehaviourPreserveTimer()
        {
            var time = _currentBehaviourTimer;
            StartNewBehaviour(GetIdleBehaviourForCurrentMode());
            _currentBehaviourTimer=time;
        }

        public void StartNewBehaviour(AnimalBehaviour newBehaviour)
        {
            // Reservations from the previous plan are dropped before any new planning step can
            // reserve positions again.
            MonoSingleton<AnimalsHandler>.Instance.ClearAllPositionReservations(Animal);
            _currentBehaviourStep = 0;
            _currentBehaviour = newBehaviour;

            if (Animal.HasCurrentTile)
            {
                // planningHeight is what the planning steps use as the animal's height. It comes
                // from the current tile, or is 0 when there is no tile.
                planningHeight = MonoSingleton<MapController>.Instance.GetAnimalHeightFromTile(Animal.CurrentTile, AnimalConfig);
            }
            else
            {
                planningHeight = 0;
            }

            _currentBehaviourTimer = 0;
            
            OverridenInterruptable = false;
            OverridenInterruptableState= false;

            AnimalBehaviourDebug.StartNewBehaviourMessage(this);

            // Planning success decides between running the behaviour and the failure path with its
            // retry counter.
            if (StepThroughPlanning())
            {
                isPickingNewBehaviour= false;
                if (CurrentBehaviour != GetIdleBehaviourForCurrentMode())
                {
                    _attemptedBehavioursIterator = 0;
                }

                // The idle tail is added only for a direct, non-idle, non-Air plan. Its steps are
                // planned for the mode the queue ends in, so after the behaviour the animal goes
                // straight into that mode's idle steps.
                if (!hasBehaviourQueued && executionQueue.GetCurrentPlanningBehaviourMode() != BehaviourMode.Air &&
                    CurrentBehaviour != GetIdleBehaviourForCurrentMode())
                {
                    foreach (BehaviourStep step in GetIdleBehaviourForCurrentlyPlannedMode().behaviourSteps)
                    {
                        step.PlanningStep(this);
                    }

                    AnimalBehaviourDebug.QueuedIdleBehaviourMessage(this);
                }

                // Records the start time. PickNewBehaviourForMode treats the behaviour as ready
                // again once playTime reaches this value plus the container's cooldown.
                cooldownTimers[newBehaviour] = MonoSingleton<GameController>.Instance.playTime;

                StartNewBehaviourStep();
            }
            else
            {
                _attemptedBehavioursIterator++;

                // Example: with the limit of 50, the 51st consecutive failure removes the animal
                // and stops here.
                if (_attemptedBehavioursIterator > _maxIterationsBeforeDestructionFallback)
                {
                    _animal.RemoveAnimal();
                    return;
                }

                ClearBehaviourQueue();
                // FinishBehaviour falls back to idle here, or picks again in Air mode. Removal
                // returns early, so this call does not run after RemoveAnimal.
                FinishBehaviour();
            }
        }

        public bool StepThroughPlanning()
        {
            // The queue is rebuilt from scratch. Each planning step adds its executions to the
            // fresh list and to the planning timer.
            executionQueue.StartNewQueue();
            for (int i = 0; i < _currentBehaviour.behaviourSteps.Count; i++)
            {
                if (!_currentBehaviour.behaviourSteps[i].PlanningStep(this))
                {
                    // The first step that cannot be planned stops the loop. Later steps are not
                    // planned, and the partial queue is left for the next StartNewQueue.
                    return false;
                }
            }

            return true;
        }

        public void StartNewBehaviourStep()
        {
            // If the bools were already switched for this step by the look-ahead, they are kept
            // rather than set again.
            if (_hasStartedNextAnim)
            {
                _hasStartedAnim = true;
                _hasStartedNextAnim = false;
            }
            else
            {
                _hasStartedAnim = false;
            }
            
            BehaviourStep newBehaviourStep = executionQueue.GetCurrentExecutionStep();
            newBehaviourStep.StartBehaviourStep(this);
            // Steps that delay their animations leave the bools alone here and switch them later
            // themselves.
            if (newBehaviourStep.HasAnimation() && !newBehaviourStep.DelayBehaviourAnims())
            {
                if (!_hasStartedAnim)
                {
                    _animal.UpdateAnimationRandomiser();
                    SetAndSyncBehaviourAndAnimBoolsForCurrentBehaviour();
                }
            }


            // Zeroed after StartBehaviourStep, so the step's own start code still sees the
            // previous step's elapsed time.
            _currentBehaviourStepTimer = 0;
        }

        private void SetBehaviourBoolsForCurrentBehaviour()
        {
            List<string> keys = behaviourBools.Keys.ToList();

            for (int i = 0; i < keys.Count; i++)
            {
                // Exactly one key (the current step's name) becomes true, and every other key
                // false. If the name has no key, all are false.
                behaviourBools[keys[i]] = keys[i] == executionQueue.GetCurrentExecutionStep().GetNameForStep();
            }

            _hasStartedAnim = true;
        }


        private void SetBehaviourBoolsForNextBehaviour()
        {
            List<string> keys = behaviourBools.Keys.ToList();
            
            // The comparison is by reference to the last queued execution. The look-ahead runs
            // only while some later step remains.
            if (executionQueue.GetCurrentExecution() != executionQueue.Last())
            {
                // The bound keeps CurrentBehaviourStep + i within the queue, so GetFutureExecution
                // never returns null here.
                for (int i = 1; i < executionQueue.Count() - CurrentBehaviourStep; i++)
                {
                    BehaviourExecution step = executionQueue.GetFutureExecution(i);
                    if (step.step.HasAnimation())
                    {
                        // If the next animated step delays its animations, the bools are left
                        // unchanged.
                        if (step.step.DelayBehaviourAnims())
                        {
                            break;
                        }

                        for (int j = 0; j < keys.Count; j++)
                        {
                            behaviourBools[keys[j]] = keys[j] == step.step.GetNameForStep();
                        }

                        return;
                    }
                }

                return;
            }

            // After the last step the animator is sent to Idle. Every bool is cleared except an
            // "Idle" key, if one exists.
            for (int i = 0; i < keys.Count; i++)
            {
                behaviourBools[keys[i]] = keys[i] == "Idle";
            }
        }

        private void SyncBehaviourAndAnimBools()
        {
            foreach (KeyValuePair<string, bool> bools in behaviourBools)
            {
                // Every tracked bool is written each time, so animator parameters left over from
                // an earlier step are cleared.
                _animal.animator.SetBool(bools.Key, bools.Value);
            }
        }

        public void SetAndSyncBehaviourAndAnimBoolsForCurrentBehaviour()
        {
            SetBehaviourBoolsForCurrentBehaviour();
            SyncBehaviourAndAnimBools();
        }


        public void SetAndSyncBehaviourAndAnimBoolsForNextBehaviour()
        {
            SetBehaviourBoolsForNextBehaviour();
            SyncBehaviourAndAnimBools();
            // Set after syncing, so that the next StartNewBehaviourStep keeps these bools instead
            // of overwriting them.
            _hasStartedNextAnim = true;
        }
        
        public Vector3 GetLastPositionInExecutionQueue()
        {
            if (executionQueue.Count() > 0)
            {
                // Scans backwards, so the last movement wins. Example: with movements at indexes 1
                // and 3, the end of index 3 is returned.
                for (int i = executionQueue.Count() - 1; i >= 0; i--)
                {
                    if (executionQueue.GetExecutionByIndex(i).hasMovement)
                    {
                        return executionQueue.GetExecutionByIndex(i).curveMovement.endPos;
                    }
                }
            }

            return _animalTransform.position;
        }


        public SplineSample GetLastSplineSampleInExecutionQueue()
        {
            if (executionQueue.Count() > 0)
            {
                for (int i = executionQueue.Count() - 1; i >= 0; i--)
                {
                    if (executionQueue.GetExecutionByIndex(i).hasMovement)
                    {
                        // Evaluate(1) samples the very end of the last planned movement spline.
                        return executionQueue.GetExecutionByIndex(i).curveMovement.spline.Evaluate(1);
                    }
                }
            }


            // With no planned movement, a short linear spline from the animal to 0.2 units ahead
            // is built, so the sample at its start carries the current position and facing.
            var spline = new Spline(Spline.Type.Linear)
            {
                points = new SplinePoint[2]
            };

            spline.points[0] = new SplinePoint(_animalTransform.position);
            spline.points[1] = new SplinePoint(_animalTransform.position + (_animalTransform.forward * 0.2f));

            return new SplineSample(spline.Evaluate(0));
        }

        public bool ShouldPickNewActionWhileIdling()
        {
            // A minimum idle time of 0 means a new behaviour is picked on the first idle frame.
            if (GetMinIdleTime() == 0)
            {
                return true;
            }
            
            // Before the minimum idle time is reached, the evaluation timer keeps running.
            // Example: minIdleTime 3 gives a first roll at 3 s, then further rolls roughly once
            // per second.
            if (_currentBehaviourTimer >= GetMinIdleTime() && _evaluateNewBehaviourTimer > 1)
            {
                _evaluateNewBehaviourTimer = 0;
                // Random.Range(0, 100) with ints returns 0 to 99, so pickNewBehaviourChance works
                // as a percentage. A chance of 20 gives about a 20 percent pick per roll.
                if (Random.Range(0, 100) < AnimalConfig.GetBehaviourListForMode(CurrentBehaviourMode).pickNewBehaviourChance)
                {
                    return true;
                }
            }
            else
            {
                _evaluateNewBehaviourTimer += Time.deltaTime;
            }

            return false;
        }

        public void PickNewBehaviourForMode(BehaviourMode mode)
        {
            isPickingNewBehaviour = true;
            AnimalBehaviourList behaviourList = AnimalConfig.GetBehaviourListForMode(mode);
            // The random value falls into buckets laid end to end by weight. Example: weights 2
            // and 3 give the ranges 0–2 and 2–5.
            float random = Random.Range(0, behaviourList.TotalWeight);

            // Idle is the result whenever no weighted container is chosen.
            AnimalBehaviour newBehaviour = behaviourList.idle;
            float accumulator = 0;

            for (int i = 0; i < behaviourList.behaviours.Count; i++)
            {
                BehaviourContainer container = behaviourList.behaviours[i];
                if (random < accumulator + container.weight)
                {
                    // A hit on a behaviour still on cooldown falls through: the accumulator grows,
                    // so the next container's bucket also contains the value and the first ready
                    // behaviour after it is chosen. If none is ready, idle is kept.
                    if (MonoSingleton<GameController>.Instance.playTime >= cooldownTimers[container.behaviour] + container.cooldown)
                    {
                        newBehaviour = container.behaviour;
                        break;
                    }
                }

                // The accumulator grows by each weight whether or not the container was
                // considered.
                accumulator += container.weight;
            }

            
            StartNewBehaviour(newBehaviour);
        }

        private bool IsIdling()
        {
            // Air mode has no idle state, so EvaluateCurrentBehaviour always advances steps while
            // flying.
            if (CurrentBehaviourMode == BehaviourMode.Air)
            {
                return false;
            }

            return _currentBehaviour == AnimalConfig.GetBehaviourListForMode(CurrentBehaviourMode).idle;
        }

        private bool MustMoveInCurrentMode()
        {
            // Flying animals must always move. On land and in water, config flags decide.
            if (_currentBehaviourMode == BehaviourMode.Air)
            {
                return true;
            }

            if (_currentBehaviourMode == BehaviourMode.Land)
            {
                return _animalConfig.behaviourSettings.mustMoveOnLand;
            }

            return _currentBehaviourMode == BehaviourMode.Water && _animalConfig.behaviourSettings.mustMoveInWater;
        }

        public void SetBehaviourMode(BehaviourMode mode)
        {
            _currentBehaviourMode = mode;
            // The animator reads the enum as an integer parameter, so the enum's numeric values
            // must match the animator's conditions.
            Animal.animator.SetInteger("BehaviourMode", (int) _currentBehaviourMode);
        }

        public AnimalBehaviour GetIdleBehaviourForCurrentMode()
        {
            return AnimalConfig.GetBehaviourListForMode(CurrentBehaviourMode).idle;
        }

        public AnimalBehaviour GetIdleBehaviourForCurrentlyPlannedMode()
        {
            // Uses the mode the plan ends in, which can differ from the current mode when a
            // behaviour changes mode.
            return AnimalConfig.GetBehaviourListForMode(executionQueue.GetCurrentPlanningBehaviourMode()).idle;
        }

        public void QueueBehaviour(AnimalBehaviour behaviour)
        {
            queueBehaviour = behaviour;
            hasBehaviourQueued = true;
        }

        public void ClearBehaviourQueue()
        {
            hasBehaviourQueued = false;
        }

        public void ClearInteractionSlot()
        {
            if (currentInteractionSlot != null)
            {
                currentInteractionSlot.FreeSlot();
            }

            currentInteractionSlot = null;
        }
        
        public void StartPlayerInteractionBehaviour()
        {
            // The list for the current mode needs at least one entry. Random.Range with ints
            // excludes the upper bound, so each entry is equally likely.
            List<AnimalBehaviour> interactionBehaviours =_animalConfig.GetBehaviourListForMode(_currentBehaviourMode).InteractionBehaviours;
            ClearBehaviourQueue();
            QueueBehaviour(interactionBehaviours[Random.Range(0, interactionBehaviours.Count)]);
            // FinishBehaviour starts the queued behaviour at once, interrupting whatever was
            // running.
            FinishBehaviour();
        }

        public float GetTurnLength()
        {
            if (CurrentBehaviourMode == BehaviourMode.Air)
            {
                return animalSettings.AirTurnLength;
            }

            return animalSettings.TurnLength;
        }
        
        public Vector3 GetNextTargetPosition(double currentDistance)
        {
            Vector3 position = Vector3.zero;
            
            // currentDistance is a spline percent. A value over 1 means the current spline is
            // finished, and the overshoot carries into the next movement spline. Example: 1.3
            // samples the next spline at 0.3.
            if (currentDistance > 1)
            {
                Spline nextStepSpline = executionQueue.GetNextMovementSpline();

                if (nextStepSpline != null)
                {
                    currentDistance--;
                    position = nextStepSpline.EvaluatePosition(currentDistance);
                }
                else if (MustMoveInCurrentMode())
                {
                    // When the animal is already at the end point, it aims one unit ahead of
                    // itself, so it never targets its own position.
                    if (_animalTransform.position - executionQueue.GetCurrentExecution().curveMovement.endPos == Vector3.zero)
                    {
                        position = _animalTransform.forward + _animalTransform.position;
                    }
                    else
                    {
                        // Animals that must keep moving aim 2 units past the end point along their
                        // facing, rather than stopping there.
                        position = executionQueue.GetCurrentExecution().curveMovement.endPos + (_animalTransform.forward * 2);
                    }
                }
                else
                {
                    position = executionQueue.GetCurrentExecution().curveMovement.endPos;
                }
            }
            else
            {
                position = executionQueue.GetCurrentExecution().curveMovement.spline.EvaluatePosition(currentDistance);
            }

            
            return position;
        }

        public void MoveAndRotTowardsPos(Vector3 pos, float maxAnglesPerSecond)
        {
            float angularSpeed = maxAnglesPerSecond * Time.deltaTime;

            MoveTowardPos(pos);

            // A zero direction has no look rotation, so the move is applied but the rotation is
            // left as is.
            if (pos - _animalTransform.position == Vector3.zero)
            {
                return;
            }
            
            Quaternion newTargetRot = Quaternion.LookRotation(pos - _animalTransform.position);
            // Pitch is dropped, so ground animals only yaw toward the target.
            newTargetRot = Quaternion.Euler(0, newTargetRot.eulerAngles.y, newTargetRot.eulerAngles.z);

            _animalTransform.rotation = Quaternion.RotateTowards(_animalTransform.rotation, newTargetRot, angularSpeed);
        }

        public void MoveAndRotTowardsPosAir(Vector3 pos, float maxAnglePerSecond, float cross = 0)
        {
            MoveTowardPos(pos);
            if (pos - _animalTransform.position == Vector3.zero)
            {
                return;
            }
            
            float angularSpeed = maxAnglePerSecond * Time.deltaTime;
            Quaternion newTargetRot = Quaternion.LookRotation(pos - _animalTransform.position);
            if (cross > 0)
            {
                // The bank angle eases by 0.25 per call toward 25 or -25, depending on the sign of
                // cross. With cross 0 it drifts back toward 0.
                currentZRotTarget = currentZRotTarget < 25 ? currentZRotTarget + 0.25f : currentZRotTarget;
            }
            else if (cross < 0)
            {
                currentZRotTarget = currentZRotTarget > -25 ? currentZRotTarget - 0.25f : currentZRotTarget;
            }
            else
            {
                currentZRotTarget = currentZRotTarget > 0 ? currentZRotTarget - 0.25f : currentZRotTarget;
                currentZRotTarget = currentZRotTarget < 0 ? currentZRotTarget + 0.25f : currentZRotTarget;
            }

            newTargetRot = Quaternion.Euler(0, newTargetRot.eulerAngles.y, currentZRotTarget);

            _animalTransform.rotation = Quaternion.RotateTowards(_animalTransform.rotation, newTargetRot, angularSpeed);
        }

        public void MoveAndRotTowardsPosAirStrictHeight(Vector3 pos, float maxAnglePerSecond, float cross = 0)
        {
            Vector3 currentpos = _animalTransform.position;

            // Example: at y 1.0 with a target y of 0.8, the difference of 0.2 exceeds 0.15, so the
            // aim drops to 0.55 and the descent steepens.
            if (currentpos.y - pos.y > 0.15f)
            {
                pos = new Vector3(pos.x, pos.y - 0.25f, pos.z);
            }
            else if (currentpos.y - pos.y < -0.15f)
            {
                pos = new Vector3(pos.x, pos.y + 0.25f, pos.z);
            }


            MoveAndRotTowardsPosAir(pos, maxAnglePerSecond, cross);
        }

        public void MoveTowardPos(Vector3 pos)
        {
            // Normal speed is the current execution's movementStep. While a new behaviour is being
            // picked, a fixed 0.25 is used instead.
            float currentMovementSpeed = !isPickingNewBehaviour
                ? executionQueue.GetCurrentExecution().movementStep
                : 0.25f;

            bool startMovementCurveComplete = false;
            // Animals that must keep moving in this mode skip the start and end curves and always
            // go at full speed.
            if (!MustMoveInCurrentMode())
            {
                // The start curve applies only while this step opens a run of movement and is
                // still inside the curve's duration.
                if (executionQueue.CurrentStepIsStartOfMovement() &&
                    AnimalConfig.GetBehaviourListForMode(_currentBehaviourMode).startCurve != null &&
                    CurrentBehaviourStepTimer <
                    AnimalConfig.GetBehaviourListForMode(_currentBehaviourMode).startCurve.duration)
                {
                    MovementCurve movementCurve = AnimalConfig.GetBehaviourListForMode(_currentBehaviourMode).startCurve;


                    if (movementCurve.duration != 0.0f)
                    {
                        if (CurrentBehaviourStepTimer != 0)
                        {
                            var currentCurveTime =
                                CurrentBehaviourStepTimer / movementCurve.duration;
                            var curveevaluation =
                                movementCurve.curve.Evaluate(currentCurveTime);

                            currentMovementSpeed *= curveevaluation;
                        }
                        else
                        {
                            // On the step's first frame the speed is 0.
                            currentMovementSpeed = 0;
                        }

                        // Marks that the start curve was applied, so the end curve cannot also
                        // apply in the same frame.
                        startMovementCurveComplete = true;
                    }
                }

                // The end curve covers the last endCurve.duration seconds of a step that closes a
                // movement run.
                if (AnimalConfig.GetBehaviourListForMode(_currentBehaviourMode).endCurve != null &&
                    executionQueue.CurrentStepIsEndOfMovement() &&
                    CurrentBehaviourStepTimer >=
                    executionQueue.GetCurrentBehaviourStepDuration() -
                     AnimalConfig.GetBehaviourListForMode(_currentBehaviourMode).endCurve.duration 
                    && !startMovementCurveComplete)
                {
                    MovementCurve movementCurve = AnimalConfig.GetBehaviourListForMode(_currentBehaviourMode).endCurve;

                    if (movementCurve.duration != 0.0f)
                    {
                        if (CurrentBehaviourStepTimer != 0)
                        {
                            // The end curve uses the time elapsed since the end window began,
                            // divided by the curve duration, so it is sampled from 0 to 1 across
                            // the window.
                            var currentCurveTime =
                                (CurrentBehaviourStepTimer -
                                 (executionQueue.GetCurrentBehaviourStepDuration() - movementCurve.duration)) /
                                movementCurve.duration;
                            var curveevaluation =
                                movementCurve.curve.Evaluate(currentCurveTime);

                            currentMovementSpeed *= curveevaluation;
                        }
                        else
                        {
                            currentMovementSpeed = 0;
                        }
                    }
                }
            }


            // MoveTowards never overshoots pos, so the animal stops exactly on the target.
            _animalTransform.position = Vector3.MoveTowards(_animalTransform.position,
                pos,
                currentMovementSpeed * Time.deltaTime);
        }
        
        public void MoveTowardPosOverrideStep(Vector3 pos, float step)
        {
            float currentMovementSpeed = step;

            // The same move as MoveTowardPos, but at the given speed with no curve shaping.
            _animalTransform.position = Vector3.MoveTowards(_animalTransform.position,
                pos,
                currentMovementSpeed * Time.deltaTime);
        }

        public void ForcedMoveForwards(float speed)
        {
            Vector3 normalForwardsPosition = GetForwardsPosition();
            Vector3 testVector = normalForwardsPosition;
            if (_currentBehaviourMode != BehaviourMode.Air)
            {
                // Ground animals move only onto a tile of a walkable type whose nearest herd node
                // is also walkable.
                GameplayTile tile = MonoSingleton<MapController>.Instance.GetGameplayTile(testVector.x, testVector.z);
                if (tile != null && AnimalConfig.walkableTypes.Contains(tile.type) && Animal.CurrentHerd.GetClosestNodeToPosition(testVector)
                        .IsWalkable(new AnimalPathContext(Animal, false)))
                {
                    stuckCounter = 0;
                    if (autoMoveCurved)
                    {
                        autoMoveCurved = false;
                    }

                    // Reservations are tried at most once per whole second of playTime. In other
                    // frames, no reservation call is made.
                    int second = Mathf.FloorToInt(MonoSingleton<GameController>.Instance.playTime);
                    if (second > lastReservationCheckSecond)
                    {
                        lastReservationCheckSecond = second;
                        if (MonoSingleton<AnimalsHandler>.Instance.ReservePosition(Animal, testVector, 1.5f, 0))
                        {
                            MoveTowardPosOverrideStep(testVector, speed);
                        }
                        else
                        {
                            // If the point straight ahead is reserved, the animal tries one 0.25
                            // units forward and 0.25 to its left.
                            Vector3 curvedPos = GetForwardsPosition(true);
                            if (MonoSingleton<AnimalsHandler>.Instance.ReservePosition(Animal, curvedPos, 1.5f, 0))
                            {
                                autoMoveCurved = true;
                                MoveTowardPosOverrideStep(curvedPos, speed);
                            }
                        }
                    }
                    else
                    {
                        if (!autoMoveCurved)
                        {
                            MoveTowardPosOverrideStep(testVector, speed);
                        }
                        else
                        {
                            Vector3 curvedPos = GetForwardsPosition(true);
                            MoveAndRotTowardsPos(curvedPos, speed);
                        }
                    }
                }
                else
                {
                    // When the path ahead is blocked, the animal curves left while turning at
                    // speed degrees per second.
                    autoMoveCurved = true;
                    Vector3 curvedPos = GetForwardsPosition(true);

                    Vector3 currentPos = _animalTransform.position;

                    MoveAndRotTowardsPos(curvedPos, speed);

                    // Zero movement counts toward stuckCounter. The animal also turns 1 degree per
                    // frame toward the curved point.
                    if (_animalTransform.position == currentPos)
                    {
                        stuckCounter += Time.deltaTime;
                        Quaternion newTargetRot = Quaternion.LookRotation(curvedPos - _animalTransform.position);
                        newTargetRot = Quaternion.Euler(0, newTargetRot.eulerAngles.y, newTargetRot.eulerAngles.z);
                        _animalTransform.rotation = Quaternion.RotateTowards(_animalTransform.rotation, newTargetRot, 1);
                    }
                    else
                    {
                        stuckCounter = 0;
                    }

                    // More than 2 seconds in a row without moving removes the animal.
                    if (stuckCounter > 2)
                    {
                        _animal.RemoveAnimal();
                    }
                }
            }


            else
            {
                // Flying animals move straight ahead with no tile or reservation checks.
                MoveTowardPosOverrideStep(normalForwardsPosition, speed);
            }
        }

        public void RotateOnSpot(Vector3 targetDirection)
        {
            // Spreads the full turn over the step. Example: 90 degrees over a 1.5 s step turns at
            // 60 degrees per second.
            float currentTurnSpeed = angleToTurn / executionQueue.GetCurrentBehaviourStepDuration() *
                                     Time.deltaTime;

            Quaternion newTargetRot = Quaternion.LookRotation(targetDirection);

            Quaternion currentrot = AnimalTransform.rotation;
            // Keeps the current pitch and only turns toward the target's yaw and roll.
            newTargetRot = Quaternion.Euler(currentrot.eulerAngles.x, newTargetRot.eulerAngles.y,
                newTargetRot.eulerAngles.z);

            AnimalTransform.rotation = Quaternion.RotateTowards(currentrot, newTargetRot, currentTurnSpeed);
        }

        public Vector3 GetForwardsPosition(bool curve = false)
        {
            Vector3 testVector;
            if (!curve)
            {
                testVector = _animalTransform.forward * 0.25f + _animalTransform.position;
            }
            else
            {
                // right × −0.25 shifts the probe point to the left. The curved fallback therefore
                // always bends left.
                testVector = _animalTransform.forward * 0.25f +
                             _animalTransform.position +
                             _animalTransform.right * -0.25f;
            }

            return testVector;
        }

        public void AdjustScaleToHeight()
        {
            // Scale follows height: each unit of height gained adds 0.025 to the x scale. Example:
            // rising from 0 to 2 adds 0.05.
            if (_animalTransform.position.y != adjustedToHeight)
            {
                _animalTransform.SetScale(_animalTransform.localScale.x +
                                          ((_animalTransform.position.y - adjustedToHeight) * 0.025f));
                adjustedToHeight = _animalTransform.position.y;
            }
        }
        
        public float GetMinIdleTime()
        {
            // Indexes the mode dictionary directly, so a mode missing from behaviourLists throws
            // here.
            return _animalConfig.behaviourLists.behaviourLists[_currentBehaviourMode].minIdleTime;
        }


        /* NESTED CLASSES */
        private class BehaviourControllerAnimalSettings
        {
            /// <summary>
            /// Fixed snapshot of the config values, taken once in Init.
            /// </summary>
            private float _moveSpeed;
            private float _turnLength;
            private float _airTurnLength;
            private float _ninetyTurnTime;
            private float _oneEightyTurnTime;

            public float MoveSpeed => _moveSpeed;
            public float TurnLength => _turnLength;
            public float AirTurnLength => _airTurnLength;
            public float NinetyTurnTime => _ninetyTurnTime;
            public float OneEightyTurnTime => _oneEightyTurnTime;

            public BehaviourControllerAnimalSettings(float moveSpeed, float turnLength, float airTurnLength,
                float ninetyTurnTime, float oneEightyTurnTime)
            {
                _moveSpeed = moveSpeed;
                _turnLength = turnLength;
                _airTurnLength = airTurnLength;
                _ninetyTurnTime = ninetyTurnTime;
                _oneEightyTurnTime = oneEightyTurnTime;
            }
        }

        public class AnimalBehaviourExecutionQueue
        {
            /// <summary>
            /// Back-reference used to read the controller's current step and mode. Every index
            /// lookup below depends on that step.
            /// </summary>
            private BehaviourController behaviourController = null;

            private List<BehaviourExecution> executionQueue;
            private BehaviourMode planningBehaviourMode;
            private BehaviourMode defaultBehaviourMode;

            /// <summary>
            /// Sum of the durations added since StartNewQueue. Example: steps of 1.5 s and 2 s give
            /// 3.5.
            /// </summary>
            private float _planningTimer;

            public float PlanningTimer => _planningTimer;

            /// <summary>
            /// Reflects only the most recently added execution, not whether any earlier one moves.
            /// </summary>
            public bool MovementIsActiveInPlanning;

            public AnimalBehaviourExecutionQueue(BehaviourController behaviourController)
            {
                this.behaviourController = behaviourController;
                executionQueue = new List<BehaviourExecution>();
                defaultBehaviourMode = behaviourController.AnimalConfig.behaviourSettings.defaultBehaviourMode;
            }

            public void StartNewQueue()
            {
                // A new list replaces the old one. Planning restarts in the controller's current
                // mode, which planning steps may change through SetPlanningBehaviourMode.
                executionQueue = new List<BehaviourExecution>();
                _planningTimer = 0;
                planningBehaviourMode = behaviourController._currentBehaviourMode;
                MovementIsActiveInPlanning = false;
            }

            public int Count()
            {
                return executionQueue.Count;
            }

            public void Add(BehaviourExecution execution)
            {
                executionQueue.Add(execution);

                MovementIsActiveInPlanning = execution.hasMovement;


                AddToPlanningTimer(execution.duration);
            }

            public BehaviourExecution GetCurrentExecution()
            {
                // Requires a non-empty queue and a step index inside it, otherwise the list
                // indexer throws.
                return executionQueue[behaviourController.CurrentBehaviourStep];
            }

            public BehaviourStep GetCurrentExecutionStep()
            {
                return executionQueue[behaviourController.CurrentBehaviourStep].step;
            }

            public BehaviourExecution GetFutureExecution(int futureSteps)
            {
                // Returns null when the look-ahead goes past the last queued execution.
                if ((executionQueue.Count > behaviourController.CurrentBehaviourStep + futureSteps))
                {
                    return executionQueue[behaviourController.CurrentBehaviourStep + futureSteps];
                }

                return null;
            }

            public BehaviourExecution GetExecutionByIndex(int index)
            {
                return executionQueue[index];
            }

            public Spline GetNextMovementSpline()
            {
                Spline returnSpline = null;

                // Finds the first movement after the current step. It returns null if none
                // follows.
                for (int i = behaviourController.CurrentBehaviourStep + 1; i < executionQueue.Count; i++)
                {
                    if (executionQueue[i].hasMovement)
                    {
                        returnSpline = executionQueue[i].curveMovement.spline;
                        break;
                    }
                }

                return returnSpline;
            }

            public bool CurrentStepIsStartOfMovement()
            {
                var current = behaviourController.CurrentBehaviourStep;
                if (!executionQueue[current].hasMovement)
                {
                    return false;
                }

                if (current == 0)
                {
                    return true;
                }

                // Walks backwards, skipping zero-duration steps. The first earlier step that has a
                // duration decides: no movement means this step starts a run; movement means it
                // does not. Example: move, zero-length step, move — the third step is not a start.
                for (int i = current - 1; i >= 0; i--)
                {
                    if (executionQueue[i].duration > 0)
                    {
                        //Check to see if the other steps have a duration, if so, check if movement movement step
                        //if no, or true return, else, continue as before

                        if (!executionQueue[i].hasMovement)
                        {
                            break;
                        }

                        return false;
                    }
                }

                return true;
            }

            public bool CurrentStepIsEndOfMovement()
            {
                var current = behaviourController.CurrentBehaviourStep;
                if (!executionQueue[current].hasMovement)
                {
                    return false;
                }

                if (current == executionQueue.Count - 1)
                {
                    return true;
                }
              

                // Mirrors the start check going forward: the first later step with a duration
                // decides, and only a non-moving one makes this step the end of the run.
                for (int i = current + 1; i < executionQueue.Count; i++)
                {
                    if (executionQueue[i].duration > 0)
                    {
                        //Check to see if the other steps have a duration, if so, check if movement movement step
                        //if no, or true return, else, continue as before

                        if (!executionQueue[i].hasMovement)
                        {
                            break;
                        }

                        return false;
                    }
                }

                return true;
            }

            public float GetCurrentBehaviourStepDuration()
            {
                return GetCurrentExecution().duration;
            }

            public BehaviourExecution Last()
            {
                return executionQueue.Last();
            }

            public void SetPlanningBehaviourMode(BehaviourMode mode)
            {
                planningBehaviourMode = mode;
            }

            public BehaviourMode GetCurrentPlanningBehaviourMode()
            {
                return planningBehaviourMode;
            }

            public bool ComparePlanningBehaviourMode(BehaviourMode mode)
            {
                return mode == planningBehaviourMode;
            }

            public bool ComparePlanningBehaviourModeToDefault()
            {
                // Compares against the default mode captured when the queue was built.
                return defaultBehaviourMode == planningBehaviourMode;
            }

            private void AddToPlanningTimer(float time)
            {
                _planningTimer += time;
            }
        }
        
    }
}
