/*
 * Assembles the handbook's pages into one ordered array and drives all navigation between them.
 * BuildHandbookContent sorts the serialized containers by PageType, fills animal and summary
 * content and records identifiers in PageReference. GenerateHandbook then orders the pages chapter
 * by chapter and writes the index link text. Each page it adds routes its paging and hover events
 * back here: PagingToNext, PagingToPrevious and PagingToSpecific resolve a destination number, and
 * OpenPage shows that page with its facing page, loads the backgrounds, moves the tabs and asks
 * the clicked page to animate. The unlock methods rebuild everything, and SetPageFromObject and
 * OpenHandbook reach their target through GoToPage.
 */
namespace Handbook.Content
{
    using Controller;
    using Framework;
    using Model;
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections.Generic;
    using System.Text;
    using Utils;
    using View.Handlers;
    using View.Handlers.Selection;
    using View.HandbookPrototype;

    public class HandbookStateManager : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Factor multiplied with the orthographic camera size to determine the scale of the handbook.")]
        private float handbookScaleFactor = 0.0023f;
        [SerializeField]
        [Tooltip("The depth of the camera before the handbook is open.")]
        private float cameraDepthOnOpen = 40f;
        [SerializeField]
        [Tooltip("The distance away from the camera to place the handbook.")]
        private float handbookPositionOffset = 25f;

        /// <summary>
        /// Start reads it to choose between CameraController's camera and Camera.main.
        /// </summary>
        private bool setUpHandbookForGame = true;

        /// <summary>
        /// Source for every build. Each container's PageType decides where its component lands in
        /// the book, and a type the switch in BuildHandbookContent does not handle is logged and
        /// left out.
        /// </summary>
        public PageComponentContainer[] AllPages;
        /// <summary>
        /// Maps identifiers to page numbers. It starts empty on each build, and SetPageFromObject
        /// looks its targets up here.
        /// </summary>
        public Dictionary<string, int> PageReference;

        /// <summary>
        /// Direction for forward turns; backward turns use its OppositeDirection.
        /// </summary>
        public PageDirection PrimaryPagingDirection = PageDirection.Right;
        /// <summary>
        /// Repositioned by CheckNavigationTabsState each time OpenPage opens a page.
        /// </summary>
        public NavigationTabComponent[] NavigationTabs;
        public PageBackground PageBackground;
        /// <summary>
        /// Start reads its HandbookCover component into frontCover.
        /// </summary>
        [HideInInspector]
        public GameObject FrontCoverObject;

        /// <summary>
        /// When false, Start skips AlignToCamera and the handbook keeps its scene placement.
        /// </summary>
        [SerializeField] private bool startOpen;

        /// <summary>
        /// Pages in book order from GenerateHandbook. OpenPage, HideAllPages and link lookups scan
        /// it, and SetPageFromObject indexes it by page number.
        /// </summary>
        private PageComponent[] currentPages;

        // Component References
        private PhotoContentManager photoContentManager;
        /// <summary>
        /// Maps a chapter identifier to the rich-text link lines of that chapter's pages.
        /// GenerateHandbook writes it, and it is copied into the secondary index when an index link
        /// is clicked; entries are overwritten per chapter across rebuilds.
        /// </summary>
        private Dictionary<string, string> pageLinks;
        /// <summary>
        /// Set while sorting containers and then placed third in the book. A build with no
        /// secondary index container leaves it as an earlier build set it.
        /// </summary>
        private PageComponent secondaryIndexPage;
        /// <summary>
        /// The page OpenPage opened last. DisplayPageForeground fades its Image, and OpenHandbook
        /// reopens at its number.
        /// </summary>
        private PageComponent activePage;
        /// <summary>
        /// Facing page of activePage, set by OpenFacingPage and faded together with it.
        /// </summary>
        private PageComponent activePageAdjacent;

        // Handbook Objects
        private HandbookCover frontCover;

        // Settings
        private readonly float precision = 0.001f;
        /// <summary>
        /// Set true in Start. ToggleHandbookState and SetPageFromObject branch on it.
        /// </summary>
        private bool currentlyOpen;
        /// <summary>
        /// Format of one index line: {0} is the prefix, {1} the link ID and {2} the visible text,
        /// in TextMeshPro rich-text link markup.
        /// </summary>
        private static string contextLink = "{0}<link=\"{1}\">{2}</link>";

