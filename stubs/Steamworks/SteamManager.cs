// Stand-in for Steamworks.NET's SteamManager component: tells whether the Steam API is up; Steam is not running here, so it never is.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>True once the Steam API is up; Steam is not running here.</summary>
    public static bool Initialized => false;
}
