/*
 * A singleton asset holding every mission's MissionData and looking it up by mission key.
 */
using System.Collections.Generic;
using System.Linq;
using Framework;
using Model;

namespace Data
{
    public class MissionConfig : ScriptableObjectSingleton<MissionConfig>
    {
        public MissionData[] missionData;

        /// <summary>
        /// Skips null entries and returns the first match. A missing mission returns null and logs
        /// an error only the first time that mission is asked for.
        /// </summary>
        public MissionData GetDataForKey(Model.Mission mission)
        {
            foreach (var m in missionData)
            {
                if (m == null) continue;
                if (mission == m.mission)
                {
                    return m;
                }
            }

            if (!_missingErrors.Contains(mission))
            {
                _missingErrors.Add(mission);
                UnityEngine.Debug.LogError($"Mission data does not exist for: {mission}");
            }

            return null;
        }

        /// <summary>
        /// Remembers which missions have already been reported, so repeated failed lookups log once
        /// each.
        /// </summary>
        HashSet<Mission> _missingErrors = new HashSet<Mission>();
    }
}
