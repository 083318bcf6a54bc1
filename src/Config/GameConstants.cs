/*
 * Holds the game's shared tuning values, file names and setting key strings as static members that
 * other code reads directly. GameConstants mixes compile-time constants with members evaluated on
 * each read. MapSize is a writable static, so GetFlowMapOffset and anything squaring the map size
 * follow its current value. The path and colour properties build a fresh value on every access.
 * SettingsKeys names the stored settings and control bindings, and UsePlayerPrefs splits the keys
 * into one listed subset and all the rest.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Config
{
    public static class GameConstants

    {
        public const float CliffHeight = 1f;
        public const float OceanHeight = -0.5001f;

        public const float CalderaLakeHeight = 2.4f;
        public const int CalderaLakeHeightForAnimals = 2;
        public const int MinTileColliderHeight = 0;

        /// <summary>
        /// Writable, unlike the constants around it, so assigning it changes what every later
        /// reader sees in the same run; the ocean coverage achievement check divides by its square.
        /// </summary>
        public static int MapSize = 64;

        /// <summary>
        /// Maps the current MapSize to a flow map offset. A size of 48 returns -0.1, and any size
        /// not listed, such as 80, falls to the default, which equals the 64 case.
        /// </summary>
        public static float GetFlowMapOffset()
        {
            switch (MapSize)
            {
                case 16:
                    return -0.175f;
                case 32:
                    return -0.125f;
                case 48:
                    return -0.1f;
                case 64:
                    return -0.0875f;
                case 96:
                    return -0.0725f;
                default:
                    return -0.0875f;
            }
        }

        public const float TileTransitionTime = 0.5f;

        public const float WaterTransitionTime = 0.13f;
        public const float LavaTransitionTime = 0.35f;

        public const float BuildingEffectDelay = 1f;

        public static string DataPath => Application.persistentDataPath;
        /// <summary>
        /// Composite format string: the {0} placeholder must be filled, for example with
        /// string.Format, before the path is used.
        /// </summary>
        public static string ProfileDirectoryToInterpolate => Application.persistentDataPath + "/{0}/";

        /// <summary>
        /// Built on the unformatted profile path, so the result still carries {0} and needs the
        /// same formatting.
        /// </summary>
        public static string SeedbankImagesDirectory => ProfileDirectoryToInterpolate + "MapTextures/";

        /// <summary>
        /// Expression-bodied, so a new Color is built on each read and there is no shared instance
        /// to change.
        /// </summary>
        public static Color FadeColour => new Color(0.04705882f, 0.0627451f, 0.0627451f, 1f);

        public static Color CloudWhiteColour => new Color(0.949f, 0.945f, 0.9f, 1f);

        public const string WishlistTerraNil = "https://store.steampowered.com/app/1593030/Terra_Nil/";

        public const int MissionSuccessPercent = 14;
        public const int AnimalSpeciesDiscoveryPercent = 1;

        /// <summary>
        /// Stored without a leading dot, while the file name constants below spell the dot out
        /// themselves.
        /// </summary>
        public const string SaveFileExtention = "save";
        public const string MapStartFilename = "map_start.save";
        /// <summary>
        /// Format string: {0} must be filled in before the name is used.
        /// </summary>
        public const string StartOfTierFilename = "start_of_{0}.save";
        public const string AutosaveFilename = "autosave.save";
        public const string ProfileFilename = "profile.settings";

        /// <summary>
        /// Height step of generated polluted ocean: shallow water sits at this height, deeper water at
        /// two or three times it.
        /// </summary>
        public const int DIRTY_OCEAN_HEIGHT_OFFSET = -1;
    }

    public static class SettingsKeys
    {
        public const string TutorialPlayed = "TutorialPlayed";
        public const string TitleSeen = "TitleSeen";

        public const string ClimateTutorialPlayed = "ClimateTutorialPlayed";
        public const string AnimalTutorialPlayed = "AnimalTutorialPlayed";
        public const string AlwaysShowTutorialOnNewGame = "AlwaysShowTutorialOnNewGame";
        public const string EdgePanningEnabled = "EdgePanningEnabled";

        //graphics
        public const string MaxZoom = "MaxZoom";

        public const string Resolution = "Resolution";
        public const string Fullscreen = "Fullscreen";
        public const string Vsync = "Vsync";
        public const string LodDistance = "LodDistance";

        public const string ForceLinearRenderTextures = "ForceLinearRenderTextures";

        //audio
        public const string MasterVolume = "MasterVolume";

        public const string AmbienceVolume = "AmbienceVolume";
        public const string EffectsVolume = "SFXVolume";
        public const string MusicVolume = "MusicVolume";
        public const string ThunderVolume = "ThunderVolume";

        public const string UiScaling = "UiScaling";

        //game options
        public const string DifficultyPreset = "DifficultyPreset";

        public const string StartingCurrency = "StartingCurrency";
        public const string BuildingCostMultiplier = "BuildingCostMultiplier";
        public const string AnimalHappinessGoalMultiplier = "AnimalHappinessGoalMultiplier";
        public const string AnimalNeedsMultiplier = "AnimalNeedsMultiplier";
        public const string EnableRecyclingModeOnDefeat = "EnableRecyclingModeOnDefeat";
        public const string EnableBuildingUnlocks = "EnableBuildingUnlocks";
        public const string EnableTutorials = "EnableTutorials";
        public const string EnableHints = "EnableHints";
        public const string EnableZenMode = "EnableZenMode";

        //screen
        public const string ScreenWidth = "ScreenWidth";

        public const string ScreenHeight = "ScreenHeight";
        public const string ScreenRefreshRate = "ScreenRefreshRate";
        public const string ScreenFullscreenMode = "ScreenFullscreenMode";

        public const string CheatsEnabled = "CheatsEnabled";

        //Settings
        public const string RecyclingSiloChaining = "RecyclingSiloChaining";

        public const string RecyclingSiloMonorailRecycling = "RecyclingSiloMonorailRecycling";

        /// <summary>
        /// Every control binding key in one array. The referenced constants are compile-time
        /// values, so listing them here before their declarations still gives the final strings.
        /// </summary>
        public static string[] KeyStrings = new string[]
        {
            KeyTier1, KeyTier2, KeyTier3, KeyWeather, KeyHandbook, KeyMultiple, KeyBack, KeyPanUp, KeyPanDown,
            KeyPanLeft, KeyPanRight, KeyResetZoom, KeyRotate,
            KeyZoomIn, KeyZoomOut
        };

        /// <summary>
        /// Returns true only for the graphics and audio keys listed here, plus UI scaling and the
        /// linear render texture flag. Every other key returns false, including MaxZoom and the
        /// screen and game option keys. The comparison is ordinal and case-sensitive, and a null
        /// key throws because Equals is called on it.
        /// </summary>
        public static bool UsePlayerPrefs(string key)
        {
            return key.Equals(Resolution) ||
                   key.Equals(Fullscreen) ||
                   key.Equals(Vsync) ||
                   key.Equals(LodDistance) ||
                   key.Equals(MasterVolume) ||
                   key.Equals(AmbienceVolume) ||
                   key.Equals(EffectsVolume) ||
                   key.Equals(MusicVolume) ||
                   key.Equals(ThunderVolume) ||
                   key.Equals(UiScaling) ||
                   key.Equals(ForceLinearRenderTextures);
        }

        //Misc options
        public const string EnableAbilityPopupsAndTooltips = "EnableAbilityPopupsAndTooltips";

        //Controls
        public const string KeyTier1 = "KeyTier1";

        public const string KeyTier2 = "KeyTier2";
        public const string KeyTier3 = "KeyTier3";
        public const string KeyWeather = "KeyWeather";
        public const string KeyHandbook = "KeyHandbook";
        public const string KeyMultiple = "KeyMultiple";
        public const string KeyBack = "KeyBack";
        public const string KeyPanUp = "KeyPanUp";
        public const string KeyPanDown = "KeyPanDown";
        public const string KeyPanLeft = "KeyPanLeft";
        public const string KeyPanRight = "KeyPanRight";
        public const string KeyResetZoom = "KeyResetZoom";
        public const string KeyRotate = "KeyRotate";
        public const string KeyZoomIn = "KeyZoomIn";
        public const string KeyZoomOut = "KeyZoomOut";

        // misc
        public const string EnableScreenShake = "EnableScreenShake";
    }
}
