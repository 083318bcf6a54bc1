/*
 * A ScriptableObject asset, created from the Handbook asset menu, that gathers every template
 * prefab a handbook generator needs. It also holds the platform, template root name and asset save
 * path, and the photo page pieces. Content pages are not a single prefab: each PageTemplatePath
 * entry ties one template to a ChapterType and a ContentAlignment.
 */
using Photography.Display;
using UnityEngine;

namespace Handbook.Generator
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "New Handbook Generator Settings", menuName = "Handbook/Handbook Generator Settings")]
    public class HandbookGeneratorSettings : ScriptableObject
    {
        [Header("Handbook Global Settings")]
        public HandbookPlatform HandbookPlatform;
        public string TemplateRootName;
        public string HandbookAssetSavePath;

        [Header("Cover Templates")]
        public GameObject FrontCoverTemplate;
        public GameObject BackCoverTemplate;

        [Header("Page Background")]
        public GameObject PageBackground;

        [Header("Title Page")]
        public GameObject HandbookTitleTemplate;

        [Header("Index Page Templates")]
        public GameObject PrimaryIndexPage;
        public GameObject SecondaryIndexPage;

        [Header("Summary Page Templates")]
        public GameObject SummaryPageTemplate;
        public GameObject SummaryDetailPrimaryTemplate;
        public GameObject SummaryDetailSecondaryTemplate;

        [Header("Chapter Title Templates")]
        public GameObject ChapterImagePageTemplate;
        public GameObject ChapterTitlePageTemplate;

        [Header("Chapter Navigation Tab Template")]
        public GameObject ChapterNavigationTabTemplate;

        [Header("Content Page Templates")]
        public PageTemplatePath[] PageTemplatePaths;

        [Header("Photo Settings")]
        public GameObject PhotoPageTemplate;
        public GameObject stampImagePrefab;
        public PhotoItemDisplay photoItemDisplay;
    }

    /// <summary>
    /// One content-page template tagged with the chapter type and alignment it belongs to. These
    /// are the same two enum types that LayoutPage carries as PageChapter and Alignment.
    /// </summary>
    [System.Serializable]
    public class PageTemplatePath
    {
        public GameObject Template;
        public ChapterType TemplateType;
        /// <summary>
        /// Defaults to Unspecified, so an entry left untouched in the inspector carries no
        /// alignment.
        /// </summary>
        public ContentAlignment TemplateAlignment = ContentAlignment.Unspecified;
    }
}
