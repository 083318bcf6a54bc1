/*
 * Drives the climate UI: a panel for each climate parameter in the game state, an accordion item
 * for each condition marked showOnInterface, floating impact and effectiveness indicators, and the
 * growing-conditions panel for a selected building. Start fills both panel dictionaries, and most
 * public methods index them, so those methods must not run before Start. Threshold lines on the
 * parameter panels are rebuilt from scratch whenever the active accordion filter changes. Update
 * counts down per-parameter timers that throttle impact icons, and shows or hides radioactivity
 * conditions depending on whether radioactivity has spawned. A language change re-initialises the
 * accordion items.
 */
using System.Collections.Generic;
using System.Linq;
using ArabicSupport;
using Controller;
using Data;
using Data.Climate;
using Framework;
using Lib;
using Lib.InteractionModes;
using Model;
using Model.Buildings;
using Model.Commands;
using Model.State;
using SoundManager;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Decor.City;
using View.Handlers.Selection;


namespace View.Handlers
{
    public class ClimateInterfaceHandler : MonoSingleton<ClimateInterfaceHandler>, MonoBehaviourMethodExtensions.ILateStart
    {
        [SerializeField] private View.UiHelpers.Panels.ClimateParameterPanel climateTypePanel;
        [SerializeField] private View.UiHelpers.Climate.ClimateAccordionItem climateConditionItem;
        [SerializeField] private View.UiHelpers.Climate.ClimateImpactIndicatorIcon impactIndicatorIcon;
        [SerializeField] private View.UiHelpers.Climate.ClimateEffectivenessIndicatorText effectivenessIndicatorText;
        /// <summary>
        /// Container for condition items in non-touch mode. thresholdPanelParentMobile is the one
        /// used in touch mode, and thresholdPanelRoot picks between them.
        /// </summary>
        [SerializeField] public Transform climatePanelParent;
        [SerializeField] public Transform thresholdPanelParent;
        [SerializeField] public Transform thresholdPanelParentMobile;
     
        [SerializeField] private Transform growingConditionsPanel;
        /// <summary>
        /// Pip sprites are handed out by condition index, passed through Wrap when there are more
        /// conditions than sprites.
        /// </summary>
        [SerializeField] private List<Sprite> climateThresholdPips;
        [SerializeField] Canvas mainCanvas;
        [SerializeField] Transform resourceTornadoArchPoint;

        /// <summary>
        /// When set, parameter panels start in debug state and the climate panel parent is moved to
        /// sibling index 100. UpdateDebugState pushes later changes to existing panels.
        /// </summary>
        public bool debugClimate;

        private Dictionary<ClimateParameter, View.UiHelpers.Panels.ClimateParameterPanel> _panels;
        private Dictionary<ClimateCondition, View.UiHelpers.Climate.ClimateAccordionItem> _thresholdPanels;
        /// <summary>
        /// Seconds left before another impact icon may appear for each parameter. An icon is
        /// allowed only when the value is 0 or below.
        /// </summary>
        private Dictionary<ClimateParameter, float> _climateParameterTimers;
        private TextMeshProUGUI growthPanelText;

        /// <summary>
        /// Reads the flag that SetRootForAccordion sets, so it is only meaningful after that call.
        /// </summary>
        private Transform thresholdPanelRoot => useingScrollClimateConditions ? thresholdPanelParentMobile : thresholdPanelParent;
        private bool useingScrollClimateConditions;

        public View.UiHelpers.Climate.ClimateAccordionItem ActiveThresholdPanel { get; private set; }

        /// <summary>
        /// Subscribes to language changes only if a StringsController exists at this point;
        /// OnDestroy unsubscribes the same way.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            if(MonoSingleton<StringsController>.TryGetInstance(out StringsController stringsController) == true)
            {
                stringsController.LanguageChanged += OnLanguageChanged;
            }
        }

