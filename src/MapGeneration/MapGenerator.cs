/*
 * Builds the map state by handing the game state to the current mission's own map generator.
 */
using Model.State;
using UnityEngine;

namespace MapGeneration
{
    public static class MapGenerator
    {
        public static MapState GenerateMap(GameState gameState)
        {
            return gameState.MissionData.mapGenerator.GenerateMap(gameState);
        }
    }
}
