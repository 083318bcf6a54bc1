/*
 * Runs a book-style UI made of two-page spreads. It collects every HandbookPage under it in
 * hierarchy order, numbers each page by that order, and builds left and right copies of each tab
 * that jump to the tab's page. Keys, links, tabs and the OpenToPage lookups all end in TurnToPage,
 * which rounds the target up to an even index and then either shows that spread at once or arms
 * Update, which calls TurnPage to flip the pages. _currentPage stays even, and pages _currentPage
 * - 1 and _currentPage form the open spread. LateStart must run before Init, because Init needs
 * the _canvasRect and page list that LateStart sets up.
 */
using System.Collections.Generic;
using DG.Tweening;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using View;
using View.Handlers;
using View.UiHelpers.SeedbankSatellitePanel;
using Framework;
using Data;
using Lib.InteractionModes;
using Utils;

namespace View.HandbookPrototype
{
    public class Handbook : MonoBehaviour, MonoBehaviourMethodExtensions.ILateStart,IPointerClickHandler
    {
        /// <summary>
        /// Seconds per flip for a one-spread turn. TurnToPage uses it as the upper limit of the
        /// step interval, and Update never lets a flip last less than 70% of it.
        /// </summary>
        public float PageTurnDuration = .2f;
        /// <summary>
        /// Time budget for a multi-page jump: the step interval is MaxTurnDuration divided by the
        /// page distance, but never more than PageTurnDuration.
        /// </summary>
        public float MaxTurnDuration = .5f;

        public Transform TabParent;

        /// <summary>
        /// Chooses which page type OpenToPage searches for missions: RegionPageMobileDescription
        /// when set, RegionPageRight otherwise.
        /// </summary>
        [SerializeField]
        private bool mobileHandbook;
        
        public List<HandbookPage> Pages => _pages;
        private List<HandbookPage> _pages;

        private List<HandbookTab> _tabs;
        private List<HandbookTab> _leftTabs;
        private List<HandbookTab> _rightTabs;

        /// <summary>
        /// Index of the right-hand page of the open spread, kept even so the left-hand page is
        /// _currentPage - 1 (there is none at 0).
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Spread being turned toward; Update keeps stepping until _currentPage equals it.
        /// </summary>
        private int _targetPage;

        private Canvas _canvas;

        private RectTransform _canvasRect;

        /// <summary>
        /// Set by a non-immediate TurnToPage and cleared one step interval after the flip; while it
        /// is set, unforced TurnToPage calls and clicks on the book are ignored.
        /// </summary>
        private bool _isAnimating;
        /// <summary>
        /// Cleared by BlockTurningForOneInput. The next NextPage, PreviousPage or click then only
        /// sets it back to true and does nothing else.
        /// </summary>
        private bool _canTurn = true;

        /// <summary>
        /// Seconds since the last step, compared with _turnDuration in Update.
        /// </summary>
        private float _turnTick;
        private float _turnDuration;

        public HandbookCover BookCover;
        public Image background;


        /// <summary>
        /// Runs after Start. InitializeHandbook numbers the pages and builds the tabs, and
        /// InitializeIndex collects _pages again around the IndexRoot call. The loop then renumbers
        /// and repositions only the pages after the IndexRoot page, using their positions in the
        /// new list.
        /// </summary>
        public void LateStart()
        {
            _canvas = GetComponent<Canvas>();
            InitializeHandbook(false);
            InitializeIndex();

            // Getting the index of the IndexRoot page so we can offset pages.
            int pageIndex = 0;
            // If the list has no IndexRoot, pageIndex stays 0, so every page except the first is
            // reset.
            foreach (var page in _pages)
            {
                if (page is IndexRoot)
                {
                    pageIndex = _pages.IndexOf(page);
                    break;
                }
            }
            
            for (var i = 0; i < _pages.Count; i++)
            {
                if (i > pageIndex)
                {
                    // Moves the page up by half the canvas height from its anchor, the same offset
                    // that Init and CollapsePages use.
                    _pages[i].RectTransform.anchoredPosition =
                        new Vector2(0, _canvasRect.GetLocalHeight() * 0.5f);
                
                    _pages[i].pageNumber = i;
                    _pages[i].turnDuration = PageTurnDuration;
                    _pages[i].Initialize(true);
                } 
            }
        }
        /// <summary>
        /// Called each time the handbook opens. It orders the page siblings by pageNumber and moves
        /// TabParent and then background to the front of the sibling list. It then collects the
        /// pages again, initializes each one, rebuilds the index and resets every page to the
        /// shared offset.
        /// </summary>
        public void Init()
        {
            foreach (var page in _pages)
            {
                // Later siblings draw over earlier ones in Unity UI, so pages with higher numbers
                // render on top.
                page.transform.SetSiblingIndex(page.pageNumber);
            }

            // Background is moved last so it ends at sibling index 0 with TabParent right after
            // it, and both draw beneath the pages.
            TabParent.SetAsFirstSibling();
            background.transform.SetAsFirstSibling();

            ReintializePages();

            foreach(var page in _pages)
            {
                page.Initialize(false);
            }

            InitializeIndex();
            
            foreach (var page in _pages)
            {
                page.RectTransform.anchoredPosition =
                    new Vector2(0, _canvasRect.GetLocalHeight() * 0.5f);
            }
        }


