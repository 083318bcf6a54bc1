/*
 * Lists a campaign's missions together with their unlock requirements and answers queries over
 * that list, in list order: which missions are open from the start, what a mission requires, and
 * which missions depend on a given one. A mission flagged unlockRequirementAll counts as requiring
 * every other mission in the campaign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using UnityEngine;

namespace Data
{
    [CreateAssetMenu(fileName = "CampaignData", menuName = "Terra Nil/New Campaign Data")]
    public class CampaignData : ScriptableObject
    {
        public List<MissionWithUnlocks> missions;

        public bool HasMission(Mission mission)
        {
            foreach (var m in missions)
            {
                if (m.mission == mission)
                    return true;
            }

            return false;
        }

        public IEnumerable<Mission> GetMissions()
        {
            foreach (var m in missions)
            {
                yield return m.mission;
            }
        }
        
        public IEnumerable<Mission> GetStartingMissions()
        {
            foreach (var m in missions)
            {
                // && binds tighter than ||, so a mission starts unlocked when its requirements are
                // null, or when they are empty and unlockRequirementAll is off; with null
                // requirements it counts as a starting mission even if the flag is on.
                if (m.unlockRequirements == null || m.unlockRequirements.Length == 0 && !m.unlockRequirementAll) 
                    yield return m.mission;
            }
        }

        /// <summary>
        /// Only the first entry for the mission is used, and yield break stops after it; a mission
        /// not in the list yields nothing.
        /// </summary>
        public IEnumerable<Mission> GetMissionRequirements(Mission mission)
        {
            foreach (var m in missions)
            {
                if (m.mission == mission)
                {
                    if (m.unlockRequirementAll)
                    {
                        // With unlockRequirementAll, every other mission in the list is a
                        // requirement, and the mission itself is excluded.
                        foreach (var missionWithUnlocks in missions)
                        {
                            if (missionWithUnlocks.mission != mission)
                                yield return missionWithUnlocks.mission;
                        }
                    }
                    else if (m.unlockRequirements != null)
                    {
                        foreach (var requirement in m.unlockRequirements)
                        {
                            yield return requirement;
                        }
                    }

                    yield break;
                }
            }
        }
        
        /// <summary>
        /// Reverse lookup: missions flagged unlockRequirementAll always depend on the given
        /// mission, and the others depend on it only if their requirements array lists it. The
        /// mission never counts as depending on itself.
        /// </summary>
        public IEnumerable<Mission> GetMissionsWithRequirement(Mission missionRequirement)
        {
            foreach (var m in missions)
            {
                if (m.mission == missionRequirement) continue;
                if (m.unlockRequirementAll)
                {
                    yield return m.mission;
                }
                else if (m.unlockRequirements.Contains(missionRequirement))
                {
                    yield return m.mission;
                }
            }
        }
    }
}
