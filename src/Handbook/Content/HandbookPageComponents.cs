/*
 * Groups the text and image references of a page layout, serializable so they can be set per page
 * and read through HandbookPageTemplate.
 */
namespace Handbook.Content
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    [Serializable]
    public class HandbookPageComponents
    {
        public TextMeshProUGUI Title;
        public TextMeshProUGUI SubTitle;

        public TextMeshProUGUI Content;

        public Image PageBackground;
        public Image PageImage;
        public Image PageLockImage;
        public Image SidebarImage;
    }
}
