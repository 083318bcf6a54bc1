/*
 * Does its work in StartBehaviourStep at execution time, not at planning, so the inherited
 * PlanningStep only queues the step. It finds edges between target-kind tiles in herd range and
 * neighbours of the other kind, takes the edge whose first corner is nearest the animal, and
 * targets a random point on it at the animal's current height. It then pushes targetPosition back
 * across the edge, away from the target tile's centre, which it keeps in tempTargetPosition. If no
 * edge is found, it stops the whole behaviour.
 */
using Config;
using Controller.Map;
using Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using View.Tiles;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;

namespace View.Animals
{
    public class ChooseWaterToLandTransitionPoint : BehaviourStep 
    {
        public BehaviourMode transitionTo;
        /// <summary>
        /// Besides its tooltip, the only place this value is read here is as the on-screen duration
        /// of the yellow debug lines.
        /// </summary>
        [Tooltip("Will set the jump-out-of-water-spot to be this many tiles from the edge of land multipled by 0.5\nSetting it to 2 will make the animal jump from 1 tile distance away.")]
        public float distanceFromLandToJumpFrom;

        public override void StartBehaviourStep(BehaviourController bc)
        {
            Type[] targetTileTypes = new Type[0];
            Type[] notTargetTileTypes = new Type[0];
            if (bc.AnimalConfig.behaviourSettings.defaultBehaviourMode != this.transitionTo) // if transitioning to water
            {
                targetTileTypes = bc.AnimalConfig.altmodeWalkableTypes;
                notTargetTileTypes = bc.AnimalConfig.walkableTypes;
            }
            else // if transitioning to land
            {
                targetTileTypes = bc.AnimalConfig.walkableTypes;
                notTargetTileTypes = bc.AnimalConfig.altmodeWalkableTypes;
            }

            List<ValidTransitionLine> validTransitionLines = new List<ValidTransitionLine>();
            IEnumerable<GameplayTile> gameplayTiles = bc.Animal.CurrentHerd.GetAllGameplayTilesInHerdRange().Where(x => targetTileTypes.Contains(x.type));
            foreach (GameplayTile gt in gameplayTiles)
            {
                foreach (TileNeighbourData tileNeighbour in gt.GetFourAdjNeighbourTiles())
                {
                    if (notTargetTileTypes.Contains(tileNeighbour.neighbour.type))
                    {
                        // check to see which corners the target tile and neighbour share
                        int sharedCornerIndex = 0;
                        Vert v1 = null;
                        Vert v2 = null;
                        Vert[] verts = tileNeighbour.neighbour.Cell.cornerVerts.Values.ToArray();
                        // Uses the same shared-corner test as the land-to-water step: the first
                        // two neighbour corner verts that also belong to the target tile form the
                        // edge.
                        for (int j = 0; j < verts.Length; j++)
                        {
                            if (gt.Cell.cornerVerts.Values.Contains( verts[j]))
                            {
                                if (sharedCornerIndex == 0)
                                {
                                    v1 = verts[j];
                                }
                                else if (sharedCornerIndex == 1)
                                {
                                    v2 = verts[j];
                                }
                                sharedCornerIndex += 1;
                            }
                        }

                        if (!(v1 == null || v2 == null))
                        {
                            validTransitionLines.Add(new ValidTransitionLine( v1, v2, gt.Cell));
                            Debug.DrawLine(v1.position, v2.position, Color.yellow, this.distanceFromLandToJumpFrom);
                        }
                    }
                }
            }

            // With no edge, StopBehaviour clears the queue and finishes the behaviour, and no
            // target is set.
            if (validTransitionLines.Count < 1)
            {
                this.StopBehaviour( bc);
                return;
            }
            validTransitionLines = validTransitionLines.OrderBy(x => Vector3.Distance(bc.AnimalTransform.position, x.corner1.position)).ToList();

            // choose a point along the transition line to be the target
            Vector3 transitionPoint = validTransitionLines[0].GetRandomPositionOnLine();
            // Keeps the animal's current height rather than a tile height.
            bc.targetPosition = new Vector3( transitionPoint.x, bc.AnimalTransform.position.y, transitionPoint.z);


            // choose a direction for the animal to head in towards when entering the water
            Vert[] transitionTargetVerts = validTransitionLines[0].transitionTarget.cornerVerts.Values.ToArray();
            // The four corners are indexed directly, so the cell needs at least four corner verts,
            // and no jitter is added. The lerp that follows uses t = -2, giving 3 × edge − 2 ×
            // centre. For example, edge x = 10 and centre x = 10.5 give x = 9, on the side being
            // left. All three components, height included, are extrapolated.
            bc.tempTargetPosition = (transitionTargetVerts[0].position + transitionTargetVerts[1].position + transitionTargetVerts[2].position + transitionTargetVerts[3].position) / 4;
            // push the animal further into water/land
            bc.targetPosition = Vector3.LerpUnclamped(bc.targetPosition, bc.tempTargetPosition, -2f);

            Debug.DrawLine(validTransitionLines[0].corner1.position, validTransitionLines[0].corner2.position, Color.green, 8.0f);
            
            // Reached only when a target was found, because the no-edge path returns earlier.
            bc.ClearInteractionSlot();
        }

        public override bool EvaluateCompletion(BehaviourController bc) 
        { 
            return true; 
        }

        public override void RunBehaviourStepUpdate( BehaviourController bc)
        {

        }

        public override string GetNameForStep() { return "ChooseLandToWaterTransitionPoint"; }

        public override bool HasAnimation() { return false; }
    }
}
