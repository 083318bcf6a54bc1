/*
 * Builds a small fixed test map, drawing randomness only inside the obstacle setup: obstacles with
 * the edges cleared, one rock cluster at (6, 12), and a fissure at (12, 6) whose buildings are
 * collected into a list that the returned MapState creates on load.
 */
using System.Collections.Generic;
using Global;
using MapGeneration;
using Model;
using Model.State;
using Utils;

namespace MapGeneration.Generators;

public class FXtestMissionGenerator : IGenerator
{
	public MapState GenerateMap(GameState gameState)
	{
		MapGenData mapData = new MapGenData(global::Config.GameConstants.MapSize);
		List<MapState.BuildingInstantiationData> buildingsToInstantiateOnLoad = new List<MapState.BuildingInstantiationData>();
		ObstacleCreator.SetUpMapAndCreateObstacles(mapData, clearEdges: true, gameState);
		RockCreator.CreateRockCluster(mapData, new UnityEngine.Vector2Int(6, 12), 2, 0);
		FissureCreator.CreateFissureAt(mapData, ref buildingsToInstantiateOnLoad, 12, 6, true);
		// This writes to the player's profile settings rather than the map, turning edge panning
		// off as a side effect of generating this map.
		MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.SetBoolSetting("EdgePanningEnabled", val: false);
		return new MapState(mapData.tiles, mapData.seed)
		{
			buildingsToInstantiateOnLoad = buildingsToInstantiateOnLoad
		};
	}
}
