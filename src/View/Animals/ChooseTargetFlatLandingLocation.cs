/*
 * Chooses a ground target from the territory tiles inside distance. The tile's four-way neighbours
 * must all be walkable, and it must lie roughly in front of the animal. Planning first sets the
 * queue's planning mode to the config's default mode, then draws candidates from the herd and
 * validates each one, trying at most 11. The accepted tile's position is moved to the average of
 * its corner verts, at the animal height for that tile, and the step is queued. Execution does
 * nothing and completes at once.
 */
using BitCode;
using Controller.Map;
using Framework;
using System.Collections.Generic;
using UnityEngine;
using View.Tiles;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;

namespace View.Animals
{
    public class ChooseTargetFlatLandingLocation : BehaviourStep 
    {
        [Tooltip("For flying - Sets the target height of the location. Leave as 0 to place at tile height.")]
        public Framework.FloatRange distance;
        public override bool PlanningStep(BehaviourController bc)
        {
            // Set before the search, so the steps planned after this one are planned in the
            // default mode.
            bc.executionQueue.SetPlanningBehaviourMode(bc.AnimalConfig.behaviourSettings.defaultBehaviourMode);

            Vector3 pos = Vector3.zero;

            List<GameplayTile> goodPlaces = bc.Animal.CurrentHerd.GetValidWalkableTilesInTerritory(bc.Animal, distance);
            pos = bc.Animal.CurrentHerd.GetValidNewLocationForAnimal(goodPlaces);


            // At most 11 candidates are tried: the first plus 10 redraws. The eleventh rejection
            // returns false.
            int attempts = 0;
            bool foundGoodPosition = false;
            while (!foundGoodPosition)
            {
                if (ValidatePosition(bc, pos))
                {
                    foundGoodPosition = true;
                }
                else
                {
                    attempts++;
                    if (attempts > 10)
                    {
                        return false;
                    }
                    pos = bc.Animal.CurrentHerd.GetValidNewLocationForAnimal(goodPlaces);
                }
            }
            // Vector3.zero is treated as "no location found".
            if (pos == Vector3.zero)
            {
                return false;
            }

            GameplayTile targetTile = MapController.Instance.GetGameplayTile(pos.x, pos.z);
            
            // now that we've found a flat spot to land, correct the middle-of-tile target position and adjust for height
            Vector3 adjustedPosition = Vector3.zero;
            // The divide by 4 below assumes the tile has four corner verts; their average becomes
            // the new x and z.
            foreach (Vert vert in targetTile.Cell.cornerVerts.Values)
            {
                adjustedPosition += vert.position;
            }
            adjustedPosition /= 4;
            // Only the height comes from the tile lookup; x and z come from the corner average.
            float height = MapController.Instance.GetAnimalHeightFromTile(MapController.Instance.GetGameplayTile(pos.x, pos.z), bc.AnimalConfig);
            pos = new Vector3(adjustedPosition.x, height, adjustedPosition.z);

            bc.targetPosition = pos;

            bc.executionQueue.Add(new BehaviourExecution(this, bc));
            return true;
        }

        public override void StartBehaviourStep(BehaviourController bc)
        {

        }

        public override bool EvaluateCompletion(BehaviourController bc) { return true; }

        public override void RunBehaviourStepUpdate( BehaviourController bc) {}

        public override string GetNameForStep() { return "ChooseTargetFlatLandingLocation"; }

        public override bool HasAnimation() { return false; }

        /// <summary>
        /// Rejects the tile if any four-way neighbour's type is missing from walkableTypes.
        /// </summary>
        bool ValidatePosition(BehaviourController bc, Vector3 pos)
        {
            GameplayTile curEndGameplayTile = MapController.Instance.GetGameplayTile(pos.x, pos.z);
            foreach (TileNeighbourData neighbourData in curEndGameplayTile.GetFourAdjNeighbourTiles())
            {
                if (!bc.AnimalConfig.walkableTypes.Contains(neighbourData.neighbour.type))
                {
                    return false;
                }
            }

            Transform animalTransform = bc.AnimalTransform;
            Vector3 forwardDirection = animalTransform.forward;
            Vector3 destinationDirection = (pos - animalTransform.position);
            destinationDirection.Normalize();
            // The dot product of two unit vectors is the cosine of the angle between them, so 0.4
            // allows about 66 degrees either side of forward. A point straight to the side (dot 0)
            // fails. Both vectors include height, so the angle is measured in 3D.
            if (Vector3.Dot(forwardDirection, destinationDirection) < 0.4f)
            {
                return false;
            }
            return true;
        }
    }
}
