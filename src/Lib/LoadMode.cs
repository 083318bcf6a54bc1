/*
 * How a level is loaded: generated, from campaign or editor save, or recording.
 */
namespace Lib
{
    public enum LoadMode
    {
        GenerateLevelInEditor,
        LoadCampaignState,
        TutorialVideoRecording,
        DEPRECATED,
        LoadEditorSave,
    }
}
