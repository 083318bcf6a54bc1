// Stand-in for TextMeshPro's TMP_FontAsset: a named font asset, loaded like any other asset; holds no glyphs.
namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.ScriptableObject { }
}
