/*
 * A ContentBase entry extended with a page number, a locked-by-default flag, a chapter type and an
 * alignment that defaults to Unspecified.
 */
using Model;
using UnityEngine;

namespace Handbook.Generator
{
    [System.Serializable]
    public class LayoutPage : ContentBase
    {
        public int PageNumber;
        public bool LockedByDefault;
        public ChapterType PageChapter;
        public ContentAlignment Alignment = ContentAlignment.Unspecified;
    }
}