        /// <summary>
        /// Captured once in Start from the camera's forward direction, so later camera rotation
        /// does not change it.
        /// </summary>
        private Vector3 offsetVector;
        /// <summary>
        /// Camera local depth saved by EnterHandbookFocus and restored by ExitHandbookFocus, so
        /// Exit only makes sense after Enter.
        /// </summary>
        private float previousCameraDepth;
        private Camera mainCamera;
        private Transform mainCameraTransform;
        private Transform handbookTransform;

        private CameraController cameraController;
        private UIHandler uiHandler;
        private SelectionHandler selectionHandler;
        private Menus.PauseMenu pauseMenu;

        /// <summary>
        ///   <para>The parent perspective camera object used to display the handbook independently of the main camera clipping.</para>
        /// </summary>
        public GameObject perspectiveCameraParent;

        /// <summary>
        /// pageLinks and photoContentManager must exist before the first build, because
        /// GenerateHandbook writes into pageLinks and BuildHandbookContent hands photo pages to
        /// photoContentManager.
        /// </summary>
        private void Awake()
        {
            pageLinks = new();
            photoContentManager = gameObject.GetComponent<PhotoContentManager>();
            BuildHandbookContent(true);
        }

        /// <summary>
        /// The build already ran in Awake without any camera, so paging works before this point.
        /// The camera fields set here are used by AlignToCamera and the focus methods.
        /// </summary>
        private void Start()
        {
            frontCover = FrontCoverObject.GetComponent<HandbookCover>();
            pauseMenu = MonoSingleton<Menus.PauseMenu>.Instance;
            cameraController = MonoSingleton<CameraController>.Instance;
            uiHandler = MonoSingleton<UIHandler>.Instance;
            selectionHandler = MonoSingleton<SelectionHandler>.Instance;

            if (setUpHandbookForGame)
            {
                mainCamera = cameraController.MainCamera;
            }
            else
            {
                mainCamera = Camera.main;
            }
            
            handbookTransform = transform;
            currentlyOpen = true;
            mainCameraTransform = mainCamera.transform;

            // Forward is a unit vector, so with the default offset of 25 the handbook sits 25
            // units in front of where the camera faced at Start.
            offsetVector = mainCameraTransform.forward * handbookPositionOffset;

            if (!startOpen)
            {
                return;
            }
            AlignToCamera();
        }

        /// <summary>
        /// Clears IsLocked on every container with this identifier, duplicates included. The
        /// rebuild that follows ends with GoToPage(0), so the reader is sent back to page 0.
        /// </summary>
        public void UnlockPage(string pageIdentifier)
        {
            foreach (var pageContainer in AllPages)
            {
                if (pageContainer.PageIdentifier == pageIdentifier)
                {
                    pageContainer.IsLocked = false;
                }
            }

            // A full rebuild re-registers event handlers on every page, replacing the earlier
            // subscriptions.
            BuildHandbookContent(false);
        }

        /// <summary>
        /// Only pages of the current build are scanned. IsLockedByDefault is set false on the
        /// AnimalData of each entry whose identifier matches, then the rebuild re-runs
        /// SetAnimalContent and returns to page 0.
        /// </summary>
        public void UnlockAnimalContent(string animalIdentifier)
        {
            foreach (var currentPage in currentPages)
            {
                if (currentPage.PageType != PageType.AnimalContent)
                {
                    continue;
                }

                // An AnimalContent page that is not an AnimalPageComponent is logged and skipped;
                // the loop carries on.
                if (currentPage is not AnimalPageComponent animalPage)
                {
                    Debug.LogError("pageComponent is null");
                    continue;
                }

                foreach (var animal in animalPage.Animals)
                {
                    var animalData = animal.AnimalData;
                    if(animalData.Identifier == animalIdentifier)
                    {
                        animalData.IsLockedByDefault = false;
                    }
                }
            }
            
            BuildHandbookContent(false);
        }

        /// <summary>
        /// The foreground is shown first, then the active page stands in as the clicking page. When
        /// the tab's page is the active page or the one after it, PagingToSpecific returns without
        /// turning.
        /// </summary>
        public void NavigationTabOnClick(string pageIdentifier)
        {
            DisplayPageForeground(true);
            PagingToSpecific(activePage, new PageEventArgs(activePage.PageNumber, PrimaryPagingDirection, pageIdentifier));
        }

