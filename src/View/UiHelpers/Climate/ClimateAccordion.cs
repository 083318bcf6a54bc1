/*
 * Drives the collapsible panel of climate conditions. It animates the list between an expanded and
 * a collapsed layout, tracks at most one pinned item whose thresholds stay filtered in
 * ClimateInterfaceHandler, and stacks short-lived notification rows in a separate panel. Items
 * call back into it on hover, unhover and click, and it turns those into set-filter or
 * clear-filter calls. Apart from Awake, only ToggleExpansion changes _isExpanded, and Hide, Show,
 * SetPinnedItem and LateStart all go through it. Each frame, Update repositions the panel from
 * whether any notification row exists and from the current expansion state.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Controller;
using Data.Climate;
using Framework;
using JetBrains.Annotations;
using SoundManager;
using View.Handlers;
using View.Handlers.Selection;
using Random = UnityEngine.Random;

namespace View.UiHelpers.Climate
{
    public class ClimateAccordion : MonoSingleton<ClimateAccordion>, MonoBehaviourMethodExtensions.ILateStart
    {
        /// <summary>
        /// Fixed pixel sizes. The scroll view height is clamped to maxScrollViewHeight. A pinned
        /// item is narrowed to pinnedItemWidth while collapsed in touch mode and restored to
        /// scrolItemWidth on expand. defaultAccordionHeight is the row pitch used to offset the
        /// scroll content.
        /// </summary>
        private float maxScrollViewHeight = 408f;
        private float targetScrollViewWidth = 876f;
        private float defaultAccordionHeight = 68f;
        private float pinnedItemWidth = 550f;
        private float scrolItemWidth = 860f;
        private float itemHeight = 60f;
        [SerializeField] private bool startExpanded;

        /// <summary>
        /// Collapsed heights for the list masker and the scroll view. The pin variants apply when
        /// an item is pinned, so one row can stay visible.
        /// </summary>
        [SerializeField] private float collapsedHeight;
        [SerializeField] private float collapsedScroll;
        [SerializeField] private float collapsedPinHeight;

        /// <summary>
        /// Anchored positions chosen by SetPositionOffset: one for when any notification is
        /// showing, otherwise one per expansion state.
        /// </summary>
        [SerializeField] private Vector3 posWithNotification;
        [SerializeField] private Vector3 posWithoutNotificationExpanded;
        [SerializeField] private Vector3 posWithoutNotificationCollapsed;

        [SerializeField] private LayoutElement listMasker;
        [SerializeField] private RectTransform itemHolder;
        [SerializeField] public RectTransform arrowImage;
        [SerializeField] private ClimateAccordionItem itemPrefab;
        [SerializeField] private Image border;
        [SerializeField] private Image panel;
        [SerializeField] private LayoutElement notificationPanel;

        [SerializeField] private EffectSoundBank openSound;
        [SerializeField] private EffectSoundBank closeSound;

        [SerializeField] private GameObject heading;

        [SerializeField] private RectTransform scrollContentRectTransform;
        [SerializeField] private LayoutElement scrollViewLayoutElement;
        [SerializeField] private ScrollRect scrollRect;

        private bool _isExpanded = false;
        private ClimateAccordionItem _pinnedItem;
        private RectTransform _rectTransform;
        private Transform _notificationPanelTransform;

        /// <summary>
        /// Cached by GetMaxRequirements, where zero means not yet computed. A mission whose visible
        /// conditions all have no thresholds is therefore rescanned on every call.
        /// </summary>
        private int _maxRequirements = 0;


        private float animationTime = 0.25f;

        /// <summary>
        /// Start expanded, get components
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            // Starting as expanded makes the first ToggleExpansion, called from LateStart, run the
            // collapse branch.
            _isExpanded = true;

            _rectTransform = GetComponent<RectTransform>();

            // Cached for the per-frame child-count check in Update.
            _notificationPanelTransform = notificationPanel.transform;
        }

        /// <summary>
        /// Refresh sizes, collapse unless set to start expanded
        /// </summary>
        public override void LateStart()
        {
            base.LateStart();

            // Sizes the list masker from the laid-out item holder before the optional collapse, so
            // the expand and collapse tweens start from a real size.
            RefreshSizes();


            if (!startExpanded)
            {
                // _isExpanded is true from Awake, so this collapses the panel, animating to the
                // collapsed height and playing the close sound.
                ToggleExpansion();
            }
            else
            {
                // Already expanded, so only the arrow is rotated to the orientation that the
                // expand branch of ToggleExpansion would set.
                arrowImage.localRotation = Quaternion.Euler(0, 0, 180);
            }

            // Initial position only; Update overwrites it every frame through SetPositionOffset.
            _rectTransform.anchoredPosition = posWithoutNotificationCollapsed;
        }

        /// <summary>
        /// If sets to same item, de-select
        /// If set to different item set old to deselected and show
        /// If idle, toggle accordion to allow selection
        /// </summary>
        /// <param name="item"></param>
        public void SetPinnedItem(ClimateAccordionItem item)
        {
            // Pinning only works with the list open; while collapsed, a click just expands the
            // panel. For example, clicking item A while collapsed expands the panel, a second
            // click pins A, and a third click unpins it and clears all filters.
            if (_isExpanded == true)
            {
                if (item == _pinnedItem)
                {
                    item.ShowPinIcon(false);
                    _pinnedItem = null;
                    MonoSingleton<ClimateInterfaceHandler>.Instance.ClearAllThresholdFilters();
                }
                else
                {
                    if (_pinnedItem != null)
                    {
                        _pinnedItem.ShowPinIcon(false);
                    }

                    // The old pin icon is turned off before the new one is shown, so this method
                    // leaves at most one pin icon on.
                    MonoSingleton<ClimateInterfaceHandler>.Instance.SetActiveThresholdFilter(item);

                    item.ShowPinIcon(true);

                    _pinnedItem = item;
                }
            }
            else
            {
                ToggleExpansion();
            }
        }

        /// <summary>
        /// Work out max requirements from all thresholds
        /// </summary>
        /// <returns></returns>
        public int GetMaxRequirements()
        {
            if (_maxRequirements != 0)
            {
                return _maxRequirements;
            }

            for (int i = 0; i < MonoSingleton<GameController>.Instance.GameState.MissionData.climateData.climateConditions.Count; i++)
            {
                var item = MonoSingleton<GameController>.Instance.GameState.MissionData.climateData.climateConditions[i];
                // Only conditions shown on the interface count. For example, visible conditions
                // with 1, 3 and 2 thresholds give 3, which items use to size their requirement and
                // description text.
                if (item.showOnInterface == true && item.requiredThresholds.Count > _maxRequirements)
                {
                    _maxRequirements = item.requiredThresholds.Count;
                }
            }

            return _maxRequirements;
        }

        private void Update()
        {
            // Runs every frame, so the panel moves up while any notification row exists and moves
            // back once the last row is destroyed.
            SetPositionOffset(_notificationPanelTransform.childCount != 0);
        }

        /// <summary>
        /// On Hover
        /// </summary>
        /// <param name="item"></param>
        public void HoverItem(ClimateAccordionItem item)
        {
            // Hover previews this item's filter even while another item is pinned; UnhoverItem
            // restores the pinned one.
            MonoSingleton<ClimateInterfaceHandler>.Instance.SetActiveThresholdFilter(item);
        }

        /// <summary>
        /// On Hover Stop
        /// </summary>
        /// <param name="item"></param>
        public void UnhoverItem(ClimateAccordionItem item)
        {
            if (_pinnedItem)
            {
                MonoSingleton<ClimateInterfaceHandler>.Instance.SetActiveThresholdFilter(_pinnedItem);
            }
            else
            {
                MonoSingleton<ClimateInterfaceHandler>.Instance.ClearAllThresholdFilters();
            }
        }

        /// <summary>
        /// Collapse it
        /// </summary>
        public void Hide()
        {
            if (_isExpanded)
            {
                ToggleExpansion();
            }
        }

        /// <summary>
        /// Expand it
        /// </summary>
        public void Show()
        {
            if (_isExpanded == false)
            {
                ToggleExpansion();
            }
        }

        private bool useScrollView;
        private Transform itemsRoot;
        public void ToggleExpansion()
        {
            // The layout root is chosen fresh on every toggle: the scroll view content in touch
            // mode, otherwise the plain item holder. Items under the other root are not updated by
            // this call.
            useScrollView = SelectionHandler.Instance.IsInTouchMode;
            itemsRoot = useScrollView ? scrollContentRectTransform : itemHolder;
            var items = itemsRoot.GetComponentsInChildren<ClimateAccordionItem>();

            // Toggle between expanded and collapsed states
            if (_isExpanded)
            {
                // Collapsed
                if (!_pinnedItem)
                {
                    border.enabled = false;
                    panel.enabled = false;
                }

                // 568 is the fixed collapsed width. The height leaves room for the pinned row, or
                // for no row.
                listMasker.DOPreferredSize(
                    new Vector2(568f, _pinnedItem ? collapsedPinHeight : collapsedHeight),
                    animationTime).SetEase(Ease.OutExpo);

                scrollViewLayoutElement.DOPreferredSize(
                    new Vector2(568f, _pinnedItem ? collapsedScroll : collapsedHeight),
                    animationTime).SetEase(Ease.OutExpo);

                if (_pinnedItem)
                {
                    var rowHeight = itemPrefab.rectTransform.GetLocalHeight() + 8f;

                    // Slides the holder so the pinned row lands in the visible strip, offsetting
                    // by the rows after it. With 5 children, the pinned item at sibling index 1
                    // and rows of 60 + 8, y = 4 - (5 - 1 - 1) * 68 = -200.
                    itemHolder.DOAnchorPos(new Vector2(-4f,
                                4f - ((itemHolder.childCount - 1 -
                                       _pinnedItem.rectTransform.GetSiblingIndex()) * rowHeight)),
                            animationTime)
                        .SetEase(Ease.OutExpo);
                        
                    if (useScrollView)
                    {
                        // Moves the scroll content by sibling index times defaultAccordionHeight;
                        // index 3 gives y = 204. Vertical scrolling is then disabled so the strip
                        // stays on the pinned row, and every other row loses its border.
                        var targetYPos = _pinnedItem.transform.GetSiblingIndex() * defaultAccordionHeight;
                        var trans = scrollContentRectTransform.transform;
                        var pos = trans.localPosition;
                        pos.y = targetYPos;

                        trans.localPosition = pos;

                        _pinnedItem.rectTransform.sizeDelta = new Vector2(pinnedItemWidth, itemHeight);

                        scrollRect.vertical = false;

                        foreach (var item in items)
                        {
                            if (item == _pinnedItem)
                            {
                                continue;
                            }
                            item.ShowBoarder(false);
                        }
                    }
                }
                else
                {
                    // With nothing pinned, the scroll view is deactivated after 0.1875 s, before
                    // the 0.25 s size tween ends. This coroutine also runs when the scroll view is
                    // not in use.
                    itemHolder.DOAnchorPos(new Vector2(-4f, 4f), animationTime).SetEase(Ease.OutExpo);

                    /// Scroll view only
                    StartCoroutine(HideAfterTime(scrollViewLayoutElement.gameObject, animationTime * 0.75f));
                }

                foreach (var item in items)
                {
                    item.SetExpanded(false);
                }

                arrowImage.localRotation = Quaternion.identity;

                _isExpanded = false;
                closeSound.Play();

                heading.SetActive(false);
            }
            else
            {
                // Expanded
                if (!_pinnedItem)
                {
                    border.enabled = true;
                    panel.enabled = true;
                }

                // Expands to a width of 868 and to the holder's current layout height plus 8 of
                // padding. The holder tween below uses a literal 0.25, matching animationTime.
                listMasker.DOPreferredSize(
                    new Vector2(868f,
                        itemHolder.GetLocalHeight() + 8f), animationTime).SetEase(Ease.OutExpo);

                itemHolder.DOAnchorPos(new Vector2(-4f, 4f), 0.25f).SetEase(Ease.OutExpo);

                arrowImage.localRotation = Quaternion.Euler(0, 0, 180);


                if(useScrollView)
                {
                    scrollViewLayoutElement.gameObject.SetActive(true);
                    // Scroll view only
                    var height = scrollContentRectTransform.GetLocalHeight() + 8f;

                    // Clamps to the maximum. For example, content of 600 gives 608, which becomes
                    // 408, while content of 200 stays at 208.
                    if (height > maxScrollViewHeight)
                    {
                        height = maxScrollViewHeight;
                    }

                    scrollViewLayoutElement.DOPreferredSize(
                        new Vector2(targetScrollViewWidth, height),
                        animationTime);

                    scrollRect.vertical = true;

                    // Resets the content to the top, undoing the pinned offset applied on
                    // collapse, and gives the pinned row back its full width.
                    scrollContentRectTransform.transform.localPosition = Vector3.zero;

                    if (_pinnedItem != null)
                    {
                        _pinnedItem.rectTransform.sizeDelta = new Vector2(scrolItemWidth, itemHeight);
                    }
                }

                // Every item under the active root gets its border back, including rows hidden
                // during a pinned collapse.
                foreach (var item in items)
                {
                    item.SetExpanded(true);
                    item.ShowBoarder(true);
                }

                _isExpanded = true;
                openSound.Play();

                heading.SetActive(true);
            }

        }

        /// <summary>
        /// Waits the given seconds, then deactivates the object.
        /// </summary>
        private IEnumerator HideAfterTime(GameObject objectToHide, float time)
        {
            yield return new WaitForSeconds(time);

            objectToHide.SetActive(false);
        }

        /// <summary>
        /// Show a notification item, covid-esque
        /// </summary>
        /// <param name="condition"></param>
        public void ShowNotification(ClimateCondition condition)
        {
            // Don't show a notification if we're pinned to this condition
            if (_isExpanded || _pinnedItem != null && _pinnedItem.Condition == condition)
            {
                // Notifications appear only while collapsed. Because && binds tighter than ||, a
                // collapsed panel also skips a notification for the currently pinned condition.
                return;
            }

            // Each notification is a new prefab instance under the notification panel, so
            // childCount equals the number of live notification rows.
            var item = Instantiate(itemPrefab, notificationPanel.transform);

            item.Init(condition, true);

            var panelTransform = notificationPanel.transform;


            // The panel grows to one row pitch per child; two live rows of height 60 target 2 * 68
            // = 136. Once the grow finishes, the row shrinks to zero height from 4.5 s over 0.25
            // s, and the delayed call at 4.75 s removes it as that shrink ends.
            notificationPanel.DOFlexibleSize(
                new Vector2(0, (itemPrefab.rectTransform.GetLocalHeight() + 8f) * panelTransform.childCount),
                0.25f).OnComplete(() =>
            {
                item.rectTransform.DOSizeDelta(item.rectTransform.sizeDelta.WithY(0), 0.25f).SetDelay(4.5f);
                // The delayed call is targeted at notificationPanel, so DOKill on the panel in
                // CollapseNotifications cancels pending removals.
                DOVirtual.DelayedCall(4.75f, () =>
                {
                    // Detaching before Destroy lowers childCount immediately, since Unity destroys
                    // the object only at the end of the frame, so the resize below counts only the
                    // remaining rows.
                    item.transform.SetParent(null);
                    Destroy(item.gameObject);

                    notificationPanel.DOFlexibleSize(
                            new Vector2(0, panelTransform.childCount == 0 ? 0f : (itemPrefab.rectTransform.GetLocalHeight() + 8f) * panelTransform.childCount),
                            0.25f);
                }, false).SetTarget(notificationPanel);
            });
        }

        /// <summary>
        /// Remove all notifications
        /// </summary>
        public void CollapseNotifications()
        {
            // Kills the panel's tweens and its pending removal calls before destroying the rows,
            // so no delayed removal runs against an already-destroyed row.
            notificationPanel.DOKill();
            notificationPanel.transform.DestroyChildren();
        }

        /// <summary>
        /// When notifications are present, expand up
        /// </summary>
        /// <param name="withNotification"></param>
        private void SetPositionOffset(bool withNotification)
        {
            if (withNotification)
            {
                _rectTransform.anchoredPosition = posWithNotification;
            }
            else
            {
                if (_isExpanded)
                {
                    _rectTransform.anchoredPosition = posWithoutNotificationExpanded;
                }
                else
                {
                    _rectTransform.anchoredPosition = posWithoutNotificationCollapsed;
                }
            }
        }

        /// <summary>
        /// Force update sizes
        /// </summary>
        private void RefreshSizes()
        {
            // Forces the pending layout pass, so GetLocalHeight and GetLocalWidth read current
            // laid-out sizes.
            Canvas.ForceUpdateCanvases();

            listMasker.preferredHeight = itemHolder.GetLocalHeight() + 8f;
            listMasker.preferredWidth = itemHolder.GetLocalWidth() + 8f;
        }
    }
}
