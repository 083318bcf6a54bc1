/*
 * Serialized references to the UI elements of one summary entry: a title, an image, three progress
 * labels with their matching progress images, and a SummaryDetail.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handbook.Content.SummaryData
{
    [Serializable]
    public class SummaryContent : MonoBehaviour
    {
        public TextMeshProUGUI Title;
        public Image SummaryImage;
        public TextMeshProUGUI BiomesRestoredProgressLabel;
        public TextMeshProUGUI AnimalsUnlockedProgressLabel;
        public TextMeshProUGUI ClimateThresholdProgressLabel;
        public Image BiomesRestoredProgress;
        public Image AnimalsUnlockedProgress;
        public Image ClimateThresholdProgress;
        public SummaryDetail SummaryDetail;
    }
}
