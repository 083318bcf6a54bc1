/*
 * Shared fields for a handbook content entry: identifier, title, text paragraphs as a string
 * array, several images and a linked region.
 */
using Model;
using UnityEngine;

namespace Handbook.Generator
{
    [System.Serializable]
    public class ContentBase
    {
        public string Identifier;
        public string ContentTitle;
        public string[] ContentText;
        public Sprite ContentImage;
        public Sprite LockImage;
        public Sprite SidebarImage;
        public Sprite ObjectImage;
        public Region LinkedRegion;
    }
}
