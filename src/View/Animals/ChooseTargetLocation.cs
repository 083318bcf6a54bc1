/*
 * Chooses a destination position for the animal from its herd, using the first option that
 * applies: spawnable tiles within distance, walkable territory tiles within distance, a random
 * position within distance, or any tile in herd range. The result's height is replaced by the
 * animal height for the tile under it. That position becomes targetPosition and the step is
 * queued.
 */
using Config;
using Controller.Map;
using View.Tiles.Gameplay;
using UnityEngine;
using View.Handlers;


namespace View.Animals
{
    public class ChooseTargetLocation : BehaviourStep 
    {
        [Tooltip("Does it have to be a walkable tile? (You almost always want this to be true)")]
        public bool mustBeWalkable = true;
        [Tooltip("Does it have to be a spawnable tile? (Rarely used)")]
        public bool mustBeSpawnable = false;
        [Tooltip("How many tiles away should the new destination be? \n(Both min and max should typically be somewhere between 0 and 6)")]
        public Framework.FloatRange distance;


        public override bool PlanningStep(BehaviourController bc)
        {
            Vector3 pos = Vector3.zero;
            // mustBeSpawnable takes priority over mustBeWalkable. When both are false, a 0–0
            // distance range falls back to any tile in herd range.
            if (mustBeSpawnable)
            {
                pos = bc.Animal.CurrentHerd.GetValidNewLocationForAnimal(bc.Animal.CurrentHerd.GetValidSpawnableGameplayTilesForAnimal(bc.Animal, distance));
            }
            else if (mustBeWalkable)
            {
                pos = bc.Animal.CurrentHerd.GetValidNewLocationForAnimal(bc.Animal.CurrentHerd.GetValidWalkableTilesInTerritory(bc.Animal, distance));
            }
            else if (distance.Min != 0.0f || distance.Max != 0.0f)
            {
                pos = bc.Animal.CurrentHerd.FindRandomPositionForAnimal(bc.Animal, distance);
            }
            else
            {
                pos = bc.Animal.CurrentHerd.GetValidNewLocationForAnimal(bc.Animal.CurrentHerd.GetAllGameplayTilesInHerdRange());
            }


            // Vector3.zero counts as "no position found", so the step is refused and nothing is
            // queued.
            if (pos == Vector3.zero)
            {
                return false;
            }

            float height = MapController.Instance.GetAnimalHeightFromTile(MapController.Instance.GetGameplayTile(pos.x, pos.z), bc.AnimalConfig);
            pos = new Vector3( pos.x, height, pos.z);
            bc.targetPosition = pos;

            bc.executionQueue.Add(new BehaviourExecution(this, bc));
            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {
            // Planning already fixed the target; execution only clears any held slot and logs.
            bc.ClearInteractionSlot();
            AnimalBehaviourDebug.StartBehaviourStartStepMessage( bc, this);
        }

        public override bool EvaluateCompletion(BehaviourController bc) { return true; }

        public override void RunBehaviourStepUpdate( BehaviourController bc) {}

        public override string GetNameForStep() { return "ChooseTargetLocation"; }

        public override bool HasAnimation() { return false; }

    }
}
