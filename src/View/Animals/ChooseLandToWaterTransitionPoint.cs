/*
 * Chooses a target on the border between the two tile kinds the animal can move on, for a switch
 * between its default and alternate mode. Planning gathers every edge shared by a target-kind tile
 * in herd range and a four-way neighbour of the other kind. It picks the edge whose first corner
 * is nearest the animal and sets targetPosition to a random point on that edge. It also sets
 * tempTargetPosition to the jittered centre of the target-kind tile. Then it moves targetPosition
 * through that centre to the far side of the tile before queueing the step. Execution only clears
 * the interaction slot and completes at once.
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
    public class ChooseLandToWaterTransitionPoint : BehaviourStep 
    {
        /// <summary>
        /// Compared with the config's default mode: if the two are equal the animal ends on
        /// walkableTypes tiles, otherwise on altmodeWalkableTypes tiles.
        /// </summary>
        public BehaviourMode transitionTo;

        public override bool PlanningStep(BehaviourController bc)
        {
            Type[] targetTileTypes = new Type[0];
            Type[] notTargetTileTypes = new Type[0];
            // The target types are the tiles the animal ends up on; the other list marks the tiles
            // it leaves. An edge counts only where the two kinds touch.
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
            foreach(GameplayTile gt in gameplayTiles)
            {
                foreach(TileNeighbourData tileNeighbour in gt.GetFourAdjNeighbourTiles())
                {
                    if (notTargetTileTypes.Contains(tileNeighbour.neighbour.type))
                    {
                        // check to see which corners the target tile and neighbour share
                        int sharedCornerIndex = 0;
                        Vert v1 = null;
                        Vert v2 = null;
                        Vert[] verts = tileNeighbour.neighbour.Cell.cornerVerts.Values.ToArray();
                        // Counts the neighbour's corner verts that also belong to the target tile
                        // and keeps the first two found as the edge. A third match would be
                        // counted but not stored.
                        for (int j = 0; j < verts.Length; j++)
                        {
                            if (gt.Cell.cornerVerts.Values.Contains(verts[j]))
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

                        // A neighbour sharing fewer than two corner verts produces no line.
                        if (!(v1 == null || v2 == null))
                        {
                            validTransitionLines.Add(new ValidTransitionLine(v1, v2, gt.Cell));
                            Debug.DrawLine(v1.position, v2.position, Color.cyan, 2.0f);
                        } 
                    }
                }
            }

            // If there is no qualifying edge in herd range, the step is refused at planning and
            // nothing is queued.
            if (validTransitionLines.Count < 1)
            {
                return false;
            }
            // Edges are ranked only by the distance from the animal to their first corner, so the
            // chosen edge is the one with the nearest corner1. OrderBy keeps collection order for
            // ties.
            validTransitionLines = validTransitionLines.OrderBy(x => Vector3.Distance(bc.AnimalTransform.position, x.corner1.position)).ToList();

            // choose a point along the transition line to be the target
            Vector3 transitionPoint = validTransitionLines[0].GetRandomPositionOnLine();
            // The height comes from the tile under the chosen point, looked up through
            // MapController, not from the edge verts.
            bc.targetPosition = new Vector3(transitionPoint.x, MapController.Instance.GetAnimalHeightFromTile(MapController.Instance.GetGameplayTile(transitionPoint.x, transitionPoint.z), bc.AnimalConfig), transitionPoint.z);


            // choose a direction for the animal to head in towards when entering the water
            Vert[] transitionTargetVerts = validTransitionLines[0].transitionTarget.cornerVerts.Values.ToArray();
            // The tile centre is the average of its four corners plus up to 0.3 of jitter. The
            // jitter is applied on the horizontal x/z plane.
            Vector2 jitter = Random.insideUnitCircle * 0.3f;
            // The four corners are indexed directly, so the target cell needs at least four corner
            // verts.
            bc.tempTargetPosition = new Vector3(jitter.x, 0f, jitter.y) + (transitionTargetVerts[0].position + transitionTargetVerts[1].position + transitionTargetVerts[2].position + transitionTargetVerts[3].position) / 4;
            // push the animal further into water/land
            Vector3 pos = Vector3.LerpUnclamped(bc.tempTargetPosition, bc.targetPosition, -1f);
            // pos is the edge point reflected through the tile centre, because LerpUnclamped with
            // t = -1 gives 2 × centre − edge. For example, edge x = 10 and centre x = 10.5 give x
            // = 11, deeper into the target tile. Only x and z are taken; the height stays the tile
            // height set above.
            bc.targetPosition = new Vector3(pos.x, bc.targetPosition.y, pos.z);

            Debug.DrawLine(validTransitionLines[0].corner1.position, validTransitionLines[0].corner2.position, Color.magenta, 5.0f);
            Debug.DrawLine(bc.targetPosition, bc.tempTargetPosition, Color.green, 5.0f);

            // The step is queued only after both targetPosition and tempTargetPosition are final.
            bc.executionQueue.Add(new BehaviourExecution(this, bc));

            return true;
        }
        public override void StartBehaviourStep(BehaviourController bc)
        {
            // Targets were fixed during planning, so execution only clears any held interaction
            // slot.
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