        /// <summary>
        /// Closing is refused while page 0 is active, so a toggle on the title page does nothing.
        /// Opening reopens at activePage.
        /// </summary>
        public void ToggleHandbookState()
        {
            print("here".Red().Bold());
            if (currentlyOpen)
            {
                if (activePage.PageNumber != 0)
                {
                    CloseHandbook();
                }
            }
            else
            {
                OpenHandbook();
            }
        }

        private void RecalculateBackgroundPositions()
        {
            PageBackground.RecalculateFoldPosition();
        }
        
        /// <summary>
        ///   <para>This function checks the state of the pages related to the navigation tabs.
        /// </para>
        /// </summary>
        /// <param name="destinationPage">Page that is to be turned.</param>
        private void CheckNavigationTabsState(PageComponent destinationPage)
        {
            // Tabs at or before the destination take the negative position and later tabs the
            // positive one. With destination 5, a tab numbered 5 goes negative and one numbered 8
            // goes positive.
            foreach (var tabComponent in NavigationTabs)
            {
                if (destinationPage.PageNumber >= tabComponent.PageNumber)
                {
                    tabComponent.SetNegativePosition();
                    continue;
                }
                tabComponent.SetPositivePosition();
            }
        }

        /// <summary>
        /// Every animal on the page maps to this page's number, so several identifiers can lead to
        /// one page. Dictionary.Add throws ArgumentException when an identifier is already present.
        /// </summary>
        private void SetAnimalContent(AnimalPageComponent animalPage)
        {
            animalPage.SetAnimalContent();
            foreach (var animal in animalPage.Animals)
            {
                PageReference.Add(animal.AnimalData.Identifier, animalPage.PageNumber);
            }
        }

        /// <summary>
        /// Registered under the component's own identifier, without the numeric suffix the index
        /// and content pages get, so a repeated identifier makes Add throw.
        /// </summary>
        private void SetSummaryContent(SummaryData.SummaryPageComponent summaryPage)
        {
            summaryPage.SetSummaryContent();
            PageReference.Add(summaryPage.PageIdentifier, summaryPage.PageNumber);
        }

        /// <summary>
        /// Same registration as summary pages, used for both primary and secondary detail pages.
        /// </summary>
        private void SetSummaryDetailsContent(SummaryData.SummaryDetailPageComponent summaryDetailPage)
        {
            summaryDetailPage.SetSummaryDetailContent();
            PageReference.Add(summaryDetailPage.PageIdentifier, summaryDetailPage.PageNumber);
        }

