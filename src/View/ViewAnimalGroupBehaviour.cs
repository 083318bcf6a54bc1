/*
 * Makes a ViewAnimalGroup wander inside its territory. Every 30 to 50 seconds it picks a random
 * territory tile and runs UpdateGroupTarget, which gives each individual its own tile near that
 * target and sends them there one by one with random delays. ViewAnimalGroup also starts
 * UpdateGroupTarget from Init for the home tile. The timer pauses while AnimalController reports
 * that visuals cannot update.
 */
using System;
using Controller;
using Controller.Map;
using DG.Tweening;
using Framework;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    
    public class ViewAnimalGroupBehaviour : MonoBehaviour
    {
        private GameplayTile _currentTargetTile;
        private ViewAnimalGroup _viewAnimalGroup;
        
        //interval
        private FloatRange _moveInterval;
        private float _moveTimer;

        private void Awake()
        {
            _moveInterval = new FloatRange(30, 50);
            // The first wander happens about one second after creation; later ones use the 30–50
            // second range.
            _moveTimer = 1f;

            _viewAnimalGroup = GetComponent<ViewAnimalGroup>();
        }

        private void Update()
        {
            if (!AnimalController.Instance.CanUpdateVisuals)
            {
                return;
            }
            
            _moveTimer -= Time.deltaTime;
            if (_moveTimer <= 0)
            {
                _moveTimer = _moveInterval.ChooseRandom();

                PickNewRandomTargetInTerritory();
            }
        }

        private void PickNewRandomTargetInTerritory()
        {
            Model.Tile newTargetTile = _viewAnimalGroup.AnimalGroup.GetRandomTerritoryPoint();
            // If the chosen territory tile has no gameplay tile, this cycle moves nobody and waits
            // for the next timer.
            GameplayTile gameplayTile = MapController.Instance.GetGameplayTile(newTargetTile.x, newTargetTile.z);
            if (gameplayTile != null)
            {
                StartCoroutine(UpdateGroupTarget(gameplayTile));
            }
        }

        /// <summary>
        /// Planning draws random positions from a radius-3 filled circle around the target. Each
        /// draw is used up whether or not it is accepted, so the loop ends when either positions or
        /// members run out. Members still left over get no move this time.
        /// </summary>
        public IEnumerator UpdateGroupTarget(GameplayTile newTargetTile)
        {
            _currentTargetTile = newTargetTile;

            var plannedTargets = new Dictionary<ViewAnimalIndividual, GameplayTile>();
            var occupiedTiles = new HashSet<GameplayTile>();
            
            var availableGroupMembers = new List<ViewAnimalIndividual>(_viewAnimalGroup.Animals);
            Vector2Int centerCircle = new Vector2Int(newTargetTile.X, newTargetTile.Z);
            var availablePositions = new List<Vector2Int>(CartesianUtils.GetFilledCircle(3, centerCircle));

            while (availablePositions.Count > 0 && availableGroupMembers.Count > 0)
            {
                //take a random individual
                ViewAnimalIndividual individual = RandomUtils.Choose(availableGroupMembers);
                
                //extract a valid spot
                Vector2Int randomValidSpot = availablePositions[UnityEngine.Random.Range(0, availablePositions.Count)];
                availablePositions.Remove(randomValidSpot);

                Model.Tile modelSpot = MapController.Instance.MapState.GetTile(randomValidSpot.x, randomValidSpot.y);

                if (_viewAnimalGroup.AnimalGroup.TerritoryContains(modelSpot))
                {
                    GameplayTile gameTarget = MapController.Instance.GetGameplayTile(randomValidSpot);
                    // A spot is accepted only if it lies in the territory, has a gameplay tile,
                    // suits this individual's movement type and is not already claimed by another
                    // member.
                    if (gameTarget != null && individual.IsMovementType(gameTarget.type) && !occupiedTiles.Contains(gameTarget))
                    {
                        plannedTargets.Add(individual, gameTarget);
                        occupiedTiles.Add(gameTarget);
                        availableGroupMembers.Remove(individual);
                    }
                }
            }

            //send groupies towards their place
            foreach (var plannedMove in plannedTargets)
            {
                var vai = plannedMove.Key;
                var target = plannedMove.Value;

                //random delay
                yield return new WaitForSeconds(UnityEngine.Random.Range(0, 4));

                // During the waits an individual may have been removed or destroyed, so only
                // members still in the group are sent.
                if (_viewAnimalGroup.Animals.Contains(vai))
                {
                    vai.PathToTile(target);
                }
            }
        }
    }
}
