// Stand-in for Steamworks.NET's SteamManager component: starts the Steam API when there is a client; here there is none, so it never initializes.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>True once the Steam API is up; Steam is not running here.</summary>
    public static bool Initialized => false;
}