        /// <summary>
        /// Runs in Awake and after every unlock. Each run starts PageReference from empty,
        /// re-registers page events, rewrites the index text and ends on page 0.
        /// </summary>
        private void BuildHandbookContent(bool firstTime)
        {
            PageComponent handbookTitle = null;
            PageComponent primaryIndex = null;

            List<PageComponent> chapterTitlesAndImages = new();
            List<PageComponent> remainingPages = new();
            List<PhotoPageComponent> photoPages = new();

            PageReference = new();

            //Loop over all the pages provided, and add valid page components as we go
            foreach (var pageContainer in AllPages)
            {
                var pageReferenceIndex = 0;
                string pageReferenceIdentifier;
                
                // A suffix is built by counting keys that contain this identifier as a substring.
                // If Birds is already a key, the second Birds page gets Birds_1; with Birds and
                // Birds_1 present, a third gets Birds_2. A new identifier gets no suffix.
                if (PageReference.ContainsKey(pageContainer.PageIdentifier))
                {
                    foreach (var key in PageReference.Keys)
                    {
                        if (key.Contains(pageContainer.PageIdentifier))
                        {
                            pageReferenceIndex++;
                        }   
                    }
                }
                
                // Title and index pages fill single slots, where the last matching container wins.
                // Summary and chapter pages become chapters. Content and animal pages are later
                // placed after their ParentChapter.
                switch (pageContainer.PageType)
                {
                    case PageType.HandbookTitle:
                        handbookTitle = pageContainer.Component;
                        pageReferenceIdentifier = pageContainer.PageIdentifier;
                        if (pageReferenceIndex > 0)
                        {
                            pageReferenceIdentifier += string.Format("_{0}", pageReferenceIndex);
                        }
                        PageReference.Add(pageReferenceIdentifier, pageContainer.Component.PageNumber);
                        break;
                    case PageType.PrimaryIndexPage:
                        primaryIndex = pageContainer.Component;
                        pageReferenceIdentifier = pageContainer.PageIdentifier;
                        if (pageReferenceIndex > 0)
                        {
                            pageReferenceIdentifier += string.Format("_{0}", pageReferenceIndex);
                        }
                        PageReference.Add(pageReferenceIdentifier, pageContainer.Component.PageNumber);
                        break;
                    case PageType.SecondaryIndexPage:
                        secondaryIndexPage = pageContainer.Component;
                        // The secondary index receives chapter page links when an index link is
                        // clicked.
                        pageReferenceIdentifier = pageContainer.PageIdentifier;
                        if (pageReferenceIndex > 0)
                        {
                            pageReferenceIdentifier += string.Format("_{0}", pageReferenceIndex);
                        }
                        PageReference.Add(pageReferenceIdentifier, pageContainer.Component.PageNumber);
                        break;
                    
                    // Summary Pages
                    case PageType.SummaryPage:
                        // Summary pages count as chapters and are filled and registered at once.
                        chapterTitlesAndImages.Add(pageContainer.Component);
                        var summaryPage = pageContainer.Component as SummaryData.SummaryPageComponent;
                        SetSummaryContent(summaryPage);
                        break;
                    case PageType.PrimarySummaryDetailPage:
                    case PageType.SecondarySummaryDetailPage:
                        chapterTitlesAndImages.Add(pageContainer.Component);
                        var summaryDetailPage = pageContainer.Component as SummaryData.SummaryDetailPageComponent;
                        SetSummaryDetailsContent(summaryDetailPage);
                        break;
                    
                    // Chapter title and image pages are chapters but get no PageReference entry.
                    case PageType.ChapterTitle:
                    case PageType.ChapterImage:
                        chapterTitlesAndImages.Add(pageContainer.Component);
                        break;
                    
                    // Information Pages
                    case PageType.Content:
                        // Content pages are registered under the container's identifier and placed
                        // in the book later under their ParentChapter.
                        remainingPages.Add(pageContainer.Component);
                        pageReferenceIdentifier = pageContainer.PageIdentifier;
                        if (pageReferenceIndex > 0)
                        {
                            pageReferenceIdentifier += string.Format("_{0}", pageReferenceIndex);
                            Debug.LogError(string.Format("Multiple content pages with the same identifier have been found for content pages! This breaks linking, and one of them is almost certainly wrong. The second one was identifier: {0} from page {1}", pageContainer.PageIdentifier, pageContainer.Component.PageNumber));
                        }
                        PageReference.Add(pageReferenceIdentifier, pageContainer.Component.PageNumber);
                        // A photo page stays in the book as an ordinary content page; the separate
                        // list only feeds PhotoContentManager.
                        if (pageContainer.Component is PhotoPageComponent photoPage)
                        {
                            photoPages.Add(photoPage);
                        }
                        break;
                    
                    // Content Pages
                    case PageType.AnimalContent:
                        remainingPages.Add(pageContainer.Component);
                        var page = pageContainer.Component as AnimalPageComponent;
                        SetAnimalContent(page);
                        break;
                    
                    default:
                        Debug.LogError("Component Containers cannot be of type: " + pageContainer.PageType);
                        break;
                }
            }

            // Page numbers come from each component's serialized value. GenerateHandbook orders
            // the array but does not renumber anything.
            currentPages = GenerateHandbook(handbookTitle, primaryIndex, chapterTitlesAndImages, remainingPages);
            photoContentManager.BuildPhotoPages(photoPages);
            // Must follow GenerateHandbook because showing a page scans currentPages. If no page
            // is numbered 0, OpenPage finds nothing and every page stays closed.
            GoToPage(0);
        }

