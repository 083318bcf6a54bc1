using System;
using Global;
using UnityEngine;
using Utils;
using View.Handlers;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    /// <summary>
    /// Tells the game to spawn a lake. Will miss setting some the tilesToReplaceWithLake, as this step is done
    /// in the Initialize() and not the below update stuff. 
    /// </summary>
    [Serializable]
    public class SpawnLake : PlacementInstruction
    {
        /// <summary>
        /// Starts the lake rising at the tiles recorded for replacement.
        /// </summary>
        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            MonoSingleton<RisingLakeHandler>.Instance.TutorialVideoSpawnLake();
        }
    }
}
