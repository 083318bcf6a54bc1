/*
 * Logs behaviour planning and execution events to the Unity console, but only while the static
 * verboseDebug flag is set; otherwise every method returns without logging. The messages draw on
 * BehaviourController state: the current behaviour and its step list, the animal's game object,
 * and the execution queue's planning mode.
 */
using UnityEngine;

namespace View.Animals
{
    public static class AnimalBehaviourDebug
    {
        /// <summary>
        /// A static bool defaults to false, which suppresses every message below; each method
        /// checks it first.
        /// </summary>
        static bool verboseDebug;

        public static void StartNewBehaviourMessage(BehaviourController bc)
        {
            if (verboseDebug)
            {
                Debug.Log($"Starting new behaviour: {bc.CurrentBehaviour.type}");
                Debug.Log("The behaviour steps are:");
                // Logs each step on its own line, in list order, after the line naming the
                // behaviour type.
                for (int i = 0; i < bc.CurrentBehaviour.behaviourSteps.Count; i++)
                {
                    Debug.Log($"{bc.CurrentBehaviour.behaviourSteps[i]}");
                }
            }
        }

        public static void StartNewBehaviourPlanningStepMessage(BehaviourController bc, BehaviourStep bs)
        {
            if (verboseDebug)
            {
                Debug.Log($"Animal {bc.Animal.gameObject} started planning BehaviourStep {bs.GetNameForStep()}");
            }
        }

        public static void StartBehaviourStartStepMessage(BehaviourController bc, BehaviourStep bs)
        {
            if (verboseDebug)
            {
                Debug.Log($"Animal {bc.Animal.gameObject} started executing BehaviourStep {bs.GetNameForStep()}");
            }
        }

        public static void QueuedIdleBehaviourMessage(BehaviourController bc)
        {
            if (verboseDebug)
            {
                Debug.Log($"Animal {bc.Animal.gameObject} queued idle at the end of its current behaviour in mode {bc.executionQueue.GetCurrentPlanningBehaviourMode()}");
            }
        }
    }
}
