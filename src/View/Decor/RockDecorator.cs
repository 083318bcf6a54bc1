/*
 * Spawns one rock under a gameplay tile and uses mossy prefabs once the climate blackboard flag
 * named by keyToWatch is set. On Start it builds the rock. If the flag is still false, it then
 * polls every 0.33 seconds after a random first delay of 0.33 to 3 seconds. When the flag turns
 * true, it rebuilds with mossy prefabs and stops polling. Each build clears parent first, so only
 * one rock exists at a time.
 */
using Controller;
using Framework;
using UnityEngine;
using View.Tiles;
using View.Tiles.Gameplay;

namespace View.Decor
{
    public class RockDecorator : MonoBehaviour
    {
        [SerializeField] private Framework.FloatRange possibleScale = new Framework.FloatRange(1,1);
        [SerializeField] private GameObject[] fullRocks;
        [SerializeField] private GameObject[] halfRocks; 
        [SerializeField] private GameObject[] fullRocksMossy;
        [SerializeField] private GameObject[] halfRocksMossy;
        [SerializeField] private string keyToWatch;
        [SerializeField] private Transform parent;

        private GameplayTile _gameplayTile;

        void Start()
        {
            _gameplayTile = GetComponentInParent<GameplayTile>();

            if (!_gameplayTile) return;
            
            SpawnChildren();
            
            // No polling starts when the flag is already set, because the mossy rock has just been
            // built.
            if(!GameController.Instance.GameState.climateState.ClimateBlackboard.GetValue(keyToWatch))
                InvokeRepeating(nameof(ThresholdCheck), Random.Range(0.33f, 3f ), 0.33f);
        }

        /// <summary>
        /// Called by InvokeRepeating and returns early while the flag is still false.
        /// </summary>
        private void ThresholdCheck()
        {
            if(!GameController.Instance.GameState.climateState.ClimateBlackboard.GetValue(keyToWatch)) 
                return;
            
            SpawnChildren();
            // Cancelling right after the respawn means the mossy swap happens once.
            CancelInvoke(nameof(ThresholdCheck));
        }
        
        private void SpawnChildren()
        {
            DeleteObjects();

            if (GameController.Instance.GameState.climateState.ClimateBlackboard.GetValue(keyToWatch))
            {
                SpawnRocks(fullRocksMossy, halfRocksMossy);
                return;
            }

            SpawnRocks(fullRocks, halfRocks);
        }

        private void SpawnRocks(GameObject[] full, GameObject[] half)
        {
            // All eight neighbours must be Rock, and the scan stops at the first neighbour that is
            // not.
            bool allAdjRock = true;
            foreach (var neighbour in _gameplayTile.GetEightAdjNeighbourTiles())
            {
                if (neighbour.neighbour.type != Model.Type.Rock)
                {
                    allAdjRock = false;
                    break;
                }
            }

            // Only a fully enclosed tile may get a half rock, with a 25% chance. For example,
            // Random.value 0.1 picks a half rock, while 0.3 falls through to a full one.
            if (allAdjRock && Random.value < 0.25f)
            {
                // Integer Random.Range excludes its upper bound, so the index stays inside a
                // non-empty array.
                SpawnRock(half[Random.Range(0, half.Length)]);
                return;
            }
        
            SpawnRock(full[Random.Range(0, full.Length)]);
        }

        private void SpawnRock(GameObject prefab)
        {
            var obj = Instantiate(prefab, parent);
            obj.transform.localPosition = Vector3.zero.WithY(0.1f);
            // The scale comes from possibleScale, whose default range is 1 to 1.
            obj.transform.SetScale(possibleScale.ChooseRandom());
        }

        private void DeleteObjects() => parent.DestroyChildren();
        
    }
}
