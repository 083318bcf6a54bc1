/*
 * Three interchangeable steps that inherit InteractionStage1 unchanged except for their step name
 * and an explicit interruptible flag. The base BehaviourStep.ForceStartAnim plays the step name as
 * an animator state.
 */
using Controller.Map;
using UnityEngine;

namespace View.Animals
{
    public class GenericBehaviourStep1 : InteractionStage1
    {
        public override string GetNameForStep() { return "GenericBehaviourStep1"; }
        public override bool Interruptable() { return true; }
    }
    public class GenericBehaviourStep2 : InteractionStage1
    {
        public override string GetNameForStep() { return "GenericBehaviourStep2"; }
        public override bool Interruptable() { return true; }

    }
    public class GenericBehaviourStep3 : InteractionStage1
    {
        public override string GetNameForStep() { return "GenericBehaviourStep3"; }
        public override bool Interruptable() { return true; }
    }
}
