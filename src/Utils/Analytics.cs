/*
 * Sends Unity Analytics custom events for map starts, map completions, tier completions and two
 * button presses, and tags each one with the session's user id. Each method returns early when
 * running in the editor. Each also catches any exception, so a failed report never reaches the
 * caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace Utils
{
    public static class Analytics
    {
        public static void LogStartMap()
        {
            try
            {
                // Editor runs return before any payload is built, so only player builds send
                // events.
                if (Application.isEditor)
                    return;

                // The payload holds only the user id, so the event name is the only thing that
                // tells these reports apart.
                UnityEngine.Analytics.Analytics.CustomEvent("startMap", new Dictionary<string, object>
                {
                    { "id", AnalyticsSessionInfo.userId }
                });
            }
            catch (Exception)
            {
            }
        }

        public static void LogCompleteMap(float totalPlayTime)
        {
            try
            {
                if (Application.isEditor)
                    return;

                // totalPlayTime is sent as the float it was given, in whatever unit the caller
                // measured.
                UnityEngine.Analytics.Analytics.CustomEvent("completeMap", new Dictionary<string, object>
                {
                    { "id", AnalyticsSessionInfo.userId },
                    { "totalPlayTime", totalPlayTime }
                });
            }
            catch (Exception)
            {
            }
        }

        public static void LogPressWishlistButton()
        {
            try
            {
                if (Application.isEditor)
                    return;

                // Same user-id-only payload as the other button event; only the event name
                // differs.
                UnityEngine.Analytics.Analytics.CustomEvent("wishlistButtonPressed", new Dictionary<string, object>
                {
                    { "id", AnalyticsSessionInfo.userId }
                });
            }
            catch (Exception)
            {
            }
        }

        public static void LogPressFactoryButton()
        {
            try
            {
                if (Application.isEditor)
                    return;

                UnityEngine.Analytics.Analytics.CustomEvent("factoryButtonPressed", new Dictionary<string, object>
                {
                    { "id", AnalyticsSessionInfo.userId }
                });
            }
            catch (Exception)
            {
            }
        }


        public static void LogCompleteTier(int tier, int currency, float totalPlayTime)
        {
            try
            {
                if (Application.isEditor)
                    return;

                // Each tier gets its own event name instead of a tier field, so tier 2 sends
                // completeTier2. Any tier other than 1, 2 or 3 matches no case, and nothing is
                // sent.
                switch (tier)
                {
                    case 1:
                        // All three tier events carry the same keys: user id, play time, then the
                        // currency amount passed in.
                        UnityEngine.Analytics.Analytics.CustomEvent("completeTier1", new Dictionary<string, object>
                        {
                            { "id", AnalyticsSessionInfo.userId },
                            { "totalPlayTime", totalPlayTime },
                            { "currency", currency }
                        });
                        break;

                    case 2:
                        UnityEngine.Analytics.Analytics.CustomEvent("completeTier2", new Dictionary<string, object>
                        {
                            { "id", AnalyticsSessionInfo.userId },
                            { "totalPlayTime", totalPlayTime },
                            { "currency", currency }
                        });
                        break;

                    case 3:
                        UnityEngine.Analytics.Analytics.CustomEvent("completeTier3", new Dictionary<string, object>
                        {
                            { "id", AnalyticsSessionInfo.userId },
                            { "totalPlayTime", totalPlayTime },
                            { "currency", currency }
                        });
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
