/*
 * Placement step that puts a building of buildingType on coords. Steps with time at or below zero
 * queue the building in the game state for instantiation on load; later steps place it at once
 * through GameController.
 */
using System;
using Controller;
using Controller.Map;
using Framework;
using Global;
using Model;
using Model.Buildings;
using Model.State;
using UnityEngine;
using View.Handlers;
using Utils;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    [Serializable]
    public class PlaceBuilding : PlacementInstruction
    {
        [SerializeField] private Model.Type buildingType;
        
        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            Tile tile = MonoSingleton<MapController>.Instance.MapState.GetTile(coords);
            // Coordinates off the map do nothing, in either branch.
            if (tile == null)
                return;
            
            if (time <= 0f)
            {
                var buildingInstantiationData = new MapState.BuildingInstantiationData(buildingType, coords.x, coords.y);
                MonoSingleton<GameController>.Instance.GameState.mapState.buildingsToInstantiateOnLoad.Add(buildingInstantiationData);
                
                return;
            }

            // BuildingFactory builds the building from type and coordinates before GameController
            // places it.
            MonoSingleton<GameController>.Instance.PlaceBuilding(BuildingFactory.CreateBuilding(buildingType, coords.x, coords.y), false, true, false);
        }
    }
}
