// Stand-in for Steamworks.NET: the Steam client is not running here, so no stats are read or stored and no callback is ever delivered.
using System;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public override string ToString() => m_SteamID.ToString();
    }

    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }

        public static explicit operator ulong(CGameID that) => that.m_GameID;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    /// <summary>Registers a handler for a Steam callback; without a running client it is never called.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate _func;

        public Callback(DispatchDelegate func)
        {
            _func = func;
        }
    }

    public static class SteamUtils
    {
        /// <summary>No client: no app id (0).</summary>
        public static AppId_t GetAppID() => new AppId_t(0);
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() => false;

        public static bool SetAchievement(string pchName) => false;

        public static bool StoreStats() => false;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }
    }
}
