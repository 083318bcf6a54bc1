/*
 * Sets an airborne destination straight along the animal's current forward direction, a random
 * distance within range away. Its height is the config's flight height added to the herd's home
 * tile height. Planning always succeeds; execution only clears the interaction slot and logs.
 */
using Config;
using Controller.Map;
using View.Tiles.Gameplay;
using UnityEngine;
using View.Handlers;


namespace View.Animals
{
    public class ChooseTargetLocationAirForward : BehaviourStep 
    {
        [Tooltip("How many tiles away should the new destination be? \n(Both min and max should typically be somewhere between 2 and 12)")]
        public Framework.FloatRange distance;

        public override bool PlanningStep(BehaviourController bc)
        {
            // If forward is tilted, the horizontal travel is shorter than the chosen distance,
            // because the height is overwritten on the next line.
            Vector3 pos = (bc.AnimalTransform.position + (bc.AnimalTransform.forward * distance.ChooseRandom()));
            pos = new Vector3(pos.x, (bc.AnimalConfig.behaviourSettings.targetFlightHeight + bc.Animal.CurrentHerd.homeTile.height), pos.z);
            bc.targetPosition = pos;
            bc.executionQueue.Add(new BehaviourExecution(this, bc));
            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            bc.ClearInteractionSlot();
            AnimalBehaviourDebug.StartBehaviourStartStepMessage(bc, this);
        }

        public override bool EvaluateCompletion(BehaviourController bc) { return true; }

        public override void RunBehaviourStepUpdate(BehaviourController bc) { }

        public override string GetNameForStep() { return "ChooseTargetLocationAir"; }

        public override bool HasAnimation() { return false; }

    }
}
