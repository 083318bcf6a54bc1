using System;
using Controller;
using Model;
using UnityEngine;
using Utils;
using View.Buildings;
using Random = UnityEngine.Random;

namespace View.Decor
{
    /// <summary>
    /// This makes sure that any trees that spawn during a new game are the same as when spawned via the climate tree spawner
    /// </summary>
    public class ClimateVegetationSyncer : MonoBehaviour
    {
        [SerializeField] private string thresholdToWatch;
        [SerializeField] private bool mustBeAboveNum;
        [SerializeField] private float mustBeAbove;

        private float _timer;
        
        /// <summary>
        /// If the threshold is already set when the tile loads, the decorator has shown the final
        /// visuals, so this is not needed.
        /// </summary>
        void Start()
        {
            if (MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.GetValue(
                    thresholdToWatch))
            {
                enabled = false;
            }

            // A random first delay keeps many syncers from rebuilding tiles on the same frame.
            _timer = Random.Range(0.33f, 5.0f);
        }

        // We're not destroying this object here because we want to make sure the spawners are done changing things (avoid a conflict between spawners and this).
        private void Update()
        {
            _timer -= Time.deltaTime;

            if (_timer <= 0)
            {
                _timer = Random.Range(1.0f, 3.0f);
                if (MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.GetValue(
                        thresholdToWatch))
                {
                    // The height check is only applied when mustBeAboveNum is set, which matches
                    // the spawner's filter.
                    if (!mustBeAboveNum || (mustBeAboveNum && transform.position.y > mustBeAbove))
                    {
                        View.Tiles.Gameplay.GameplayTile tile = GetComponentInParent<View.Tiles.Gameplay.GameplayTile>();
                        // Rebuilds the tile decor so that a new game shows the same vegetation the
                        // spawner would have produced.
                        tile.UpdateVisuals(tile.type, Region.None);
                        if (tile.type.IsMonorailNode() && tile.GetComponent<ViewMonorailPylon>())
                        {
                            // Rebuilding the visuals replaces the children, so the pylon
                            // connections have to be refreshed.
                            tile.GetComponent<ViewMonorailPylon>().RefreshConnections();
                        }
                        enabled = false;
                    }
                }
            }
        }
    }
}
