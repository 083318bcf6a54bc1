/*
 * Sends the animal to an interaction slot with the configured tag, picked at random from the slots
 * on tiles in herd range. Planning filters tiles by distance.Min, asks the
 * AnimalInteractionSlotHandler singleton for matching slots, and stores the chosen slot in the
 * queued execution. Execution then takes that stored slot as currentInteractionSlot and re-targets
 * to its position.
 */
using Controller.Map;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class ChooseTargetAnimalInteractionSlot : BehaviourStep
    {
        public InteractionSlotTag interactionTag;
        public Framework.FloatRange distance;

        public override bool PlanningStep( BehaviourController bc)
        {
            int index;
            List<GameplayTile> gameplayTilesInRange = new List<GameplayTile>();
            List<AnimalInteractionSlot> slotsInRange;

            foreach (GameplayTile gt in bc.Animal.CurrentHerd.GetAllGameplayTilesInHerdRange())
            {
                // When Min is above 0, a tile is kept only if its X/Z lies strictly farther than
                // Min from the animal's horizontal position. For example, with Min 2 a tile 2.5
                // away is kept and one exactly 2 away is dropped. With Min of 0 or less, every
                // tile is kept.
                if (distance.Min > 0)
                {
                    Vector3 animalPos = bc.AnimalTransform.position; 
                    if (Vector2.Distance( new Vector2( animalPos.x, animalPos.z), new Vector2( gt.X, gt.Z)) > distance.Min)
                    { 
                        gameplayTilesInRange.Add( gt); 
                    }
                }
                else
                {
                    gameplayTilesInRange.Add( gt);
                }
            }

            slotsInRange = new List<AnimalInteractionSlot>();
            // If the handler singleton is missing, the list stays empty and planning fails just
            // below.
            if (MonoSingleton<AnimalInteractionSlotHandler>.Instance)
            {
                slotsInRange = MonoSingleton<AnimalInteractionSlotHandler>.Instance.GetSlotsFromTileRange( interactionTag, gameplayTilesInRange);
            }

            if (slotsInRange.Count < 1)
            {
                return false;
            }

            // Unity's integer Random.Range excludes the upper bound, so index covers each slot
            // from 0 to Count − 1.
            index = Random.Range( 0, slotsInRange.Count);
            bc.targetPosition = slotsInRange[index].GetSlotPosition();

            // The slot travels with the execution, so the run later uses the slot chosen now even
            // if other planned steps overwrite targetPosition in the meantime.
            bc.executionQueue.Add( new BehaviourExecution( this, bc, slotsInRange[index]));
            return true;
        }
        public override void StartBehaviourStep( BehaviourController bc)
        {
            // Clears any previous slot before taking the stored one, and refreshes targetPosition
            // from that slot when execution starts.
            bc.ClearInteractionSlot();
            bc.currentInteractionSlot = bc.executionQueue.GetCurrentExecution().interactionSlot;
            bc.targetPosition = bc.currentInteractionSlot.GetSlotPosition();
        }

        public override bool EvaluateCompletion( BehaviourController bc ) { return true; }

        public override void RunBehaviourStepUpdate( BehaviourController bc ) {}

        public override string GetNameForStep() { return "ChooseTargetAnimalInteractionSlot"; }

        public override bool HasAnimation() { return false; }
    }
}