        /// <summary>
        /// Orders pages as title, primary index, secondary index, then each chapter followed by the
        /// pages whose ParentChapter is that chapter, in list order. For chapters A and B and pages
        /// p1(A), p2(B), p3(A), the result is title, index, secondary index, A, p1, p3, B, p2. A
        /// page whose parent is not among the chapters never enters the book.
        /// </summary>
        private PageComponent[] GenerateHandbook(PageComponent titlePage, PageComponent primaryIndexPage,
            List<PageComponent> chapters, List<PageComponent> pages)
        {
            var pageList = new List<PageComponent>();
            var indexBuilder = new StringBuilder();
            var specificIndexBuilder = new StringBuilder();
            
            AddPage(titlePage, ref pageList);
            AddPage(primaryIndexPage, ref pageList);
            AddPage(secondaryIndexPage, ref pageList);
            foreach (var chapterPage in chapters)
            {
                AddChapterTitlePage(chapterPage, ref pageList);
                // Each chapter adds one line to the primary index, while its pages' lines collect
                // in specificIndexBuilder for the secondary index.
                AddIndexLink(chapterPage, ref indexBuilder);
                foreach (var page in pages)
                {
                    if (page.ParentChapter == chapterPage)
                    {
                        AddPage(page, ref pageList);
                        AddIndexLink(page, ref specificIndexBuilder);
                    }
                }

                // A chapter without an identifier gets no pageLinks entry, so its page lines are
                // discarded by the Clear below.
                if (!string.IsNullOrEmpty(chapterPage.PageIdentifier))
                {
                    pageLinks[chapterPage.PageIdentifier] = specificIndexBuilder.ToString();
                }
                
                specificIndexBuilder.Clear();
            }

            // The primary index text is replaced outright on every build.
            primaryIndexPage.HandbookPageTemplate.Content.text = indexBuilder.ToString();
            indexBuilder.Clear();
            return pageList.ToArray();
        }

        /// <summary>
        /// Removing each handler before adding it leaves exactly one subscription per handler
        /// however many builds run, because removing a handler that is not attached changes
        /// nothing.
        /// </summary>
        private void AddPage(PageComponent page, ref List<PageComponent> pageList)
        {
            pageList.Add(page);
            page.PagingStarted -= DisplayPageForeground;
            page.PagingNext -= PagingToNext;
            page.PagingPrevious -= PagingToPrevious;
            page.PagingSpecific -= PagingToSpecific;
            page.PagingComplete -= HidePageForeground;
            page.PageHoverEnter -= FoldPageUp;
            page.PageHoverExit -= FoldPageDown;
            page.PagingStarted += DisplayPageForeground;
            page.PagingNext += PagingToNext;
            page.PagingPrevious += PagingToPrevious;
            page.PagingSpecific += PagingToSpecific;
            page.PagingComplete += HidePageForeground;
            page.PageHoverEnter += FoldPageUp;
            page.PageHoverExit += FoldPageDown;

            // Only the primary index page is hooked to GeneratingNavigationLinks, and only if it
            // is an IndexPageComponent.
            if (page.PageType != PageType.PrimaryIndexPage)
            {
                return;
            }

            if (page is IndexPageComponent pageComponent)
            {
                pageComponent.GeneratingNavigationLinks -= GeneratingNavigationLinksPagesInIndex;
                pageComponent.GeneratingNavigationLinks += GeneratingNavigationLinksPagesInIndex;
            }
        }

        /// <summary>
        /// Fills the secondary index with the stored link lines of the clicked chapter. An
        /// identifier with no pageLinks entry throws KeyNotFoundException.
        /// </summary>
        private void GeneratingNavigationLinksPagesInIndex(object sender, IndexPageEventArgs e)
        {
            secondaryIndexPage.HandbookPageTemplate.Content.text = pageLinks[e.ChapterIdentifier];
        }

        private void AddChapterTitlePage(PageComponent page, ref List<PageComponent> pageList)
        {
            AddPage(page, ref pageList);
        }
        
        /// <summary>
        /// Pages without an identifier add nothing. For identifier Forest the line is
        /// -&lt;link="Forest"&gt;Forest&lt;/link&gt; followed by a newline, so the link ID and the
        /// visible text are both the identifier.
        /// </summary>
        private void AddIndexLink(PageComponent page, ref StringBuilder indexBuilder)
        {
            var pageNumberString = "-";
            if (!string.IsNullOrEmpty(page.PageIdentifier))
            {
                var pageTitle = page.PageIdentifier;
                indexBuilder.AppendLine(string.Format(contextLink, pageNumberString, page.PageIdentifier, pageTitle));
            }
        }

        ///<summary>
        ///This function tells the handbook to start by going to and opening this new page. It is required when the handbook is first created and we want to start on the title page, for example.
        /// </summary>
        private void GoToPage(int pageNumber)
        {
            // Passing no clicked page means nothing animates, and OpenPage hides the foreground
            // instead.
            HideAllPages();
            OpenPage(null, pageNumber, PrimaryPagingDirection);
        }
        
        ///<summary>
        ///Close all the pages of the handbook, typically so that a specific page can be opened. 
        /// </summary>
        private void HideAllPages()
        {
            foreach (var page in currentPages)
            {
                page.OnClose();
            }
        }

