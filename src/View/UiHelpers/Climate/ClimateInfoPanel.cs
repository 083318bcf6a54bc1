/*
 * Hover panel showing how well the current climate suits a building. Show draws the poor, adequate
 * and ideal ranges as bars along a scale, places a pip at the current climate value and writes a
 * localized heading. Pointer enter and exit fade the range boundary numbers in and out.
 * GetNormalizedClimateValue maps climate values onto the bar's 0 to 1 scale. The static
 * GetInfoText builds the heading from the current effectiveness, so other code can call it without
 * a panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Data;
using Controller;
using Framework;
using Utils.UiAnimation;
using Model;
using Model.Helpers;
using View.Handlers;
using ArabicSupport;
using Utils;
using Global;

namespace View.UiHelpers.Climate
{
    public class ClimateInfoPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        TextMeshProUGUI heading = default;

        [SerializeField]
        private Image conditionsIcon = default;
        [SerializeField]
        private RectTransform conditionsBar = default;
        [SerializeField]
        private RectTransform conditionsNone = default;
        [SerializeField]
        private RectTransform conditionsBad = default;
        [SerializeField]
        private RectTransform conditionsOkay = default;
        [SerializeField]
        private RectTransform conditionsIdeal = default;
        [SerializeField]
        private RectTransform currentPip;
        [SerializeField]
        private Vector3 tooltipOffset = default;
        /// <summary>
        /// The four number tweeners hold the range boundary labels. Their texts are cached in Awake
        /// and positioned in Show.
        /// </summary>
        [SerializeField]
        private UiTweener okStartNumber = default;
        [SerializeField]
        private UiTweener okEndNumber = default;
        [SerializeField]
        private UiTweener idealStartNumber = default;
        [SerializeField]
        private UiTweener idealEndNumber = default;

        private RectTransform _rectTransform;
        private BuildingData _buildingData;

        private TextMeshProUGUI _okStartNumberText;
        private TextMeshProUGUI _okEndNumberText;
        private TextMeshProUGUI _idealStartNumberText;
        private TextMeshProUGUI _idealEndNumberText;
        private StringsController stringsController;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // GetComponentInChildren also searches the tweener's own object, so the text may sit
            // on it or on a child.
            _okStartNumberText = okStartNumber.GetComponentInChildren<TextMeshProUGUI>();
            _okEndNumberText = okEndNumber.GetComponentInChildren<TextMeshProUGUI>();
            _idealStartNumberText = idealStartNumber.GetComponentInChildren<TextMeshProUGUI>();
            _idealEndNumberText = idealEndNumber.GetComponentInChildren<TextMeshProUGUI>();

            // Cached once here; GetInfoText is static, so it fetches the singleton on every call
            // instead.
            stringsController = MonoSingleton<StringsController>.Instance;
        }

        private void Start()
        {
            // conditionsNone is only coloured here and never moved or sized by this class, so it
            // keeps its layout position and width.
            conditionsNone.GetComponent<Image>().color = MonoSingleton<ColorHandler>.Instance.NoGrowthBarColor;
            conditionsBad.GetComponent<Image>().color = MonoSingleton<ColorHandler>.Instance.PoorBarColor;
            conditionsOkay.GetComponent<Image>().color = MonoSingleton<ColorHandler>.Instance.AdequateBarColor;
            conditionsIdeal.GetComponent<Image>().color = MonoSingleton<ColorHandler>.Instance.IdealBarColor;
        }

        public void Show(BuildingData buildingData)
        {
            _buildingData = buildingData;
            gameObject.SetActive(true);

            var climateParameter = buildingData.GetClimateParameterForEffectivenessRanges();
            conditionsIcon.sprite = climateParameter.icon;

            // Indexed as 0 poor, 1 adequate and 2 ideal below, so the list needs at least three
            // entries or the indexing throws.
            var climateEffectivenessRanges = buildingData.GetClimateEffectivenessRanges();

            var totalWidth = conditionsBar.GetLocalWidth();
            var anchoredXPosition = MonoSingleton<GameController>.Instance.GameState.climateState.GetNormalizedValue(climateParameter) * totalWidth;
            // The pip's x is the normalized current climate times the bar width; its y is fixed at
            // 8.
            currentPip.anchoredPosition = new Vector2(anchoredXPosition, 8f);

            // Each bar starts at its normalized minimum and is as wide as normalized maximum minus
            // minimum. Example: a display range of 0 to 40 on a 200-wide bar with an adequate
            // range of 10 to 25 gives start 0.25, so x 50, and width 0.375, so 75.
            var badStartNormalized = GetNormalizedClimateValue(climateEffectivenessRanges[0].minValue, climateParameter);
            var badWidth = GetNormalizedClimateValue(climateEffectivenessRanges[0].maxValue, climateParameter) - badStartNormalized;
            conditionsBad.anchoredPosition = conditionsBad.anchoredPosition.WithX(badStartNormalized * totalWidth);
            conditionsBad.SetLocalWidth(badWidth * totalWidth);

            var okayStartNormalized = GetNormalizedClimateValue(climateEffectivenessRanges[1].minValue, climateParameter);
            var okayWidth = GetNormalizedClimateValue(climateEffectivenessRanges[1].maxValue, climateParameter) - okayStartNormalized;
            conditionsOkay.anchoredPosition = conditionsOkay.anchoredPosition.WithX(okayStartNormalized * totalWidth);
            conditionsOkay.SetLocalWidth(okayWidth * totalWidth);

            var okStartNumberRectTransform = okStartNumber.transform as RectTransform;
            // The start label sits at the bar's left edge and the end label at start plus width,
            // 50 and 125 in the example above.
            okStartNumberRectTransform.anchoredPosition = okStartNumberRectTransform.anchoredPosition.WithX(conditionsOkay.anchoredPosition.x);
            var okEndNumberRectTransform = okEndNumber.transform as RectTransform;
            okEndNumberRectTransform.anchoredPosition = okEndNumberRectTransform.anchoredPosition.WithX((okayStartNormalized + okayWidth) * totalWidth);
            // string.Format uses the current culture, so decimal separators follow it.
            _okStartNumberText.text = string.Format("{0}", climateEffectivenessRanges[1].minValue);
            _okEndNumberText.text = string.Format("{0}", climateEffectivenessRanges[1].maxValue);

            var idealStartNormalized = GetNormalizedClimateValue(climateEffectivenessRanges[2].minValue, climateParameter);
            var idealWidth = GetNormalizedClimateValue(climateEffectivenessRanges[2].maxValue, climateParameter) - idealStartNormalized;
            conditionsIdeal.anchoredPosition = conditionsIdeal.anchoredPosition.WithX(idealStartNormalized * totalWidth);
            conditionsIdeal.SetLocalWidth(idealWidth * totalWidth);

            var idealStartNumberRectTransform = idealStartNumber.transform as RectTransform;
            idealStartNumberRectTransform.anchoredPosition = idealStartNumberRectTransform.anchoredPosition.WithX(conditionsIdeal.anchoredPosition.x);
            var idealEndNumberRectTransform = idealEndNumber.transform as RectTransform;
            idealEndNumberRectTransform.anchoredPosition = idealEndNumberRectTransform.anchoredPosition.WithX((idealStartNormalized + idealWidth) * totalWidth);
            _idealStartNumberText.text = string.Format("{0}", climateEffectivenessRanges[2].minValue);
            _idealEndNumberText.text = string.Format("{0}", climateEffectivenessRanges[2].maxValue);

            var infoText = GetInfoText(_buildingData);
            if (MonoSingleton<StringsController>.Instance.IsArabic)
            {
                // Arabic text is reshaped with ArabicFixer before it reaches the TextMeshPro
                // label.
                infoText = ArabicFixer.Fix(infoText);
            }
            heading.text = infoText;
            // SetUpFont returns the label to use, so the field is reassigned from its result.
            heading = stringsController.SetUpFont(heading, false);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        float GetNormalizedClimateValue(float value, ClimateParameter climateParameter)
        {
            // Linear map of the parameter's display range onto 0 to 1: with a minimum of 0 and a
            // maximum of 40, a value of 10 gives 0.25. Values outside the range fall below 0 or
            // above 1. Equal minimum and maximum divide by zero, which in float arithmetic gives
            // infinity or NaN.
            return (value - climateParameter.minDisplayValue) / (climateParameter.maxDisplayValue - climateParameter.minDisplayValue);
        }

        /// <summary>
        /// Builds "parameter: effectiveness conditions" from localized strings. The parameter
        /// prefix is dropped when includeParameter is false, and the conditions word is dropped
        /// when the climate is ideal.
        /// </summary>
        public static string GetInfoText(BuildingData buildingData, bool includeParameter = true)
        {

            var effectivenessLoc = "";

            var climateEffectiveness = ClimateEffectivenessHelper.EvaluateCurrentClimate(buildingData);
            switch (climateEffectiveness)
            {
                case ClimateEffectivenessRange.Ideal:
                    effectivenessLoc = "Climate.EffectivenessRange.Ideal.Name";
                    break;
                case ClimateEffectivenessRange.Adequate:
                    effectivenessLoc = "Climate.EffectivenessRange.Adequate.Name";
                    break;
                case ClimateEffectivenessRange.Poor:
                    effectivenessLoc = "Climate.EffectivenessRange.Poor.Name";
                    break;
                default:
                    // Any result other than Ideal, Adequate or Poor falls through to this default
                    // and reads as can't grow.
                    effectivenessLoc = "Climate.EffectivenessRange.CantGrow.Name";
                    break;
            }

            string effectivenessValue = MonoSingleton<StringsController>.Instance.GetStringOrDefault(effectivenessLoc, false);

            // Only non-Arabic text is wrapped in the <ideal> tag; Arabic text gets no tag.
            if (climateEffectiveness == ClimateEffectivenessRange.Ideal && !MonoSingleton<StringsController>.Instance.IsArabic)
            {
                effectivenessValue = "<ideal>" + effectivenessValue + "</ideal>";
            }

            var startText = "";
            if (includeParameter)
            {
                startText = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Climate.Parameter." + buildingData.GetClimateParameterForEffectivenessRanges().name, false) + ": ";
            }
            var effectivenessRange = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Climate.EffectivenessRange.Conditions", false);

            // An ideal result adds only the effectiveness word; any other result is paired with
            // the conditions word in the language's order.
            if (climateEffectiveness != ClimateEffectivenessRange.Ideal)
            {
                startText += GetTextWithAdjectivePriority(effectivenessValue, effectivenessRange);
            }
            else
            {
                startText += effectivenessValue;
            }
            return startText;
        }

        /// <summary>
        /// effectivenessLoc receives the already localized effectiveness text, not a key. Languages
        /// flagged by IsAlternativeNounAdjectiveOrder put the conditions word first; all others put
        /// the effectiveness word first.
        /// </summary>
        private static string GetTextWithAdjectivePriority(string effectivenessLoc, string effectivenessRange)
        {
            var behindText = string.Empty;

            if (RenmeVia.Utils.LanguageHelpers.IsAlternativeNounAdjectiveOrder(MonoSingleton<StringsController>.Instance.CurrentLanguage))
            {
                behindText = effectivenessRange + " " + effectivenessLoc;
            }
            else
            {
                behindText = effectivenessLoc + " " + effectivenessRange;
            }

            return behindText;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The boundary numbers appear only while the pointer is over the panel; on exit they
            // fade out without moving.
            okStartNumber.Show();
            okEndNumber.Show();
            idealStartNumber.Show();
            idealEndNumber.Show();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            okStartNumber.Hide(doMove: false, instant: false);
            okEndNumber.Hide(doMove: false, instant: false);
            idealStartNumber.Hide(doMove: false, instant: false);
            idealEndNumber.Hide(doMove: false, instant: false);
        }
    }
}
