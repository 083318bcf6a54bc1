// Stand-in for TextMeshPro's option enums (FontStyles, TextAlignmentOptions, TextOverflowModes, TMP_VertexDataUpdateFlags): plain values.
namespace TMPro
{
    [System.Flags]
    public enum FontStyles { Normal = 0, LowerCase = 1 << 3, UpperCase = 1 << 4 }

    public enum TextAlignmentOptions { TopLeft = 0, Center, Right }

    public enum TextOverflowModes { Overflow = 0 }

    [System.Flags]
    public enum TMP_VertexDataUpdateFlags { None = 0, Colors32 = 1 << 4 }
}