        private void Start()
        {
            _panels = new Dictionary<ClimateParameter, View.UiHelpers.Panels.ClimateParameterPanel>();
            _climateParameterTimers = new Dictionary<ClimateParameter, float>();
            // Panels and timers share the same keys, so every parameter in the climate state has
            // both. Timers start at 0, so the first impact of each parameter shows at once.
            foreach (var pair in GameController.Instance.GameState.climateState.ClimateParameters)
            {
                _panels[pair.Key] = Instantiate(climateTypePanel, climatePanelParent);
                _panels[pair.Key].Init(pair.Key, debugClimate);
                _climateParameterTimers[pair.Key] = 0;
            }

            if (debugClimate)
            {
                climatePanelParent.transform.SetSiblingIndex(100);
            }

            _thresholdPanels = new Dictionary<ClimateCondition, View.UiHelpers.Climate.ClimateAccordionItem>();

            // Conditions without showOnInterface get no item, so _thresholdPanels has keys only
            // for shown conditions. UpdateStrings and RefreshThresholdLines skip the others before
            // indexing it.
            for (var i = 0; i < GameController.Instance.GameState.MissionData.climateData.climateConditions.Count; i++)
            {
                var condition = GameController.Instance.GameState.MissionData.climateData.climateConditions[i];

                if (condition.showOnInterface)
                {
                    // Runs once per shown condition. It re-reads touch mode and switches which
                    // container is active before each item is created.
                    SetRootForAccordion();
                    View.UiHelpers.Climate.ClimateAccordionItem item = Instantiate(climateConditionItem, thresholdPanelRoot);
                    if(useingScrollClimateConditions)
                    {
                       // In scroll mode the item's contents are aligned middle-left.
                       item.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleLeft;
                    }
                    _thresholdPanels[condition] = item;
                    _thresholdPanels[condition].Init(condition);
                }
            }

            // No filter is active yet, so this call only clears the lines on every panel.
            RefreshThresholdLines();
            growthPanelText = growingConditionsPanel.GetComponentInChildren<TextMeshProUGUI>();
        }

        private void SetRootForAccordion()
        {
            // Touch mode selects the scrolling container. The other container's ancestor is
            // deactivated so only one list is visible; for the mobile container that ancestor is
            // its grandparent, for the other its parent.
            useingScrollClimateConditions = SelectionHandler.Instance.IsInTouchMode;
            
            thresholdPanelParent.parent.gameObject.SetActive(!useingScrollClimateConditions);
            thresholdPanelParentMobile.parent.parent.gameObject.SetActive(useingScrollClimateConditions);
        }

        private void OnDestroy()
        {
            if(MonoSingleton<StringsController>.TryGetInstance(out StringsController stringsController) == true)
            {
                stringsController.LanguageChanged -= OnLanguageChanged;
            }
        }


        public void UpdateDebugState()
        {
            foreach (var pair in _panels)
            {
                var panel = pair.Value;

                panel.UpdateDebugState(debugClimate);
            }
        }


        private void Update()
        {
            if (GameController.Instance.CurrentInteractionMode is CutsceneInteractionMode)
            {
                return;
            }

            // Keys are copied to an array first, so the dictionary is not written while its key
            // collection is being enumerated.
            var pairs = _climateParameterTimers.Keys.ToArray();

            foreach (var pair in pairs)
            {
                _climateParameterTimers[pair] -= Time.deltaTime;
            }

            // Runs every frame outside cutscenes, setting the active state of every radioactivity
            // condition item.
            ToggleRadioactiveThresholds(GameController.Instance.GameState.climateState.hasRadioactivitySpawned);
        }

        private void OnLanguageChanged(AvailableLanguages newLanguage)
        {
           UpdateStrings();
        }

        private void UpdateStrings()
        {
            var conditions = GameController.Instance.GameState.MissionData.climateData.climateConditions;

            if (conditions == null || _thresholdPanels == null)
            {
                return;
            }
            for (var i = 0; i < conditions.Count; i++)
            {
                var condition = conditions[i];

                if (condition.showOnInterface == false)
                {
                    continue;
                }

                // Indexing cannot miss here, because only shown conditions were added in Start.
                // The Unity null check skips items whose objects were destroyed.
                var climateConditionPanel = _thresholdPanels[condition];

                if (climateConditionPanel != null)
                {
                    climateConditionPanel.Init(condition);
                }
            }
        }

