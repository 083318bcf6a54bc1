/*
 * Draws one climate parameter as a fill bar with a value label and refreshes both every frame from
 * GameController's climate state. Threshold markers, one per ClimateCondition, are placed along
 * the bar and recoloured each frame by whether that condition's threshold on this parameter is
 * met. ShowPreview overlays the change a projected state would cause and stops the live refresh of
 * fill and text until HidePreview. Hovering builds a tooltip from localized strings, mission
 * conditions and the loadout's buildings. The debug arrows and FlashBarBorder change the parameter
 * through the game state and the command pipeline.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Controller;
using Data;
using Data.Climate;
using Framework;
using Model.Commands;
using Model.State;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using View.Handlers;
using View.Handlers.Selection;
using Type = Model.Type;

namespace View.UiHelpers.Panels
{
    public class ClimateParameterPanel : TouchablePopUp
    {
        public ClimateParameter climateParameter;
        public ClimateThresholdLine thresholdLinePrefab;

        public Image headingIcon;
        public TextMeshProUGUI text;
        public Image barFill;
        public Image barPreview;

        public Image barBorder;

        public Transform debug;

        private float _previousValue;
        private float _targetValue;

        RectTransform _barFill;

        /// <summary>
        /// One marker per condition; the key is the condition whose first threshold on this
        /// parameter set the marker's position.
        /// </summary>
        Dictionary<ClimateCondition, ClimateThresholdLine> _lines;

        /// <summary>
        /// While true, UpdateValues leaves the fill and text alone so the preview values stay on
        /// screen.
        /// </summary>
        private bool _showingProjection;

        private RectTransform _rectTransform;

        protected override void Start()
        {
            base.Start();
            
            _rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Init must run before the first Update, because CheckThresholds iterates _lines and both
        /// it and UpdateValues read climateParameter, which are set here.
        /// </summary>
        public void Init(ClimateParameter climateParameter, bool useDebug)
        {
            _lines = new Dictionary<ClimateCondition, ClimateThresholdLine>();
            
            this.climateParameter = climateParameter;
            UpdateValues();
            
            barFill.color = climateParameter.displayColor;
            barPreview.color = climateParameter.previewColor;
            barPreview.enabled = false;
            
            // UpdateValues has just run, so both fields start at the current clamped normalized
            // value.
            _previousValue = _targetValue = barFill.fillAmount;

            _barFill = barFill.GetComponent<RectTransform>();

            _showingProjection = false;

            headingIcon.sprite = climateParameter.icon;

            if (!useDebug)
            {
                debug.gameObject.SetActive(false);
            }
        }

        public void UpdateDebugState(bool useDebug)
        {
            debug.gameObject.SetActive(useDebug);
        }

        private void Update()
        {
            UpdateValues();
        }

        void UpdateValues()
        {
            if (!_showingProjection)
            {
                // The normalized value is clamped to 0..1 because the fill amount is a fraction of
                // the bar.
                barFill.fillAmount = Mathf.Clamp01(GameController.Instance.GameState.climateState.GetNormalizedValue(climateParameter));
                text.text = GameController.Instance.GameState.climateState.GetDisplayValue(climateParameter);
            }

            CheckThresholds();
        }

        /// <summary>
        /// For each marker whose condition is shown on the interface, only the first threshold on
        /// this parameter decides the colour. Markers of hidden conditions keep whatever colour
        /// they last had.
        /// </summary>
        void CheckThresholds()
        {
            var parameters = GameController.Instance.GameState.climateState.ClimateParameters;
            
            foreach (KeyValuePair<ClimateCondition, ClimateThresholdLine> pair in _lines)
            {
                if (pair.Key.showOnInterface)
                {
                    foreach (ClimateThreshold threshold in pair.Key.requiredThresholds)
                    {
                        if (threshold.parameter == climateParameter)
                        {
                            bool isMet = threshold.Evaluate(GameController.Instance.GameState.climateState);
                            pair.Value.SetColor(isMet);
                            break;
                        }
                    }
                }
            }
        }

        public void AddThresholdLine(ClimateCondition climateCondition, Sprite pipIcon)
        {
            foreach (ClimateThreshold threshold in climateCondition.requiredThresholds)
            {
                // No marker is added while this panel's own tweener is hidden.
                if (threshold.parameter == climateParameter && !GetComponent<Utils.UiAnimation.UiTweener>().IsHidden)
                {
                    // A condition with two thresholds on this parameter gets one marker, from the
                    // first matching threshold.
                    ClimateThresholdLine spawnedLine = Instantiate(thresholdLinePrefab, barFill.transform.parent);
                    spawnedLine.PipIcon.sprite = pipIcon;
                    
                    int value = GameController.Instance.GameState.climateState.ConvertValue1To1000Range(threshold.threshold,
                        threshold.parameter);

                    // The threshold is mapped onto 1..1000 and then scaled to the bar width. For
                    // example, 250 on a 400-unit-wide bar gives x = 250 / 1000 × 400 = 100.
                    spawnedLine.rectTransform.anchoredPosition = new Vector2(value / 1000f, 0f) * _barFill.GetLocalWidth();
                    spawnedLine.rectTransform.SetAsLastSibling();
                    
                    // Dictionary.Add throws on a duplicate key, so adding the same condition twice
                    // needs ClearThresholdLines in between.
                    _lines.Add(climateCondition, spawnedLine);
                    break;
                }
            }
        }

        public void ClearThresholdLines()
        {
            // Each marker's GameObject is destroyed before the dictionary is emptied, so no marker
            // stays in the scene untracked.
            for (int i = 0; i < _lines.Count; i++)
            {
                _lines.GetValues()[i].gameObject.SmartDestroy();
            }
            _lines.Clear();
        }

        /// <summary>
        /// The preview bar starts where the live fill ends and spans the absolute normalized
        /// difference. A drop is rotated 180° so it extends leftward. For example, current 0.6,
        /// projected 0.4 and width 500 give barStart 300 and a 100-wide bar covering 200 to 300.
        /// </summary>
        public void ShowPreview(GameState projectedState)
        {
            _showingProjection = true;
            
            barPreview.enabled = true;
            
            float barWidth = _barFill.GetLocalWidth();
            // Only the start position is clamped; the difference below uses the raw normalized
            // values.
            float barStart = Mathf.Clamp01(GameController.Instance.GameState.climateState.GetNormalizedValue(climateParameter)) * barWidth;
                
            float projectionDifference =
                projectedState.climateState.GetNormalizedValue(climateParameter) - GameController.Instance.GameState.climateState.GetNormalizedValue(climateParameter);
                
            barPreview.rectTransform.anchoredPosition = new Vector2(barStart, 0f);
            barPreview.rectTransform.rotation = projectionDifference >= 0 ? Quaternion.identity : Quaternion.Euler(0, 0, 180);
            barPreview.rectTransform.SetLocalWidth(Mathf.Abs(projectionDifference) * barWidth);

            // The text is green for a rise, red for a drop and the default text colour when
            // unchanged.
            string color = MonoSingleton<ColorHandler>.Instance.defaultText.ToHex();
            if (projectionDifference > 0)
            {
                color = MonoSingleton<ColorHandler>.Instance.projectionGreen.ToHex();
            }else if (projectionDifference < 0)
            {
                color = MonoSingleton<ColorHandler>.Instance.projectionRed.ToHex();
            }

            text.text = $"<color=#{color}>{projectedState.climateState.GetDisplayValue(climateParameter)}</color>";
        }

        /// <summary>
        /// The live text and fill come back on the next Update, because UpdateValues runs again
        /// once the flag is cleared.
        /// </summary>
        public void HidePreview()
        {
            _showingProjection = false;
            barPreview.enabled = false;
        }

        public void PressDebugUpArrow()
        {
            // Debug step of 100 raw units applied straight to the climate state, bypassing the
            // command pipeline used by ChangeValue.
            GameController.Instance.GameState.climateState.ChangeClimateParameter(climateParameter, 100);
        }
        
        public void PressDebugDownArrow()
        {
            GameController.Instance.GameState.climateState.ChangeClimateParameter(climateParameter, -100);
        }

        /// <summary>
        /// The tooltip has three parts: the parameter's own string, then a blank line and one
        /// "affects" line for each distinct condition using this parameter, then one growth line
        /// for each building whose effectiveness ranges depend on this parameter.
        /// </summary>
        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            
            StringBuilder sb = new StringBuilder();
            
            string topKey = $"Climate.Parameter.{climateParameter.name}";
            string tooltipText = MonoSingleton<StringsController>.Instance.GetStringOrDefault(topKey);
            sb.Append(tooltipText);

            List<ClimateCondition> relevantConditions = new List<ClimateCondition>();

            foreach (ClimateCondition condition in GameController.Instance.GameState.MissionData.climateData.climateConditions)
            {
                foreach (ClimateThreshold climateThreshold in condition.requiredThresholds)
                {
                    if (climateThreshold.parameter == climateParameter)
                    {
                        relevantConditions.Add(condition);
                        // The break adds each condition once even when several of its thresholds
                        // use this parameter.
                        break;
                    }
                }
            }
            
            if (relevantConditions.Count > 0)
            {
                // The blank lines are added whenever some condition uses the parameter, even if
                // none of them is shown on the interface.
                sb.AppendLine();
                sb.AppendLine();

                HashSet<string> relevantStatusLines = new HashSet<string>();

                foreach (ClimateCondition condition in relevantConditions)
                {
                    if (condition.showOnInterface)
                    {
                        string keyBase = "Climate.ExtraStrings.Affects";
                        string baseString = MonoSingleton<StringsController>.Instance.GetStringOrDefault(keyBase);

                        string conditionKey = $"{condition.effectStringKey}.Appended";
                        string conditionString =
                            MonoSingleton<StringsController>.Instance.GetStringOrDefault(conditionKey);
                        string renderedString =
                            string.Format(baseString, $"<color=#F0B103>{conditionString}</color>");

                        // Conditions that render the same sentence are listed once.
                        if (!relevantStatusLines.Contains(renderedString))
                        {
                            relevantStatusLines.Add(renderedString);
                            sb.AppendLine(renderedString);
                        }
                    }
                }
            }
            
            List<Type> allowedTypes = new List<Type>();
            // At progression tier 1 only the tier 1 buildings are considered; otherwise all
            // loadout buildings are.
            List<Type> allBuildingList =
                (MonoSingleton<GameController>.Instance.GameState.progressionState.ProgressionTier == 1 ? 
                    new List<Type>(MonoSingleton<GameController>.Instance.GameState.loadoutState.Tier1Buildings) : 
                    new List<Type>(MonoSingleton<GameController>.Instance.GameState.loadoutState.AllBuildings));

            foreach (Type buildingType in allBuildingList)
            {
                Model.Buildings.Building createBuilding = Model.Buildings.BuildingFactory.CreateBuilding(buildingType);
                
                if (createBuilding != null)
                {
                    BuildingData data = createBuilding.BuildingData;

                    // A building qualifies only if its effectiveness ranges depend on this
                    // parameter and its mission display data provides at least one type. The first
                    // provided type names it in the growth line.
                    if (data.hasClimateEffectivenessRanges && data.GetClimateParameterForEffectivenessRanges() == climateParameter && data.GetDisplayDataForMission().displayedProvidedTypes.Count > 0)
                    {
                        allowedTypes.Add(buildingType);
                    }
                }
            }
            
            if (allowedTypes.Count > 0)
            {
                sb.AppendLine();
                foreach (Type allowedType in allowedTypes)
                {
                    BuildingData typeData = Model.Buildings.BuildingFactory.CreateBuilding(allowedType).BuildingData;
                    string affectsGrowth = string.Format(MonoSingleton<StringsController>.Instance.GetStringOrDefault("Climate.ExtraStrings.AffectsGrowth"),
                        MonoSingleton<StringsController>.Instance.GetColoredTypeString(typeData.GetDisplayDataForMission().displayedProvidedTypes[0]));
                    sb.AppendLine(affectsGrowth);
                }
            }

            // The popup is placed up by the panel's screen height, left by its screen width and
            // down 5 units scaled by the canvas scaler's scale magnitude, all relative to the
            // panel's position.
            MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(
                this._rectTransform.position + new Vector3(0f,
                    _rectTransform.GetScreenSpaceHeight(MonoSingleton<UIHandler>.Instance.uiCanvas)) -
                new Vector3(_rectTransform.GetScreenSpaceWidth(MonoSingleton<UIHandler>.Instance.uiCanvas), 0f) -
                new Vector3(0f, 5f * MonoSingleton<UIHandler>.Instance.canvasScaler.GetComponent<RectTransform>().localScale.magnitude, 0f),
                sb.ToString());
        }

        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerExit(null);

            // In touch mode the tooltip stays open when the pointer leaves.
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                return;
            }

            OnPointerExitFunctions();
        }
        
        protected override void OnPointerExitFunctions()
        {
            MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
        }

        /// <summary>
        /// Each call starts its own coroutine, so overlapping calls lower the value faster.
        /// </summary>
        public void FlashBarBorder()
        {
            StartCoroutine(FlashBarBorderRoutine());
        }

        /// <summary>
        /// For 30 seconds the border pulses between its starting colour and red, the text turns red
        /// and the parameter drops by 70 per second through commands. That is about 70 × 30 = 2100
        /// units in total, spread over frames by Time.deltaTime.
        /// </summary>
        System.Collections.IEnumerator FlashBarBorderRoutine()
        {
            Color originalBorderColor = barBorder.color;
            float timeout = 30f;
            text.color = Color.red;
            
            while (timeout > 0f)
            {
                timeout -= Time.deltaTime;

                barBorder.color = Color.Lerp(originalBorderColor, Color.red, MathUtils.NormalizedSin(Time.time * 5f));
                ChangeValue(70f * Time.deltaTime * -1f);
                
                yield return null;
            }
        }

        /// <summary>
        /// Wraps a single climate change in a Command with no deltas, marked as not a player
        /// command, and runs it through GameController.ExecuteCommand.
        /// </summary>
        void ChangeValue(float amount)
        {
            Command command = new Command(new List<Delta>())
            {
                ClimateImpact = new ClimateImpact()
                {
                    climateImpacts = new List<ClimateImpact.ClimatePair>()
                    {
                        new ClimateImpact.ClimatePair()
                        {
                            climateParameter = climateParameter,
                            f = amount
                        }
                    }
                }
            };

            command.isPlayerCommand = false;
            
            GameController.Instance.ExecuteCommand(command);
        }
    }
}