        /// <summary>
        ///   <para>Open the next page in the handbook.</para>
        /// </summary>
        /// <param name="sender"> The page whose navigation tab was clicked.</param>
        /// <param name="e">Information on the paging event</param>
        private void PagingToNext(object sender, PageEventArgs e)
        {
            // The clicked page goes on to OpenPage so it can run the turn animation; for example,
            // a click on page 2 opens page 3.
            if (sender is PageComponent page)
            {
                OpenPage(page, e.PageNumber + 1, e.PageTurnDirection);
                return;
            }
            Debug.LogError("sender is not a PageComponent");
        }

        /// <summary>
        ///   <para>Open the previous page in the handbook.</para>
        /// </summary>
        /// <param name="sender"> The page which was triggered.</param>
        /// <param name="e">Information on the paging event</param>
        private void PagingToPrevious(object sender, PageEventArgs e)
        {
            // A click on page 5 opens page 4, turning in the direction the page supplied.
            if (sender is PageComponent page)
            {
                OpenPage(page, e.PageNumber - 1, e.PageTurnDirection);
                return;
            }
            Debug.LogError("sender is not a PageComponent");
        }

        /// <summary>
        ///   <para>Open the specific page in the handbook associated with the selected link.</para>
        /// </summary>
        /// <param name="sender"> The page which was triggered.</param>
        /// <param name="e">Information on the paging event</param>
        private void PagingToSpecific(object sender, PageEventArgs e)
        {
            var direction = PageDirection.Right;
            PageComponent linkedPage = null;

            // get source page
            if (sender is PageComponent page && page != null)
            {
                var destinationPageNumber = 0;
                var linkDestinationID = e.LinkDestinationID;
                // Stops at the first page whose identifier matches the link ID.
                for (var currentPageIndex = 0; currentPageIndex < currentPages.Length; currentPageIndex++)
                {
                    // An empty link ID is logged here and then reported again below as a page that
                    // does not exist.
                    if (linkDestinationID == string.Empty)
                    {
                        Debug.LogError("linkDestinationID cannot be null");
                        break;
                    }

                    if (linkDestinationID != currentPages[currentPageIndex].PageIdentifier)
                    {
                        continue;
                    }
                    
                    linkedPage = currentPages[currentPageIndex];
                    destinationPageNumber = linkedPage.PageNumber;
                    var pageComponentPageNumber = page.PageNumber;
                    // No turn is needed when the destination is the clicked page or the page right
                    // after it, so from page 2 a link to page 2 or 3 returns at once.
                    if (pageComponentPageNumber == destinationPageNumber ||
                        pageComponentPageNumber + 1 == destinationPageNumber)
                    {
                        return;
                    }

                    // Higher numbers turn in PrimaryPagingDirection and lower ones in its
                    // opposite. From page 6, a link to page 9 turns forward and one to page 1
                    // turns backward.
                    direction = pageComponentPageNumber < destinationPageNumber ? PrimaryPagingDirection : PrimaryPagingDirection.OppositeDirection();
                    break;
                }
                if (linkedPage != null)
                {
                    OpenPage(page, destinationPageNumber, direction);
                    return;
                }
                Debug.LogError("Cannot navigate to a page that does not exist");
                return;
            }
        }

        /// <summary>
        /// Hover enter and exit fold the hovered page number up or down through PageBackground.
        /// </summary>
        private void FoldPageUp(object sender, PageEventArgs e)
        {
            PageBackground.FoldPage(e.PageNumber, true);
        }

        private void FoldPageDown(object sender, PageEventArgs e)
        {
            PageBackground.FoldPage(e.PageNumber, false);
        }

        /// <summary>
        /// Adapters from page events to the foreground switch: paging complete hides it, and paging
        /// start shows it.
        /// </summary>
        private void HidePageForeground(object sender, PageEventArgs e)
        {
            DisplayPageForeground(false);
        }

        private void DisplayPageForeground(object sender, PageEventArgs e)
        {
            DisplayPageForeground(true);
        }

