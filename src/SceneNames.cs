/*
 * Scene names as string constants, for loading scenes by name without repeating literals.
 */
using Framework;
using Model;

/// <summary>
/// Each value must match a scene name exactly, or a lookup by that name finds nothing.
/// </summary>
public static class SceneNames
{
    public const string SplashScreen = "SplashScreen";
    public const string MainMenu = "MainMenu";
    public const string TransitionalLoadingScreen = "TransitionalLoadingScreen";
    public const string IntroCinematicc = "Intro_Cinematicc";
    public const string Main = "Main";
    public const string WorldMap = "WorldMap";
    public const string TempResolutionScene = "TempResolutionScene"; // Screenshot tool helper scene
    public const string FadeInScene = "FadeInScene"; // Special scene for fade ins
    public const string RecordingScene = "RecordingScene";
    public const string LoadingScreen = "LoadingScreen";
}
