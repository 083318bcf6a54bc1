/*
 * Asset describing one building's tutorial-video setup that applies to several regions.
 * ToSingleRegionSteps splits it into one SingleRegionPlacementSteps per region. Each of these
 * carries the same building, video part, ground settings, tile overrides and both instruction
 * lists, ready for RecordingData.GetStepsToRecord to gather.
 */
using System.Collections.Generic;
using Data.TutorialVideoRecoding.PlacementInstructions;
using Model;
using Model.State;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Data.TutorialVideoRecoding
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "New MapPlacementSteps", menuName = "Terra Nil/New MapPlacementSteps")]
    public class MapPlacementSteps : SerializedScriptableObject
    {
        public Type building;
        public Region[] regions;
        public int videoPart = 1;
        public Type groundInitializationType;
        public int groundInitializationHeight;
        public Dictionary<Type, Type> tileTypeOverride;
        public List<PlacementInstruction> preVideoInitializationInstructions = new List<PlacementInstruction>();
        public List<PlacementInstruction> videoPlacementSteps = new List<PlacementInstruction>();

        /// <summary>
        /// Gives one entry per element of regions, in order; an empty array gives an empty list and
        /// a repeated region gives repeated entries.
        /// </summary>
        public List<SingleRegionPlacementSteps> ToSingleRegionSteps()
        {
            List<SingleRegionPlacementSteps> singleSteps = new List<SingleRegionPlacementSteps>();
            foreach (Region region in regions)
            {
                // The dictionary and both lists are copied by reference, so every per-region entry
                // shares them with this asset and with each other; editing one instruction list
                // changes it for all regions.
                singleSteps.Add(new SingleRegionPlacementSteps()
                {
                    buildingType = building,
                    videoPart = videoPart,
                    region = region,
                    groundInitializationHeight = groundInitializationHeight,
                    groundInitializationType = groundInitializationType,
                    tileTypeOverride = tileTypeOverride,
                    preVideoInitializationInstructions = preVideoInitializationInstructions,
                    videoPlacementSteps = videoPlacementSteps,
                });
            }
            return singleSteps;
        }

        /// <summary>
        /// Flat per-region copy of the asset's settings.
        /// </summary>
        [System.Serializable]
        public struct SingleRegionPlacementSteps
        {
            public Type buildingType;
            public int videoPart;
            public Region region;
            public Type groundInitializationType;
            public int groundInitializationHeight;
            public Dictionary<Type, Type> tileTypeOverride;
            public List<PlacementInstruction> preVideoInitializationInstructions;
            public List<PlacementInstruction> videoPlacementSteps;
        }
    }
}
