// Stand-in for ArabicSupport's ArabicFixer: shaping Arabic letters for display is a rendering step, so text is returned as given.
namespace ArabicSupport
{
    public static class ArabicFixer
    {
        public static string Fix(string str) => str;
    }
}
