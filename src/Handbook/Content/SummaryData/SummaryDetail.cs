/*
 * Defines the serializable data behind handbook summaries, a component holding three phase images
 * and texts, and a page component that fills either a primary summary or a secondary phase page.
 * SetSummaryDetailContent first reads the lock flag of the source that matches PageType. When that
 * source is unlocked, it fills the source's UI: title, image and three current-of-max progress
 * bars for a primary page, or three phase images and texts for a secondary page.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Controller;

namespace Handbook.Content.SummaryData
{
    #region Summary Object Data Structure

    /// <summary>
    /// Current and maximum counts for three metrics. Each pair becomes a "current/max" label and a
    /// fill ratio on its bar.
    /// </summary>
    [System.Serializable]
    public class SummaryValues
    {
        // Summary Values
        public int BiomesRestoredMax;
        public int AnimalsDiscoveredMax;
        public int ClimateThresholdMax;
        public int BiomesRestoredCurrent;
        public int AnimalsDiscoveredCurrent;
        public int ClimateThresholdCurrent;
    }

    /// <summary>
    /// Summary header data plus three ordered phases; Phase1 to Phase3 map to the matching image
    /// and text slots.
    /// </summary>
    [System.Serializable]
    public class SummaryDetail
    {
        public SummaryData SummaryData;
        public SummaryDetails Phase1;
        public SummaryDetails Phase2;
        public SummaryDetails Phase3;
    }

    /// <summary>
    /// One phase's fields. Content and Image are what the secondary page shows.
    /// </summary>
    [System.Serializable]
    public class SummaryDetails
    {
        [Header("Identifier")]
        public string Identifier;
        [Header("Locked By Default")]
        public bool IsLockedByDefault;
        [Header("UnlockedContent")]
        public string Content;
        public Sprite Image;
    }

    /// <summary>
    /// UI slots for the three phases, plus the SummaryDetail they are filled from.
    /// </summary>
    [System.Serializable]
    public class SummaryDetailContent : MonoBehaviour
    {
        public Image Phase1Image;
        public Image Phase2Image;
        public Image Phase3Image;
        public TextMeshProUGUI Phase1Content;
        public TextMeshProUGUI Phase2Content;
        public TextMeshProUGUI Phase3Content;

        public SummaryDetail SummaryDetail;
    }

    #endregion

    // Page component specific to displaying the contents of a summary detail page
    public class SummaryDetailPageComponent : PageComponent
    {
        public SummaryContent Summary;
        public SummaryDetailContent SummaryDetailContent;

        public void SetSummaryDetailContent()
        {
            // Locked stays false for page types other than the two summary kinds, but the second
            // switch then matches nothing, so those pages are left untouched.
            var Locked = false;

            switch (PageType)
            {
                case Handbook.Content.PageType.PrimarySummaryDetailPage:
                    // Locking depends only on SummaryData's flag; the per-phase IsLockedByDefault
                    // values are not read here.
                    Locked = Summary.SummaryDetail.SummaryData.IsLockedByDefault;
                    break;
                case Handbook.Content.PageType.SecondarySummaryDetailPage:
                    Locked = SummaryDetailContent.SummaryDetail.SummaryData.IsLockedByDefault;
                    break;
            }

            // Do not update content if it is by default locked
            if (!Locked)
            {
                switch (PageType)
                {
                    case Handbook.Content.PageType.PrimarySummaryDetailPage:
                        PopulateSummaryContents(Summary, Summary.SummaryDetail.SummaryData);
                        break;
                    case Handbook.Content.PageType.SecondarySummaryDetailPage:
                        PopulateSummaryDetailContent(SummaryDetailContent, SummaryDetailContent.SummaryDetail);
                        break;
                }
            }
        }

        // SummaryDetailPhase content
        private void PopulateSummaryDetailContent(SummaryDetailContent summaryDetailContent, SummaryDetail summaryDetail)
        {
            // Update Content
            summaryDetailContent.Phase1Image.sprite = summaryDetail.Phase1.Image;
            summaryDetailContent.Phase2Image.sprite = summaryDetail.Phase2.Image;
            summaryDetailContent.Phase3Image.sprite = summaryDetail.Phase3.Image;
            summaryDetailContent.Phase1Content.text = summaryDetail.Phase1.Content;
            summaryDetailContent.Phase2Content.text = summaryDetail.Phase2.Content;
            summaryDetailContent.Phase3Content.text = summaryDetail.Phase3.Content;
        }

        // Summary content
        private void PopulateSummaryContents(SummaryContent summaryContent, SummaryData data)
        {
            // Title is passed to the strings controller for lookup rather than shown directly.
            summaryContent.Title.text = Utils.MonoSingleton<StringsController>.Instance.GetStringOrDefault(data.Title, false);

            summaryContent.SummaryImage.sprite = data.Image;

            // The values come from summaryContent's own SummaryDetail, which for the caller here
            // is the same SummaryData that was passed as data.
            SummaryValues summaryValues = summaryContent.SummaryDetail.SummaryData.SummaryValues;

            CalculateAndDisplayProgressValue(summaryValues.BiomesRestoredMax, summaryValues.BiomesRestoredCurrent, summaryContent.BiomesRestoredProgress, summaryContent.BiomesRestoredProgressLabel);
            CalculateAndDisplayProgressValue(summaryValues.AnimalsDiscoveredMax, summaryValues.AnimalsDiscoveredCurrent, summaryContent.AnimalsUnlockedProgress, summaryContent.AnimalsUnlockedProgressLabel);
            CalculateAndDisplayProgressValue(summaryValues.ClimateThresholdMax, summaryValues.ClimateThresholdCurrent, summaryContent.ClimateThresholdProgress, summaryContent.ClimateThresholdProgressLabel);
        }

        /// <summary>
        /// Example: current 3 and max 4 give the label "3/4" and a fill of 0.75. The float cast
        /// avoids integer division, which would give 0, and valueMax is expected to be above zero.
        /// </summary>
        public void CalculateAndDisplayProgressValue(int valueMax, int valueCurrent, Image progressBar, TextMeshProUGUI progressLabel)
        {
            progressLabel.text = string.Format("{0}/{1}", valueCurrent, valueMax);

            progressBar.fillAmount = valueCurrent / (float)valueMax;
        }
    }
}
