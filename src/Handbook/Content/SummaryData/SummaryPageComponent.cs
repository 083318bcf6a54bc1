/*
 * Fills every summary card on a main handbook summary page with its looked-up title, its image and
 * three progress bars. Cards whose summary data is locked by default are skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Controller;

using Utils;

namespace Handbook.Content.SummaryData
{
    // Page component specific to displaying the contents of a main summary page
    public class SummaryPageComponent : PageComponent
    {
        public SummaryContent[] Summaries;

        public void SetSummaryContent()
        {
            // Refresh content for each summary in the list. Only refresh if it is unlocked by default
            for (int i = 0; i < Summaries.Length; i++)
            {
                SummaryContent summaryContent = Summaries[i];
                SummaryData data = summaryContent.SummaryDetail.SummaryData;

                // A locked card is not touched at all, so its title, image and bars keep whatever
                // the scene set up.
                if (!data.IsLockedByDefault)
                    PopulateSummaryContents(summaryContent, data);
            }
        }

        // Summary content
        private void PopulateSummaryContents(SummaryContent summaryContent, SummaryData data)
        {
            // Update content
            summaryContent.Title.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault(data.Title, false);

            summaryContent.SummaryImage.sprite = data.Image;

            // As on the detail page, the values are read from the card's own SummaryDetail, which
            // is where data came from.
            SummaryValues summaryValues = summaryContent.SummaryDetail.SummaryData.SummaryValues;

            CalculateAndDisplayProgressValue(summaryValues.BiomesRestoredMax, summaryValues.BiomesRestoredCurrent, summaryContent.BiomesRestoredProgress, summaryContent.BiomesRestoredProgressLabel);
            CalculateAndDisplayProgressValue(summaryValues.AnimalsDiscoveredMax, summaryValues.AnimalsDiscoveredCurrent, summaryContent.AnimalsUnlockedProgress, summaryContent.AnimalsUnlockedProgressLabel);
            CalculateAndDisplayProgressValue(summaryValues.ClimateThresholdMax, summaryValues.ClimateThresholdCurrent, summaryContent.ClimateThresholdProgress, summaryContent.ClimateThresholdProgressLabel);
        }

        /// <summary>
        /// Example: 2 of 5 shows "2/5" and fills 0.4. The float cast keeps the fraction, and
        /// valueMax must be above zero.
        /// </summary>
        public void CalculateAndDisplayProgressValue(int valueMax, int valueCurrent, Image progressBar, TextMeshProUGUI progressLabel)
        {
            progressLabel.text = string.Format("{0}/{1}", valueCurrent, valueMax);

            progressBar.fillAmount = valueCurrent / (float)valueMax;
        }
    }
}