        /// <summary>
        ///   <para>If value is true, display page foreground. If it is false, hide it.</para>
        /// </summary>
        /// <param name="display"> A boolean used to turn the foreground of pages on and off.</param>
        private void DisplayPageForeground(bool display)
        {
            // Only alpha changes, to 1 or 0, and the Image keeps its RGB.
            var activeForeground = activePage.GetComponent<Image>();
            var color = activeForeground.color;
            var alpha = display ? 1 : 0;
            color = new Color(color.r, color.g, color.b, alpha);
            activeForeground.color = color;

            // Without a facing page only the active page changes.
            if (!(activePageAdjacent != null))
            {
                return;
            }

            var foreground = activePageAdjacent.GetComponent<Image>();
            color = foreground.color;
            color = new Color(color.r, color.g, color.b, alpha);
            foreground.color = color;
        }

        /// <summary>
        /// Works out the current spread and its neighbours from one page number. For 4 (even): left
        /// 3, right 4, previous 1 and 2, next 5 and 6. For 5 (odd): left 5, right 6, previous 3 and
        /// 4, next 7 and 8.
        /// </summary>
        private void LoadPageBackground(PageComponent[] pages, int destinationPageNumber)
        {
            int currentPageLeftNumber;
            int currentPageRightNumber;
            
            // Find grid numbers
            if (destinationPageNumber % 2 == 0)
            {
                currentPageRightNumber = destinationPageNumber;
                currentPageLeftNumber = destinationPageNumber - 1;
            }
            else
            {
                currentPageRightNumber = destinationPageNumber + 1;
                currentPageLeftNumber = destinationPageNumber;
            }
            
            var previousPageLeftNumber = currentPageLeftNumber - 2;
            var previousPageRightNumber = currentPageLeftNumber - 1;
            var nextPageLeftNumber = currentPageRightNumber + 1;
            var nextPageRightNumber = currentPageRightNumber + 2;

            PageBackground.CurrentPageLeft = FindPageBackground(pages, currentPageLeftNumber);
            PageBackground.CurrentPageRight = FindPageBackground(pages, currentPageRightNumber);
            PageBackground.PreviousPageLeft = FindPageBackground(pages, previousPageLeftNumber);
            PageBackground.PreviousPageRight = FindPageBackground(pages, previousPageRightNumber);
            PageBackground.NextPageLeft = FindPageBackground(pages, nextPageLeftNumber);
            PageBackground.NextPageRight = FindPageBackground(pages, nextPageRightNumber);
        }

        /// <summary>
        ///   <para>Finds the foreground for a specific page component.</para>
        /// </summary>
        /// <param name="pages">List of page components.</param>
        /// <param name="pageNumber">Number of the target page component.</param>
        /// <returns></returns>
        private Image FindPageBackground(PageComponent[] pages, int pageNumber)
        {
            // Linear scan that returns the first match's Image. When no page has the number it
            // returns null, as for left page -1 when page 0 is shown.
            foreach (var page in pages)
            {
                if (page.PageNumber == pageNumber)
                {
                    return page.GetComponent<Image>();
                }
            }

            return null;
        }

        /// <summary>
        ///   <para>This calls the turn page n the current page</para>
        /// </summary>
        /// <param name="page">Page that was interacted with.</param>
        /// <param name="destinationPageNumber">The page that is to be turned.</param>
        /// <param name="pagingDirection">The direction from which this page is paged. Logic is different if it is Left.</param>
        private void OpenPage(PageComponent page, int destinationPageNumber, PageDirection pagingDirection)
        {
            //Search for the index of the page to be turned
            for (var pageIndex = 0; pageIndex < currentPages.Length; pageIndex++)
            {
                // checks if it is the correct page
                if (currentPages[pageIndex].PageNumber == destinationPageNumber)
                {
                    // Closing everything first leaves only the destination and its facing page
                    // open. There is no break, so every page with this number is processed; with
                    // no match nothing changes at all.
                    HideAllPages();
                    LoadPageBackground(currentPages, destinationPageNumber);

                    var pageReference = currentPages[pageIndex];
                    pageReference.OnOpen();
                    activePage = pageReference;
                    CheckNavigationTabsState(pageReference);
                    OpenFacingPage(currentPages, pageIndex, destinationPageNumber);

                    // With a clicked page, that page animates toward the destination. From
                    // GoToPage there is none, so the foreground is simply hidden.
                    if (page != null)
                    {
                        page.AnimatePageTurn(pagingDirection, pageReference);
                    }
                    else
                    {
                        DisplayPageForeground(false);
                    }
                }
            }
        }