        void Update()
        {
            // Pan input is ignored while the application window is not focused.
            if (ControlsHandler.Instance.PanLeftPressed() && Application.isFocused)
            {
                PreviousPage();
            }

            if (ControlsHandler.Instance.PanRightPressed() && Application.isFocused)
            {
                NextPage();
            }

            // One TurnPage step runs each time the tick reaches _turnDuration. TurnPage moves
            // _currentPage straight to _targetPage, so the next time the tick runs out the two are
            // equal and the animation ends; _isAnimating therefore stays true for one more
            // interval after the flip.
            if (_isAnimating)
            {
                _turnTick += Time.deltaTime;

                if (_turnTick >= _turnDuration)
                {
                    _turnTick = 0.0f;
                    if (_currentPage == _targetPage)
                    {
                        _isAnimating = false;
                    }
                    else
                    {                       
                        if (_targetPage <= _pages.Count)
                        {
                            // A flip lasts at least 70% of PageTurnDuration even when the interval
                            // is shorter. Example with the defaults 0.2 and 0.5 and a 10-page
                            // jump: interval = min(0.5/10, 0.2) = 0.05, flip = max(0.14, 0.05) =
                            // 0.14.
                            TurnPage(_targetPage > _currentPage, Mathf.Max( PageTurnDuration * 0.7f,_turnDuration));
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Collects _pages before and after IndexRoot.InitializeIndex, so the list matches the
        /// hierarchy that call leaves behind. An IndexRoot must exist under the book, active or
        /// not, or the lookup returns null.
        /// </summary>
        private void InitializeIndex()
        {
            ReintializePages();
            // Getting index root from here so we dont load it on awake.
            GetComponentInChildren<IndexRoot>(true).InitializeIndex();
            ReintializePages();
        }

        /// <summary>
        /// Sets the canvas references and gives every page its list index and PageTurnDuration.
        /// Only in play mode does it also build the tab copies and set their visibility.
        /// </summary>
        private void InitializeHandbook(bool updatePageNumbers)
        {
            if (!_canvas)
            {
                _canvas = GetComponent<Canvas>();
            }

            _canvasRect = _canvas.transform as RectTransform;
            ReintializePages();

            for (int i = 0; i < _pages.Count; i++)
            {
                _pages[i].pageNumber = i;
                _pages[i].turnDuration = PageTurnDuration;
                _pages[i].Initialize(updatePageNumbers);
            }

            if (Application.isPlaying)
            {
                _tabs = new List<HandbookTab>();
                _leftTabs = new List<HandbookTab>();
                _rightTabs = new List<HandbookTab>();

                // Only tabs on active objects are collected. The list is filled before any copies
                // are made, so the copies created below are not processed again in this call.
                var handBookTabs = GetComponentsInChildren<HandbookTab>();
                _tabs.AddRange(handBookTabs);

                foreach (var tab in _tabs)
                {
                    // Each tab targets the page it sits on. It is then copied three times: one
                    // copy is attached to the tab's BackPage, and a left and a right copy are
                    // parented to the page and detached with Attach(null).
                    var page = tab.GetComponentInParent<HandbookPage>();
                    tab.SetTargetPage(page);

                    var backPageTab = Instantiate(tab.gameObject, tab.transform.position, tab.transform.rotation).GetComponent<HandbookTab>();
                    backPageTab.Attach(backPageTab.BackPage);
                    backPageTab.SetTargetPage(page);

                    var leftTab = Instantiate(tab, tab.transform.position, tab.transform.rotation, page.transform);
                    leftTab.SetTargetPage(page);
                    leftTab.Attach(null);
                    // The left copy is mirrored: it is anchored at top centre with its pivot on
                    // its right edge, and its x offset is negated so it sits on the other side of
                    // the centre line from the right copy.
                    RectTransform tabRect = leftTab.GetComponent<RectTransform>();
                    tabRect.anchorMin = tabRect.anchorMax = new Vector2(0.5f, 1f);
                    tabRect.pivot = new Vector2(1.0f, 0.5f);
                    tabRect.position = tab.transform.position;
                    tabRect.anchoredPosition = new Vector2(-tabRect.anchoredPosition.x, tabRect.anchoredPosition.y);
                    _leftTabs.Add(leftTab);

                    var rightTab = Instantiate(tab, tab.transform.position, tab.transform.rotation, page.transform);
                    rightTab.SetTargetPage(page);
                    rightTab.Attach(null);
                    _rightTabs.Add(rightTab);
                }
                // Shows only the copies that suit the current spread.
                UpdateTabVisibility();
            }
        }

        /// <summary>
        /// Rebuilds _pages from scratch in hierarchy order, inactive pages included; the guard
        /// skips entries that Unity reports as destroyed.
        /// </summary>
        public void ReintializePages()
        {
            _pages = new List<HandbookPage>();
            var books = GetComponentsInChildren<HandbookPage>(true);

            foreach(var p in books)
            {
                if(p && p.gameObject && p.transform)
                {
                    _pages.Add(p);
                }
            }
        }

        /// <summary>
        /// Returns the page's index in _pages. If the page is not in the list, it counts
        /// HandbookPage components on direct children only, starting from index (-1) so the first
        /// matching child gives 0. A page that is the third such child returns 2, and no match
        /// returns -1.
        /// </summary>
        public int GetPageNumber(HandbookPage page)
        {
            int index = _pages.IndexOf(page);

            if(index >= 0)
            {
                return index;
            }
            else
            {
                int count = index;

                foreach (Transform t in transform.GetChildren())
                {
                    var p = t.GetComponent<HandbookPage>();

                    if (p != null)
                    {
                        count++;
                        if (p == page)
                        {
                            return count;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Counts the direct children before the first one that has a HandbookPage; if no child has
        /// one, it returns the total child count.
        /// </summary>
        public int GetChildIndexOfFirstPage()
        {
            int count = 0;

            foreach (Transform t in transform.GetChildren())
            {
                var p = t.GetComponent<HandbookPage>();

                if (p != null)
                {
                    return count;
                }

                count++;
            }
            return count;
        }

        /// <summary>
        /// Does nothing while the cover is closed. It moves forward one spread only if the new
        /// right-hand index is still inside _pages: with 9 pages it goes from 6 to 8 but not from
        /// 8. If an input block is pending, this call only clears it.
        /// </summary>
        public void NextPage()
        {
            if (!BookCover.IsOpen) return;
            if (_canTurn)
            {
                if (_currentPage + 2 < _pages.Count)
                {                 
                    TurnToPage(_currentPage + 2, false, true);
                }
            }
            else
            {
                _canTurn = true;
            }
        }

        /// <summary>
        /// Moves back one spread, down to 0, and forces the turn past a running animation. If an
        /// input block is pending, this call only clears it.
        /// </summary>
        public void PreviousPage()
        {
            if (_canTurn)
            {
                if (_currentPage - 2 >= 0)
                {                  
                    TurnToPage(_currentPage - 2, false, true);
                }
            }
            else _canTurn = true;
        }

        /// <summary>
        /// The sound plays before the call is passed on, whether or not the unforced turn is then
        /// accepted.
        /// </summary>
        public void TurnToPage(HandbookPage page, bool immediate = false, bool force = false)
        {
            Data.AudioHolder.Instance.handbookPageMany.Play();
            TurnToPage(page.pageNumber, immediate, force);
        }

        /// <summary>
        /// Turns to the first page found for the mission, inactive pages included. Only the desktop
        /// branch highlights the tier; the mobile branch ignores it. If no page matches, the book
        /// stays where it is.
        /// </summary>
        public void OpenToPage(Model.Mission mission, int tier)
        {
            if (!mobileHandbook)
            {
                foreach (var p in GetComponentsInChildren<RegionPageRight>(true))
                {
                    if (p.missionType == mission)
                    {
                        TurnToPage(p);
                        p.HighlightTier(tier, true);
                        break;
                    }
                }
            }
            else
            {
                foreach (var p in GetComponentsInChildren<RegionPageMobileDescription>(true))
                {
                    if (p.missionType == mission)
                    {
                        TurnToPage(p);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as the tiered overload, without highlighting a tier.
        /// </summary>
        public void OpenToPage(Model.Mission mission)
        {
            if (!mobileHandbook)
            {
                foreach (var p in GetComponentsInChildren<RegionPageRight>(true))
                {
                    if (p.missionType == mission)
                    {
                        TurnToPage(p);
                        break;
                    }
                }
            }
            else
            {
                foreach (var p in GetComponentsInChildren<RegionPageMobileDescription>(true))
                {
                    if (p.missionType == mission)
                    {
                        TurnToPage(p);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns to the first BuildingPage for the type; if none matches, the book stays where it
        /// is.
        /// </summary>
        public void OpenToPage(Model.Type buildingType)
        {
            foreach (var p in GetComponentsInChildren<BuildingPage>(true))
            {
                if (p.buildingType == buildingType)
                {
                    TurnToPage(p);
                    break;
                }
            }
        }

        /// <summary>
        /// An AnimalPage matches when either of its two animal fields equals the requested type.
        /// </summary>
        public void OpenToPage(Model.AnimalType animalType)
        {
            foreach (var p in GetComponentsInChildren<AnimalPage>(true))
            {
                if (p.botAnimalType == animalType || p.topAnimalType == animalType)
                {
                    TurnToPage(p);
                    break;
                }
            }
        }

        /// <summary>
        /// Unforced calls are dropped while an animation runs. Odd targets are rounded up to the
        /// even right-hand page: 3 becomes 4, so the spread of pages 3 and 4 is shown.
        /// </summary>
        public void TurnToPage(int toShow, bool immediate = false, bool force = false)
        {
            if (!force && _isAnimating)
            {
                return;
            }

            if (force && _isAnimating) Debug.Log("forcing animation!");

            if (toShow % 2 == 1)
            {
                toShow = toShow + 1;
            }

            // Immediate mode shows only the target spread, brings its right-hand page to the front
            // of the sibling order and refreshes the tabs, without a flip.
            if (immediate)
            {
                for (int i = 0; i < _pages.Count; i++)
                {
                    if (toShow % 2 == 0)
                    {
                        _pages[i].ShowPage(i == toShow - 1 || i == toShow);
                    }
                    else
                    {
                        _pages[i].ShowPage(i == toShow || i == toShow + 1);
                    }
                }

                _currentPage = _targetPage = toShow;

                _pages[toShow].transform.SetAsLastSibling();
                UpdateTabVisibility();
            }
            else
            {
                _targetPage = toShow;

                // The interval gets shorter as the distance grows, so long jumps fit within
                // MaxTurnDuration; for example 0 to 4 gives min(0.5/4, 0.2) = 0.125 with the
                // defaults. A distance of 0 starts nothing.
                int pagesToTurn = Mathf.Abs(Mathf.FloorToInt(_targetPage - _currentPage));

                if (pagesToTurn > 0)
                {
                    _isAnimating = true;
                    _turnDuration = Mathf.Min(MaxTurnDuration / pagesToTurn, PageTurnDuration);
                    // Starting the tick at the full interval makes the first flip happen on the
                    // next Update rather than after a delay.
                    _turnTick = _turnDuration;
                }
            }
        }

        /// <summary>
        /// The index refers to _pages; any value outside 0..Count-1 throws.
        /// </summary>
        public HandbookPage GetPage(int index)
        {
            return _pages[index];
        }
        
        /// <summary>
        /// Left copies show for pages at least one full spread behind the open one, right copies
        /// for pages from the next spread on. Example with _currentPage 6 (spread 5-6): left tabs
        /// for pages 0-3, right tabs for pages 8 and up, and tabs for pages 4-7 stay hidden.
        /// </summary>
        private void UpdateTabVisibility()
        {
            foreach (var tab in _leftTabs)
            {
                tab.gameObject.SetActive(_pages.IndexOf(tab.TargetPage) < _currentPage - 2);
            }

            foreach (var tab in _rightTabs)
            {
                tab.gameObject.SetActive(_pages.IndexOf(tab.TargetPage) >= _currentPage+2);
            }
        }

        /// <summary>
        /// Flips from _currentPage to _targetPage in one step. It hides all pages and then
        /// re-enables only the pages involved. Turning right flips the old right-hand page and the
        /// new left-hand page; turning left flips the old left-hand page and the new right-hand
        /// page; in both cases the two pages underneath are shown behind. _currentPage then becomes
        /// the target, rounded up if odd, and the tabs and the sound follow.
        /// </summary>
        private void TurnPage(bool turnRight, float duration = .25f)
        {
            HideAllPages();

            if (turnRight)
            {
                if (_currentPage >= 0 && _currentPage < _pages.Count)
                {
                    _pages[_currentPage].gameObject.SetActive(true);
                    _pages[_currentPage].TurnRight(duration);
                }
                if (_currentPage - 1 > 0)
                {
                    _pages[_currentPage - 1].ShowPageBehind();
                }
                if (_targetPage - 1 < _pages.Count)
                {
                    _pages[_targetPage - 1].gameObject.SetActive(true);
                    _pages[_targetPage - 1].TurnRight(duration);
                }
                if (_targetPage < _pages.Count)
                {
                    _pages[_targetPage].ShowPageBehind();
                }
                _currentPage = _targetPage;
                if (_currentPage % 2 == 1)
                {
                    _currentPage++;
                }
            }
            else
            {                
                if (_currentPage - 1 >= 0)
                {
                    _pages[_currentPage - 1].gameObject.SetActive(true);
                    _pages[_currentPage - 1].TurnLeft(duration);
                }           
                if (_targetPage >= 0)
                {
                    _pages[_targetPage].gameObject.SetActive(true);
                    _pages[_targetPage].TurnLeft(duration);
                }
                if (_targetPage - 1 >= 0)
                {
                    _pages[_targetPage - 1].ShowPageBehind();
                }
                if (_currentPage >= 0 && _currentPage < _pages.Count)
                {
                    _pages[_currentPage].ShowPageBehind();
                }
                _currentPage = _targetPage;
            }
           
            UpdateTabVisibility();

            Data.AudioHolder.Instance.handbookPageTurn.Play();
        }

        private void HideAllPages()
        {
            foreach(var page in _pages)
            {
                page.ShowPage(false);
            }
        }

        /// <summary>
        /// When the book is idle, a click toggles the handbook through HandbookHandler. If a
        /// one-input block is pending, the click only clears it.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_isAnimating)
            {
                if (_canTurn)
                {
                    HandbookHandler.Instance.ToggleState();
                }
                else if (!_canTurn)
                {
                    UnblockTurning();
                }
            }
        }

        public void BlockTurningForOneInput()
        {
            _canTurn = false;
        }

        public void UnblockTurning()
        {
            _canTurn = true;
        }

        /// <summary>
        /// HandbookCover uses this to ignore clicks on the cover during a flip or while a block is
        /// pending.
        /// </summary>
        public bool CanTurn()
        {
            return !_isAnimating && _canTurn;
        }

        /// <summary>
        /// Initializes twice around the index build, then lays the pages out in a grid with columns
        /// of 10 by i+1, two pages per row. Example: i=1 gives (i+1)%10=2, so row 1, at x 0 and y =
        /// h/2 - h - 20; i=9 gives column 2, at x = 2.1 times half the canvas width and y = h/2.
        /// </summary>
        private void ExpandPages()
        {
            InitializeHandbook(true);
            InitializeIndex();
            InitializeHandbook(true);

            int columnSize = 10;

            for (int i = 0; i < _pages.Count; i++)
            {
                HandbookPage page = _pages[i];

                float canvasWidth = _canvasRect.GetLocalWidth();
                float canvasHeight = _canvasRect.GetLocalHeight();

                float columnIndex = Mathf.Floor((i + 1) / (float)columnSize) * 2.0f;
                float rowWidth = canvasWidth * 0.5f;
                float pageWidth = columnIndex * rowWidth + Mathf.Floor((i + 1) / (float)columnSize) * rowWidth * 0.1f;
                float pageHeight = canvasHeight * 0.5f - Mathf.Floor(((i + 1) % columnSize) * 0.5f) * canvasHeight - Mathf.Floor(((i + 1) % columnSize) * 0.5f) * 20;

                page.RectTransform.anchoredPosition = new Vector2(pageWidth, pageHeight);
            }
        }

        /// <summary>
        /// Initializes the same way as ExpandPages and puts every page back at the shared
        /// top-centre offset.
        /// </summary>
        private void CollapsePages()
        {
            InitializeHandbook(true);
            InitializeIndex();
            InitializeHandbook(true);

            foreach (var page in _pages)
            {
                page.RectTransform.anchoredPosition =
                    new Vector2(0, _canvasRect.GetLocalHeight() * 0.5f);
            }
        }
    }
}
