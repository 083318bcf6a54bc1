/*
 * Highlights the TextMeshPro link under the mouse by recoloring its glyph vertices, and puts back
 * the earlier color of the previously highlighted link when the pointer leaves it or moves to
 * another link. HighLightLink is called repeatedly with the same Link passed by ref. That struct
 * carries the last link index, its character range and the color to restore between calls.
 * ChangeTextColor does the actual recoloring for both highlighting and restoring, then uploads
 * only the color data to the mesh.
 */
using TMPro;
using UnityEngine;
using View.Handlers;

namespace Handbook.Content
{
    public static class LinkUtilities
    {
        /// <summary>
        /// State carried between HighLightLink calls. Create it with prevIndex -1 for the no-link
        /// state, because a zero-initialized Link has PrevIndex 0 and would match link 0.
        /// </summary>
        public struct Link
        {
            public int PrevIndex;
            public int PrevCharacter;
            public int PrevCharacterLength;
            /// <summary>
            /// Color of the first vertex of the link's first character, sampled before
            /// highlighting. On restore this single color is written over the whole range.
            /// </summary>
            public Color32 OriginalColor;

            public Link(
                int prevIndex = -1,
                int prevCharacter = 0,
                int prevCharacterLength = 0,
                Color32 originalColor = default
            )
            {
                PrevIndex = prevIndex;
                PrevCharacter = prevCharacter;
                PrevCharacterLength = prevCharacterLength;
                OriginalColor = originalColor;
            }
        }

        /// <summary>
        /// Throws if no camera is given and returns silently if content is null. Otherwise it
        /// compares the link under the mouse with prevLink.PrevIndex and only recolors when that
        /// index changes. It restores the old range first, then records and highlights the new one.
        /// </summary>
        public static void HighLightLink(TextMeshProUGUI content, Color32 highlightColor, ref Link prevLink,
            Camera mainCamera)
        {
            if (mainCamera == null)
            {
                throw new System.NullReferenceException("Scene has no main camera assigned.");
            }

            if (content == null)
            {
                return;
            }

            // Get the mouse position.
            Vector3 mousePositon = ControlsHandler.Instance.GetMousePosition();
            // Returns -1 when no link lies under the point.
            int index = TMP_TextUtilities.FindIntersectingLink(content, mousePositon, mainCamera);

            // Calculate Link.
            if (prevLink.PrevIndex == index)
            {
                // Same link as last call, so the colors are left as they are and nothing is
                // re-sampled.
                return;
            }

            // Change back to original color before applying highlight.
            ChangeTextColor(prevLink.PrevCharacter, prevLink.PrevCharacterLength, prevLink.OriginalColor, content);

            // Off any link: the stored range is zeroed so the next restore loops over nothing, and
            // the index becomes -1.
            if (index <= -1)
            {
                prevLink.PrevCharacter = 0;
                prevLink.PrevCharacterLength = 0;
                prevLink.PrevIndex = index;
                return;
            }

            // Get the Link Info.
            TMP_LinkInfo linkInfo = content.textInfo.linkInfo[index];
            string linkText = linkInfo.GetLinkText();

            // Get the first character of the Link in the text body.
            int firstCharacterIndex = linkInfo.linkTextfirstCharacterIndex;
            TMP_CharacterInfo charInfo = content.textInfo.characterInfo[firstCharacterIndex];

            // Get the Mesh info.
            int index1 = charInfo.materialReferenceIndex;
            int index2 = charInfo.vertexIndex;

            // Get the color value of the first character in the Mesh
            Color32 initialColor = content.textInfo.meshInfo[index1].colors32[index2];

            // Save previous values.
            prevLink.OriginalColor = initialColor;
            prevLink.PrevCharacter = firstCharacterIndex;
            // The link text length is used as a character count from firstCharacterIndex. For
            // example, a six-letter link starting at character 10 covers characters 10 to 15.
            prevLink.PrevCharacterLength = linkText.Length;
            prevLink.PrevIndex = index;

            ChangeTextColor(firstCharacterIndex, linkText.Length, highlightColor, content);
        }

        /// <summary>
        /// Recolors characters firstCharIndex up to but not including firstCharIndex + textLength.
        /// A textLength of 0 changes no character, but the mesh color upload still happens.
        /// </summary>
        public static void ChangeTextColor(int firstCharIndex, int textLength, Color32 color, TextMeshProUGUI content)
        {
            if (content == null)
            {
                return;
            }

            for (int i = firstCharIndex; i < firstCharIndex + textLength; i++)
            {
                ChangeCharacterColour(i, color, content);
            }

            // Updating the vertex data in the mesh will change the character colour.
            content.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
        }

        private static void ChangeCharacterColour(int charIndex, Color32 color, TextMeshProUGUI content)
        {
            TMP_CharacterInfo charInfo = content.textInfo.characterInfo[charIndex];

            // Space characters are left untouched.
            if (charInfo.character == ' ')
            {
                return;
            }

            int meshIndex = charInfo.materialReferenceIndex;
            Color32[] vertexColors = content.textInfo.meshInfo[meshIndex].colors32;

            // Each glyph is a quad of four consecutive vertices starting at vertexIndex, so
            // vertexIndex 40 means vertices 40 to 43 are set.
            int index = charInfo.vertexIndex;

            // Set the char color all 4 vertices
            vertexColors[index] = color;
            vertexColors[index + 1] = color;
            vertexColors[index + 2] = color;
            vertexColors[index + 3] = color;
        }
    }
}
