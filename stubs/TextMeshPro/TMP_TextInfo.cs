// Stand-in for TextMeshPro's text info (TMP_TextInfo, TMP_CharacterInfo, TMP_LinkInfo, TMP_MeshInfo): characters, <link> ranges and per-vertex colours read from the text; no glyph layout.
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int vertexIndex;
        public int materialReferenceIndex;
    }

    public struct TMP_LinkInfo
    {
        internal string m_Id;
        internal string m_Text;
        public int linkTextfirstCharacterIndex;

        public string GetLinkID() => m_Id;
        public string GetLinkText() => m_Text;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }
}
