/*
 * Serializable description of a chapter's title pages: identifier, chapter type and number, title
 * and subtitle text, images, navigation tab and page background.
 */
using UnityEngine;

namespace Handbook.Generator
{
    [System.Serializable]
    public class ChapterTitle
    {
        public string Identifier;
        public ChapterType ChapterType;
        public int ChapterNumber;
        public string ChapterTitleText;
        public string ChapterSubTitleText;
        public Sprite ChapterImage;
        public ChapterNavigationTab ChapterNavigationTab;
        public Sprite PageBackgroundImage;
    }
}