        /// <summary>
        /// Shows or hides a condition's item when any of its required thresholds concerns
        /// radioactivity; the break stops after the first such threshold. Items with no
        /// radioactivity threshold are left untouched.
        /// </summary>
        private void ToggleRadioactiveThresholds(bool on)
        {
            foreach (var climateConditionPair in _thresholdPanels)
            {
                foreach (var threshold in climateConditionPair.Key.requiredThresholds)
                {
                    if (threshold.parameter == ClimateParameter.Radioactivity)
                    {
                        climateConditionPair.Value.gameObject.SetActive(on);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Both endpoints are UI transform positions treated as screen points, converted to world
        /// space and moved forward by five times the camera's near clip distance. For example, a
        /// near plane of 0.3 moves them 1.5 units forward.
        /// </summary>
        public void SendResourceTornadoFromBottomRight()
        {
            Camera cam = Camera.main;

            ResourceTornadoHandler.Instance.SendResourceBackToCurrencyPointLots(
                cam.ScreenToWorldPoint(climatePanelParent.position)
                + cam.nearClipPlane *
                cam.transform.forward
                * 5,
                
                cam.ScreenToWorldPoint(resourceTornadoArchPoint.position) + cam.nearClipPlane * cam.transform.forward
                                                                                        * 5);
        }

        /// <summary>
        /// Skipped while the climate panel is disabled. Icons appear only for parameters the
        /// climate state has, at the command's centre point raised to height 2.
        /// </summary>
        public void DisplayClimateImpact(Command c)
        {
            if (!GameController.Instance.CurrentInteractionMode.ClimatePanelEnabled()) return;
            
            if (c.HasClimateImpact)
            {
                foreach (var climateImpactPair in c.ClimateImpact.climateImpacts)
                {
                    if (GameController.Instance.GameState.climateState.HasClimateParameter(climateImpactPair.climateParameter))
                    {
                        CreateClimateImpactIndicatorIcon(climateImpactPair,
                            c.GetCommandCenterPoint.ToVector3XZ().WithY(2f));
                    }
                }
            }
        }

        public void SelectBuilding(Building building)
        {
            var data = building.BuildingData;

            // Only buildings whose data enables effectiveness ranges show the panel; for others
            // the panel is left as it was.
            if (data.displayClimateEffectivenessRanges == true)
            {
                growingConditionsPanel.GetComponentInChildren<UiTweener>()
                    .Show();

                string text =
                    UiHelpers.Climate.ClimateInfoPanel.GetInfoText(data,
                        false);

                if(StringsController.Instance.IsArabic == true)
                {
                    // Arabic text is passed through ArabicFixer.Fix before it is assigned to the
                    // label.
                    text = ArabicFixer.Fix(text);
                }

                growthPanelText.text = text;
                // SetUpFont returns a label, and the cached field is replaced by that result.
                growthPanelText = StringsController.Instance.SetUpFont(growthPanelText);
            }
        }

        public void DeselectBuilding()
        {
            growingConditionsPanel.GetComponentInChildren<UiTweener>().Hide();
        }

        public void SetActiveThresholdFilter(View.UiHelpers.Climate.ClimateAccordionItem panel)
        {
            ActiveThresholdPanel = panel;
            RefreshThresholdLines();
        }

        public void ClearAllThresholdFilters()
        {
            ActiveThresholdPanel = null;
            RefreshThresholdLines();
        }

        /// <summary>
        /// Clears the lines on every parameter panel, then adds lines only for the condition whose
        /// item is the active filter, one per panel. Its pip comes from the condition's index in
        /// the full list, hidden conditions included. With no active filter no lines are added.
        /// </summary>
        public void RefreshThresholdLines()
        {
            var conditions = GameController.Instance.GameState.MissionData.climateData.climateConditions;

            foreach (var climateParamPairPanel in _panels)
            {
                climateParamPairPanel.Value.ClearThresholdLines();
            }

            for (var i = 0; i < conditions.Count; i++)
            {
                var condition = conditions[i];

                if (!condition.showOnInterface) continue;

                if (_thresholdPanels[condition] == ActiveThresholdPanel)
                {
                    foreach (var climateParamPairPanel in _panels)
                    {
                        climateParamPairPanel.Value.AddThresholdLine(condition,
                            climateThresholdPips[(i).Wrap(0, climateThresholdPips.Count - 1)]);
                    }
                }
            }
        }


        /// <summary>
        /// Hands the projected state to every parameter panel as a preview;
        /// HideProjectedClimateChange removes the previews again.
        /// </summary>
        public void ShowProjectedClimateChange(GameState projectedState)
        {
            foreach (var panel in _panels)
            {
                panel.Value.ShowPreview(projectedState);
            }
        }

        public void HideProjectedClimateChange()
        {
            foreach (var panel in _panels)
            {
                panel.Value.HidePreview();
            }
        }

        private void CreateClimateImpactIndicatorIcon(ClimateImpact.ClimatePair climateImpact, Vector3 worldPosition)
        {
            // A parameter with no timer never gets icons. After an icon is shown, that parameter
            // gets no further icon for 3 seconds.
            if (!_climateParameterTimers.ContainsKey(climateImpact.climateParameter)) return;

            if (_climateParameterTimers[climateImpact.climateParameter] > 0) return;

            var impactImage = Instantiate(impactIndicatorIcon,
                Camera.main.WorldToScreenPoint(
                    worldPosition), Quaternion.identity, UIHandler.Instance.uiMarkupLowerParent.transform);
            impactImage.Init(climateImpact);
            _climateParameterTimers[climateImpact.climateParameter] = 3f;
        }

        /// <summary>
        /// The ideal-climate sound plays as soon as this is called, while the delay is only passed
        /// to the text's Init.
        /// </summary>
        public void CreateClimateEffectivenessRangeIndicator(Building building,
            Vector3 worldPosition, float delay)
        {
            ScriptableObjectSingleton<AudioHolder>.Instance.idealClimateSound.Play();

            Instantiate(effectivenessIndicatorText,
                    Camera.main.WorldToScreenPoint(
                        worldPosition), Quaternion.identity, UIHandler.Instance.uiMarkupLowerParent.transform)
                .Init(building, delay);
        }
 
        /// <summary>
        /// Returns null for a parameter that has no panel.
        /// </summary>
        public View.UiHelpers.Panels.ClimateParameterPanel GetClimateParameterPanel(ClimateParameter climateParameter)
        {
            if (_panels.ContainsKey(climateParameter))
            {
                return _panels[climateParameter];
            }

            return null;
        }

        public void HideClimateParameter(ClimateParameter climateParameter)
        {
            if (_panels.ContainsKey(climateParameter))
            {
                print($"Hiding {climateParameter}");

                _panels[climateParameter].GetComponent<UiTweener>().Hide();
            }
        }

        public void ShowClimateParameter(ClimateParameter climateParameter)
        {
            if (_panels.ContainsKey(climateParameter))
            {
                _panels[climateParameter].GetComponent<UiTweener>().Show();
            }
        }
        
        /// <summary>
        /// Toggling also turns all sirens on when it shows the panel and off when it hides it.
        /// HideClimateParameter and ShowClimateParameter leave the sirens alone.
        /// </summary>
        public void ToggleClimateParameter(ClimateParameter climateParameter)
        {
            if (_panels.ContainsKey(climateParameter))
            {
                UiTweener panel = _panels[climateParameter].GetComponent<UiTweener>();
                if (panel.IsHidden)
                {
                    panel.Show();
                    Siren.TurnOnAllSirens();
                }
                else
                {
                    panel.Hide();
                    Siren.TurnOffAllSirens();
                }
            }
        }
        
        
    }
}
