/*
 * Chooses a random airborne destination inside a square around the herd's home tile. The square is
 * clamped to the map, and the destination's horizontal distance from the animal must fall within
 * distance. The height is the config's target flight height added to the home tile's height. Up to
 * 26 random points are tested before planning fails. Execution only clears the interaction slot
 * and logs.
 */
using Config;
using Controller.Map;
using View.Tiles.Gameplay;
using UnityEngine;
using View.Handlers;

namespace View.Animals
{
    public class ChooseTargetLocationAir : BehaviourStep
    {
        [Tooltip("How many tiles away should the new destination be? \n(Both min and max should typically be somewhere between 2 and 12)")]
        public Framework.FloatRange distance;


        public override bool PlanningStep(BehaviourController bc)
        {
            Vector3 pos = Vector3.zero;
            // The square's half-width is 1.5 × herdRange, with an extra +1 on the max side. For
            // example, home X 10 and herdRange 4 give an x range of 4 to 17.
            float xmin = bc.Animal.CurrentHerd.homeTile.X - (AnimalsHandler.Instance.herdRange * 1.5f);
            float xmax = bc.Animal.CurrentHerd.homeTile.X + 1 + (AnimalsHandler.Instance.herdRange * 1.5f);
            // Each bound is clamped to 0..GameConstants.MapSize.
            if (xmin < 0)
            {
                xmin = 0;
            }
            if (xmax > GameConstants.MapSize)
            {
                xmax = GameConstants.MapSize;
            }
            float zmin = bc.Animal.CurrentHerd.homeTile.Z - (AnimalsHandler.Instance.herdRange * 1.5f);
            float zmax = bc.Animal.CurrentHerd.homeTile.Z + 1 + (AnimalsHandler.Instance.herdRange * 1.5f);
            if (zmin < 0)
            {
                zmin = 0;
            }
            if (zmax > GameConstants.MapSize)
            {
                zmax = GameConstants.MapSize;
            }

            Framework.FloatRange xRange = new Framework.FloatRange(xmin, xmax);
            Framework.FloatRange zRange = new Framework.FloatRange(zmin, zmax);

            int attempts = 0;
            pos = new Vector3(xRange.ChooseRandom(), (bc.AnimalConfig.behaviourSettings.targetFlightHeight + bc.Animal.CurrentHerd.homeTile.height), zRange.ChooseRandom());
            // Distance is measured on the x/z plane only, so flight height does not count toward
            // the range.
            while (!distance.InRange(Vector2.Distance(new Vector2(bc.AnimalTransform.position.x, bc.AnimalTransform.position.z), new Vector2(pos.x, pos.z))))
            {
                pos = new Vector3(xRange.ChooseRandom(), (bc.AnimalConfig.behaviourSettings.targetFlightHeight + bc.Animal.CurrentHerd.homeTile.height), zRange.ChooseRandom());

                attempts++;
                // After 25 redraws, meaning 26 points tested, planning gives up and queues
                // nothing.
                if (attempts > 25)
                {
                    return false;
                }
            }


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
