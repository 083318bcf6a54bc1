/*
 * Stores the Detector given to AddDetector, but its drawing overrides, including OnGUI, are empty,
 * so it draws nothing.
 */
using Photography;

namespace RenmeVia;

public class PhotoImageDetectionGUI : DebugOnGui
{
    Detector detector;

    public void AddDetector(Detector newDetector)
    {
        detector = newDetector;
    }

    protected override void DrawDebugInfo()
    {
    }

    protected override void OnGUI()
    {
    }
}
