/*
 * Inspector-editable settings for a chapter's navigation tab: a manual page position and a tab
 * colour that defaults to white, both exposed read-only.
 */
using UnityEngine;

namespace Handbook.Generator
{
    [System.Serializable]
    public class ChapterNavigationTab
    {
        [SerializeField]
        [Tooltip("Used to manually set the position of the tab. Leave as 0 for automatic positioning.")]
        private float pagePosition;
        [SerializeField]
        private Color tabColor = Color.white;

        public Color TabColor => tabColor;
        public float PagePosition => pagePosition;
    }
}
