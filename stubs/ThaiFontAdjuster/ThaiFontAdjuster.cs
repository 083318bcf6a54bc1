// Stand-in for ThaiFontAdjuster: repositioning Thai marks for a font is a rendering step, so text is returned as given.
public static class ThaiFontAdjuster
{
    public static string Adjust(string text) => text;
}
