/*
 * Shows a chapter title page: SetupStringLookups finds the "Title" child anywhere below the page
 * and wraps it in a StringLookup, and Initialize sets the page texture and points the lookup at
 * chapterHeadingKey.
 */
using Controller;
using Global;
using RenmeVia.PlatformHandlers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Utils.TransformExtensions.TransformDeepChildExtension;
using Utils;


namespace View.HandbookPrototype
{
    public class ChapterPageRight : HandbookPage
    {
        public int chapterNumber;
        public string chapterHeadingKey;
        public Texture pageTexture;
        private RawImage _pageImage;
        private TextMeshProUGUI _titleText;

        private StringLookup titleStringLookup;

        protected override void SetupStringLookups()
        {
            // FindDeepChild searches all descendants, so the title need not be a direct child.
            _titleText = transform.FindDeepChild("Title").GetComponent<TextMeshProUGUI>();
            titleStringLookup = GetOrCreateStringLookup(_titleText);
            _titleText = titleStringLookup.text;
        }

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);
            _pageImage = GetComponent<RawImage>();
            _pageImage.texture = pageTexture;
            // titleStringLookup must already be set by SetupStringLookups, or this call
            // dereferences null.
            titleStringLookup.UpdateKeyAndRefresh(chapterHeadingKey);
        }

        protected override string GetPageName()
        {
            return string.Format("{0} Chapter Heading {1}", pageNumber, GetLRStr);
        }

        /// <summary>
        /// Unlike the animal and building entries, this is only the localized heading, with no tabs
        /// or page number.
        /// </summary>
        public override string GetIndexEntry()
        {
            return _stringsController.GetStringOrDefault(chapterHeadingKey);
        }

        public void Init()
        {
            Initialize(true);
        }
    }
}