        /// <summary>
        ///   <para>Opens the facing page of the current page, if it exists. This is to be able to turn the pages back.</para>
        /// </summary>
        /// <param name="currentPages">The array containing the pages in the handbook.</param>
        /// <param name="pageIndex">The index of the current page.</param>
        private void OpenFacingPage(PageComponent[] currentPages, int pageIndex, int pageNumber)
        {
            activePage = currentPages[pageIndex];

            // Even numbers look one index back and odd numbers one forward. Page 4 at index 4
            // pairs with index 3, and page 5 at index 5 pairs with index 6.
            var facingPageIndex = pageIndex + (pageNumber % 2 == 0 ? -1 : 1);
            // Index 0 is never opened as a facing page, and an index past the end is ignored.
            if (facingPageIndex > 0 && facingPageIndex < currentPages.Length)
            {
                currentPages[facingPageIndex].OnOpen();
                activePageAdjacent = currentPages[facingPageIndex];
            }
        }

        /// <summary>
        ///   <para>Opens the handbook from its close state.</para>
        /// </summary>
        private void OpenHandbook()
        {
            // Reopens at the last active page, so activePage must already be set. The build's
            // GoToPage(0) sets it when a page 0 exists.
            perspectiveCameraParent.gameObject.SetActive(true);
            gameObject.SetActive(true);
            currentlyOpen = true;

            GoToPage(activePage.PageNumber);
        }

        /// <summary>
        /// Saves the camera's local depth before moving it to cameraDepthOnOpen, and turns off tile
        /// highlighting while the handbook has focus.
        /// </summary>
        private void EnterHandbookFocus()
        {
            previousCameraDepth = mainCameraTransform.localPosition.z;
            cameraController.ControlCameraDepth(cameraDepthOnOpen, true);
            selectionHandler.DisableTileHighlight();
        }

        private void ExitHandbookFocus()
        {
            cameraController.ControlCameraDepth(previousCameraDepth, false);
            selectionHandler.TryEnableTileHighlight();
        }

        private void AlignToCamera()
        {
            // Scale follows the orthographic size: a size of 10 with the default factor 0.0023
            // gives 0.023.
            handbookTransform.SetScale(mainCamera.orthographicSize * handbookScaleFactor);
            handbookTransform.position = mainCameraTransform.position + offsetVector;
            handbookTransform.rotation = mainCameraTransform.rotation;
            RecalculateBackgroundPositions();
        }
        
        /// <summary>
        ///   <para>Closes the handbook.</para>
        /// </summary>
        /// <param name="sender">Object calling the close function.</param>
        /// <param name="e"></param>
        private void CloseHandbook(object sender, System.EventArgs e)
        {
            CloseHandbook();
        }

        /// <summary>
        /// Deactivating this object also stops this component's own Unity callbacks until
        /// OpenHandbook turns it back on.
        /// </summary>
        private void CloseHandbook()
        {
            perspectiveCameraParent.gameObject.SetActive(false);
            currentlyOpen = false;
            gameObject.SetActive(false);
        }

        // Public functions for animal CTA connection
        public void SetPageFromObject(Model.Type reference)
        {
            // The page number is looked up by the value's ToString, and a name not in
            // PageReference throws KeyNotFoundException.
            if(currentlyOpen)
                GoToPage(PageReference[reference.ToString()]);
            else
            {
                // When closed, the number is used as an index into currentPages, and OpenHandbook
                // then reopens at that element's own number. This lands on the target only where a
                // page's number equals its position.
                activePage = currentPages[PageReference[reference.ToString()]];
                OpenHandbook();
            }
        }

        public void SetPageFromObject(AnimalType reference)
        {
            // Same lookup and branches as above, keyed by the AnimalType name.
            if(currentlyOpen)
                GoToPage(PageReference[reference.ToString()]);
            else
            {
                activePage = currentPages[PageReference[reference.ToString()]];
                OpenHandbook();
            }
        }

        public void SetPageFromObject(Model.Region reference)
        {
            // Same lookup and branches, keyed by the region name.
            if(currentlyOpen)
                GoToPage(PageReference[reference.ToString()]);
            else
            {
                activePage = currentPages[PageReference[reference.ToString()]];
                OpenHandbook();
            }
        }

        public void SetPageFromObject(string reference)
        {
            // Same lookup and branches, keyed directly by the given string.
            if(currentlyOpen)
                GoToPage(PageReference[reference.ToString()]);
            else
            {
                activePage = currentPages[PageReference[reference.ToString()]];
                OpenHandbook();
            }
        }
    }
}
