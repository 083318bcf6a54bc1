/*
 * Runs Arabic text through ArabicSupport.ArabicFixer while keeping a color tag intact, and bolds a
 * profile name inside a formatted line. Tagged text is stripped of all markup and fixed as a
 * whole. The colored span is fixed separately, found inside that result, and wrapped again using
 * the first tag's hex value.
 */
using System.Text.RegularExpressions;
using Utils;

namespace RenmeVia.Utils;

public static class ArabicHelpers
{
    private const string colorTag = "<color=#";
    private const int hexColorLength = 6;

    public static string FixStringWithColorTags(string unFixedArabicWithColorTags)
    {
        // Untagged text is fixed directly; tagged text is split up so the fixer never sees markup.
        if (!unFixedArabicWithColorTags.Contains(colorTag))
            return ArabicSupport.ArabicFixer.Fix(unFixedArabicWithColorTags);

        var strippedText = StripTags(unFixedArabicWithColorTags);
        var textToColor = GetTextToColor(unFixedArabicWithColorTags);
        // Only the first color tag's value is used, e.g. "<color=#FF0000>x</color>" yields
        // "FF0000", the six characters after "<color=#".
        var colorHex = GetHexColor(unFixedArabicWithColorTags);
        var arabic = ArabicSupport.ArabicFixer.Fix(strippedText);
        var arabicToColor = ArabicSupport.ArabicFixer.Fix(textToColor);

        return ReplaceWithColor(arabic, arabicToColor, colorHex);
    }

    public static string FormatProfileName(string profile, string gameManagerProfileName)
    {
        var formatted = ArabicSupport.ArabicFixer.Fix(string.Format(profile, gameManagerProfileName));
        var nameWithoutModifiers = ArabicSupport.ArabicFixer.Fix(gameManagerProfileName);
        // The name is fixed on its own so that its fixed form can be found inside the fixed line
        // and wrapped with Bold.
        return formatted.Replace(nameWithoutModifiers, nameWithoutModifiers.Bold());
    }

    static string GetHexColor(string formattedWithColor)
    {
        if (!formattedWithColor.Contains(colorTag))
            return formattedWithColor;

        var indexOfColor = formattedWithColor.IndexOf(colorTag, System.StringComparison.Ordinal);
        return formattedWithColor.Substring(indexOfColor + colorTag.Length, hexColorLength);
    }

    /// <summary>
    /// The lazy pattern removes each tag separately instead of everything from the first "&lt;" to
    /// the last "&gt;".
    /// </summary>
    static string StripTags(string formattedWithXML)
        => Regex.Replace(formattedWithXML, @"<.*?>", string.Empty);

    static string GetTextToColor(string formattedWithXML)
        => StripTags(new Regex(@"(?:<color.*?>)(.*?)(?:<\/color>)").Match(formattedWithXML).ToString());

    /// <summary>
    /// Every occurrence of the colored text in the target is wrapped, not only the first.
    /// </summary>
    static string ReplaceWithColor(string targetString, string arabicToColor, string color)
        => targetString.Replace(arabicToColor, "<color=#" + color + ">" + arabicToColor + "</color>");
}
