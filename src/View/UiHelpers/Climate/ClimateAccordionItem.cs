/*
 * Shows one climate condition as a row in ClimateAccordion. Init fills in the reward, description
 * and requirement texts and sizes them from the accordion's largest requirement count. Update then
 * checks each threshold against the game's climate state every frame and rebuilds the coloured
 * requirement string when any result changes. When the whole condition holds, the row flashes,
 * strikes through, asks the accordion for a notification, records the achievement and autosaves,
 * then stops checking. The same prefab serves as a notification row: Init with isNotification
 * marks it complete, so it only plays a delayed strikethrough. Pointer events forward hover,
 * unhover and click to the accordion.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;
using Controller;
using Data.Climate;
using Framework;
using Global;
using SoundManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using View.Handlers;
using TMPro;

namespace View.UiHelpers.Climate
{
    public class ClimateAccordionItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private Color normalColour;
        [SerializeField] private Color hoverColour;

        [SerializeField] private Color normalTextColour;
        [SerializeField] private Color disabledTextColour;

        /// <summary>
        /// Overwritten in Init from the accordion's maximum requirement count; SetExpanded tweens
        /// the description width between these two values.
        /// </summary>
        [SerializeField] private float expandedTextWidth;
        [SerializeField] private float collapsedTextWidth;

        [SerializeField] private Image border;
        [SerializeField] private Image pin;
        [SerializeField] private Image strikeThrough;
        [SerializeField] private Image tick;
        [SerializeField] private Image flash;

        [SerializeField] private TextMeshProUGUI rewardText;
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private TextMeshProUGUI requirementText;

        [SerializeField] private EffectSoundBank completionSound;
        [SerializeField] private EffectSoundBank pinSound;
        [SerializeField] private EffectSoundBank unpinSound;

        /// <summary>
        /// Init is called right after Instantiate in ShowNotification, before Start runs, so both
        /// Init and Start look this up when it is missing.
        /// </summary>
        private ClimateAccordion _accordion;
        public ClimateCondition Condition { get; private set; }

        public RectTransform rectTransform;

        private StringsController stringsController;

        /// <summary>
        /// Seconds a notification row waits before its strikethrough. The count runs down in Update
        /// and fires once it drops below zero.
        /// </summary>
        private float _notificationStrikeDelay = 1.5f;

        private string _requirementText;

        /// <summary>
        /// Set when the condition completes, and from the start for notification rows; once set,
        /// Update stops checking thresholds.
        /// </summary>
        private bool _wasComplete = false;

        /// <summary>
        /// Last known met state for each threshold, so the requirement string is rebuilt only when
        /// a state changes.
        /// </summary>
        private Dictionary<ClimateThreshold, bool> _thresholdChecks;

        private bool _isNotification;

        /// <summary>
        /// Whether the mission's stored completion list already contains this condition; once true,
        /// it is not looked up again.
        /// </summary>
        private bool _hasBeenDiscovered;

        private void Awake()
        {
            stringsController = MonoSingleton<StringsController>.Instance;
        }

        private void Start()
        {
            if (!_accordion)
            {
                _accordion = GetComponentInParent<ClimateAccordion>();
            }

            ShowPinIcon(false);
            tick.enabled = false;
        }

        #region Data

        /// <summary>
        /// Populate description fields etc
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="isNotification"></param>
        public void Init(ClimateCondition condition, bool isNotification = false)
        {
            Condition = condition;
            UpdateRequirementString();

            // A zero reward hides the reward text. Otherwise the sprite tag comes before the
            // amount, so a reward of 25 shows the resources sprite followed by 25.
            if (condition.resourceRewardWhenCompleted == 0)
            {
                rewardText.enabled = false;
            }
            else
            {
                rewardText.enabled = true;

                rewardText.text =
                    $"<sprite name=\"resourcesTextSprite\">{condition.resourceRewardWhenCompleted}";

                rewardText = stringsController.SetUpFont(rewardText, true);
            }

            // The description uses the condition's effect key with ".Tooltip" appended.
            descriptionText.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault(
                condition.effectStringKey + ".Tooltip", false);
            descriptionText = stringsController.SetUpFont(descriptionText, true);

            requirementText.text = _requirementText;
            requirementText = stringsController.SetUpFont(requirementText, true);

            if (!_accordion)
            {
                _accordion = GetComponentInParent<ClimateAccordion>();
            }

            var maxReqs = _accordion.GetMaxRequirements();

            var reqRect = requirementText.GetComponent<RectTransform>();
            var descRect = descriptionText.GetComponent<RectTransform>();

            // Widths follow the largest threshold count. With maxReqs 2, the expanded width is
            // 400, the collapsed width is 250 and the requirement box is 260.
            expandedTextWidth = 600f - (maxReqs * 100);
            collapsedTextWidth = 450f - (maxReqs * 100);

            reqRect.SetLocalWidth(60 + (100 * maxReqs));
            descRect.SetLocalWidth(expandedTextWidth);

            // Filled only on the first Init, so a repeated Init keeps the existing states. Init
            // must run before the first Update, because Update looks up every threshold in this
            // dictionary.
            if (_thresholdChecks == null)
            {
                _thresholdChecks = new Dictionary<ClimateThreshold, bool>();
                foreach (var threshold in Condition.requiredThresholds)
                {
                    var met =
                        threshold.Evaluate(MonoSingleton<GameController>.Instance.GameState.climateState);
                    _thresholdChecks[threshold] = met;
                }
            }

            // Notification rows flash at once and are treated as already complete, so Update never
            // re-evaluates them or raises another notification.
            if (isNotification)
            {
                Flash();

                _isNotification = true;

                _wasComplete = true;
            }
            else
            {
                _wasComplete = false;
            }
        }

        /// <summary>
        /// Update the requirements if they've changed, then check the condition for completion
        /// </summary>
        private void Update()
        {
            // Countdown for notification rows only. From 1.5 s it fires Strikethrough on the first
            // frame the counter goes negative, and the >= 0 check then stops further decrements.
            if (_isNotification && _notificationStrikeDelay >= 0f)
            {
                _notificationStrikeDelay -= Time.deltaTime;

                if (_notificationStrikeDelay < 0f)
                {
                    Strikethrough(true);
                }
            }

            if (_wasComplete)
            {
                return;
            }

            var refresh = false;

            foreach (var threshold in Condition.requiredThresholds)
            {
                var met =
                    threshold.Evaluate(MonoSingleton<GameController>.Instance.GameState.climateState);

                // Only a changed threshold triggers a rebuild; the stored state is updated at the
                // same time.
                if (met != _thresholdChecks[threshold])
                {
                    refresh = true;
                    _thresholdChecks[threshold] = met;
                }
            }


            if (refresh)
            {
                UpdateRequirementString();
            }

            // Completion runs once, because _wasComplete is set in the same block. The accordion
            // may still skip the notification if it is expanded or if this condition is pinned.
            if (Condition.Evaluate(MonoSingleton<GameController>.Instance.GameState.climateState))
            {
                Flash();
                Strikethrough(true, 0.5f);
                _accordion.ShowNotification(Condition);
                _wasComplete = true;

                completionSound.Play();

                MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState
                    .metaProgressState.AchieveClimate(Condition.keyWhenTrue);
                
                MonoSingleton<CampaignStateManager>.Instance.AutosaveCurrentGameState();
            }

            if (!_hasBeenDiscovered)
            {
                // The mission's stored completion list is checked every frame until it contains
                // this condition's key; the tick is then shown.
                _hasBeenDiscovered = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState
                    .GetMissionCompletionData(MonoSingleton<GameController>.Instance.GameState.missionKey, true)
                    .climateCompleted.Contains(Condition.keyWhenTrue);
    
                if (_hasBeenDiscovered)
                {
                    tick.enabled = true;
                }
            }
        }

        /// <summary>
        /// Build string from condition requirements
        /// </summary>
        private void UpdateRequirementString()
        {
            // Each threshold adds its text coloured by whether it holds right now, followed by a
            // space, so two thresholds give both texts with a space after each.
            var strings = "";
            foreach (var threshold in Condition.requiredThresholds)
            {
                var tempColor = threshold.Evaluate(MonoSingleton<GameController>.Instance.GameState.climateState)
                    ? MonoSingleton<ColorHandler>.Instance.IdealBarColor
                    : MonoSingleton<ColorHandler>.Instance.UnmetColor;
                var text = threshold.GetStringFormWithColouredNumbers(tempColor);

                text += " ";

                strings += text;
            }

            _requirementText = strings;

            requirementText.text = _requirementText;
            // SetUpFont returns the component to use, so the field is reassigned.
            requirementText = stringsController.SetUpFont(requirementText, true);
        }

        #endregion

        /// <summary>
        /// On click toggle pin
        /// </summary>
        private void TogglePin()
        {
            // The accordion decides between pinning, unpinning, and just expanding the panel while
            // it is collapsed.
            _accordion.SetPinnedItem(this);
        }


        #region Events

        /// <summary>
        /// Highlight item
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerEnter(PointerEventData eventData)
        {
            border.color = hoverColour;
            _accordion.HoverItem(this);

            // The popup appears only when the description is truncated. It is raised by 5 units
            // scaled by the canvas scale factor.
            if (descriptionText.isTextTruncated)
            {
                MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(
                    descriptionText.transform.position + new Vector3(0f, 5f * MonoSingleton<UIHandler>.Instance.canvasScaler.scaleFactor), descriptionText.text);
            }
        }

        /// <summary>
        /// Back to normal
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerExit(PointerEventData eventData)
        {
            border.color = normalColour;
            _accordion.UnhoverItem(this);
            MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
        }

        /// <summary>
        /// Toggle pin on if notification, collapse the pop-ups
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerClick(PointerEventData eventData)
        {
            // A notification click clears all notification rows and toggles the accordion.
            // Notifications are only created while it is collapsed.
            if (_isNotification)
            {
                _accordion.CollapseNotifications();
                _accordion.ToggleExpansion();
            }
            else
            {
                TogglePin();
            }
        }

        #endregion


        #region Tweens
        /// <summary>
        /// Toggle pin show
        /// </summary>
        /// <param name="show"></param>
        public void ShowPinIcon(bool show)
        {
            // Pinning and unpinning each play their own sound, including the unpin call made in
            // Start.
            pin.enabled = show;
            if (show)
            {
                pinSound.Play();
            }
            else
            {
                unpinSound.Play();
            }
        }

        /// <summary>
        /// Toggle the tick mark showing condition completion
        /// </summary>
        /// <param name="show"></param>
        public void ShowTickIcon(bool show)
        {
            // The tick needs both the requested state and a prior completion record.
            tick.enabled = show && _hasBeenDiscovered;
        }

        /// <summary>
        /// Toggle the reward sprite
        /// </summary>
        /// <param name="expanded"></param>
        public void SetExpanded(bool expanded)
        {
            // Collapsing hides the reward and pin. The description tweens over 0.15 s to
            // expandedTextWidth or collapsedTextWidth, with its height fixed at 50.
            rewardText.gameObject.SetActive(expanded);
            pin.gameObject.SetActive(expanded);
            ShowTickIcon(expanded);

            descriptionText.rectTransform.DOSizeDelta(
                new Vector2(expanded ? expandedTextWidth : collapsedTextWidth, 50f),
                0.15f);
        }

        /// <summary>
        /// Hide highlight border
        /// </summary>
        /// <param name="show"></param>
        public void ShowBoarder(bool show)
        {
            border.enabled = show;
        }

        /// <summary>
        /// Move strikethrough image and change text color
        /// </summary>
        /// <param name="show"></param>
        private void Strikethrough(bool show, float delay = 0f)
        {
            strikeThrough.gameObject.SetActive(show);
            // Resets the line to 1% of its width on each call, then scales it to full width over
            // 0.35 s, optionally after a delay; completion passes 0.5 s.
            strikeThrough.transform.localScale = strikeThrough.transform.localScale.WithX(0.01f);

            if (delay > 0f)
            {
                strikeThrough.transform.DOScaleX(1f, 0.35f).SetEase(Ease.OutSine)
                    .SetDelay(delay);
            }
            else
            {
                strikeThrough.transform.DOScaleX(1f, 0.35f).SetEase(Ease.OutSine);
            }

            // Description, requirement and reward text all switch to the disabled colour while
            // struck through.
            descriptionText.color = requirementText.color = show ? disabledTextColour : normalTextColour;
            rewardText.color = show ? disabledTextColour : normalTextColour;
        }

        /// <summary>
        /// flash white on completion
        /// </summary>
        public void Flash()
        {
            // Sets the flash overlay to opaque white, then fades its alpha to zero over 0.2 s
            // after a 0.15 s delay.
            flash.color = Color.white;
            flash.DOFade(0, 0.2f).SetDelay(0.15f);
        }
        #endregion
    }
}
