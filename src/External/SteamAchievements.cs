/*
 * Implements the achievement platform on the Steamworks API. Init registers callbacks for stored
 * achievements and received stats, and Update asks Steam for current stats every 30 seconds.
 * CompleteAchievement sets and stores an achievement only when Steam reports it as not yet
 * achieved. Each entry point and callback first checks SteamManager.Initialized and does nothing,
 * or returns false, when Steam is not running.
 */
using Steamworks;
using Utils;
using UnityEngine;

namespace External
{
    public class SteamAchievements : IAchievementPlatform
    {
        Steamworks.CGameID _gameID;
        /// <summary>
        /// Starts at 30, so the first stats request is sent 30 seconds after updates begin, not on
        /// the first frame.
        /// </summary>
        float _refreshStatsTimer = 30f;

        /// <summary>
        /// Kept in fields so the callback registrations stay referenced for as long as this object
        /// is.
        /// </summary>
        private Callback<UserAchievementStored_t> _userAchievementStoredCallback;
        private Callback<UserStatsReceived_t> _userStatsReceivedCallback;

        public void Init()
        {
            // When Steam is not running, no callbacks are registered and _gameID keeps its default
            // value.
            if (!EnsureSteamworksIsRunning()) {return;}
            
            _gameID = new CGameID(SteamUtils.GetAppID());

            _userAchievementStoredCallback = new Callback<UserAchievementStored_t>(OnAchievementStored);
            _userStatsReceivedCallback = new Callback<UserStatsReceived_t>(OnUserStatsReceived);
        }

        public void Update()
        {
            _refreshStatsTimer -= Time.deltaTime;
            
            if (_refreshStatsTimer <= 0f)
            {
                // Reset before the Steam check, so without Steam the warning is logged once per 30
                // seconds rather than every frame.
                _refreshStatsTimer = 30f;
                if (!EnsureSteamworksIsRunning()) {return;}
                
                SteamUserStats.RequestCurrentStats();
            }
        }

        public bool CompleteAchievement(Achievement achievement)
        {
            if (!EnsureSteamworksIsRunning()) {return false;}
            // An achievement that is already set returns false without storing. The enum member's
            // name is used as the Steam achievement ID, so renaming a member changes which
            // achievement is set.
            if (GetAchievementState(achievement)){return false;}
            
            SteamUserStats.SetAchievement(achievement.ToString());
            SteamUserStats.StoreStats();
            return true;
        }

        public bool GetAchievementState(Achievement achievement)
        {
            if (!EnsureSteamworksIsRunning()) {return false;}
            SteamUserStats.GetAchievement(achievement.ToString(), out var pchAchieved);
            return pchAchieved;
        }

        private void OnAchievementStored(UserAchievementStored_t callback)
        {
            if (!EnsureSteamworksIsRunning()) {return;}
            
            // Ignores callbacks for other app IDs. A zero max progress is logged as an unlock and
            // anything else as a progress update.
            if ((ulong)_gameID == callback.m_nGameID)
            {
                if (callback.m_nMaxProgress == 0)
                {
                    Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' unlocked!");
                }
                else
                {
                    Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' progress callback, (" + callback.m_nCurProgress + "," + callback.m_nMaxProgress + ")");
                }
            }
        }
        
        private void OnUserStatsReceived(UserStatsReceived_t pCallback)
        {
            if (!EnsureSteamworksIsRunning()) {return;}
            
            if ((ulong)_gameID == pCallback.m_nGameID)
            {
                if (EResult.k_EResultOK == pCallback.m_eResult)
                {
                    Debug.Log($"Received stats and achievements from Steam for {pCallback.m_steamIDUser}");
                }
                else
                {
                    Debug.Log("RequestStats - failed, " + pCallback.m_eResult + " " + pCallback.m_steamIDUser + " " + pCallback.m_nGameID);
                }
            }
        }

        bool EnsureSteamworksIsRunning()
        {
            if (!SteamManager.Initialized)
            {
                Debug.Log("Steamworks is not running".Red().Bold());
                return false;
            }

            return true;
        }
    }
}
