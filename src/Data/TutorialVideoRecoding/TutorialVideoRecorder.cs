/*
 * Scene singleton handed to every PlacementInstruction.Execute; GetMapState returns null and
 * SetupMissionData has an empty body.
 */
using Model;
using Model.State;
using UnityEngine;

namespace Data.TutorialVideoRecoding
{
    public class TutorialVideoRecorder : Utils.MonoSingleton<TutorialVideoRecorder>
    {
        public MapState GetMapState() => null;

        public void SetupMissionData(MissionData missionData)
        {
        }
    }
}
