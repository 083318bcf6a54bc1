/*
 * One handbook page that turns pointer clicks into paging events and animates its own turn by
 * rotating about the Y axis. A click raises PagingStarted, then PagingSpecific when the content
 * text yields a link, otherwise PagingNext on even pages or PagingPrevious on odd ones. The
 * listener calls AnimatePageTurn on the clicked page, which sets start and end angles and resets
 * ticker. Update then advances ticker each frame, rotates in the first or second half of
 * pageTurnDuration, and raises PagingComplete from the halfway point. OnOpen stops any turn in
 * progress.
 */
using UnityEngine.UI;

namespace Handbook.Content
{
    using Framework;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using TMPro;

    public class PageComponent : PageComponentBase
    {
        /// <summary>
        /// Set per page rather than derived from position; its parity decides the animation path
        /// and whether a click pages forward or back.
        /// </summary>
        [SerializeField] private int pageNumber;
        /// <summary>
        /// Seconds for a whole turn, since ticker grows by Time.deltaTime; each animation half uses
        /// half of it.
        /// </summary>
        [SerializeField] private float pageTurnDuration = 0.25f;
        /// <summary>
        /// Decides which chapter the handbook builder places this page after.
        /// </summary>
        [SerializeField] private PageComponent parentChapter;
        [SerializeField] private PageType pageType;
        /// <summary>
        /// Its Content text is where clicks look for navigation links.
        /// </summary>
        [SerializeField] private HandbookPageComponents handbookPageTemplate;
        [SerializeField] private string pageIdentifier;
        [SerializeField] private Image sidebarImage;

        /// <summary>The rect transform of the handbook page.</summary>
        private RectTransform pageTransform;

        /// <summary>
        ///   <para>The canvas group component of the handbook page.</para>
        /// </summary>
        private CanvasGroup canvasGroup;

        /// <summary>The angle the handbook page was at before it started turning.</summary>
        private float previousAngle;

        /// <summary>The angle the handbook page is turning towards.</summary>
        private float targetAngle;

        /// <summary>The amount of time the page has been turning.</summary>
        private float ticker;

        /// <summary>Is this page turning forward?</summary>
        private bool turningForward;

        /// <summary>The  component on the other side of this page.</summary>
        private PageComponent rightPage;

        /// <summary>
        /// Raised by pointer input and the turn animation. HandbookStateManager subscribes to all
        /// seven for every page it puts in the book.
        /// </summary>
        public event System.EventHandler<PageEventArgs> PagingStarted;
        public event System.EventHandler<PageEventArgs> PagingNext;
        public event System.EventHandler<PageEventArgs> PagingPrevious;
        public event System.EventHandler<PageEventArgs> PagingSpecific;
        public event System.EventHandler<PageEventArgs> PagingComplete;
        public event System.EventHandler<PageEventArgs> PageHoverEnter;
        public event System.EventHandler<PageEventArgs> PageHoverExit;

        public HandbookPageComponents HandbookPageTemplate => handbookPageTemplate;
        public int PageNumber
        {
            get => pageNumber;
            set => pageNumber = value;
        }

        public PageComponent ParentChapter
        {
            get => parentChapter;
            set => parentChapter = value;
        }
        public PageType PageType
        {
            get => pageType;
            set => pageType = value;
        }

        public string PageIdentifier { get => pageIdentifier; set => pageIdentifier = value; }

        /// <summary>Will return true if this particular page is the primary page (i.e. always on the left).</summary>
        private bool IsPrimaryDirection => pageNumber % 2 == 0;
        private PageDirection PrimaryPagingDirection { get; set; }

        /// <summary>
        /// Caches RectTransform and CanvasGroup for Update and AnimatePageTurn. Both must be on the
        /// page object, and an override must call this.
        /// </summary>
        protected virtual void Awake()
        {
            pageTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
        }

        protected override void Update()
        {
            // A ticker at or past the duration means no turn is running, and OnOpen pushes it past
            // to stop one.
            if (ticker >= pageTurnDuration)
            {
                return;
            }
            
            ticker += Time.deltaTime;
            // Forward turns of even pages and backward turns of odd pages rotate in the first half
            // and then deactivate. The other two cases wait for the second half.
            if (IsPrimaryDirection && turningForward || !IsPrimaryDirection && !turningForward)
            {
                // Doubling makes the fraction reach 1 at half the duration: with 0.25 seconds, a
                // ticker of 0.1 gives 0.8 and 0.125 gives 1.
                var fraction = Mathf.Clamp01(2f * ticker / pageTurnDuration);
                var excutionAngle = Easing.Ease(previousAngle, targetAngle, fraction);
                pageTransform.localRotation = Quaternion.Euler(0, excutionAngle, 0);
                if (ticker >= pageTurnDuration * 0.5f)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                // The second half maps pageTime 0.5 to 1 onto 0 to 1, so a pageTime of 0.75 passes
                // 0.5 to Easing.Ease. The alpha set to 1 here undoes the 0 that AnimatePageTurn
                // may have set.
                var pageTime = Mathf.Clamp01(ticker / pageTurnDuration);
                if (pageTime >= 0.5f)
                {
                    var fade = Easing.Ease(previousAngle, targetAngle, (pageTime - 0.5f) * 2);
                    canvasGroup.alpha = 1.0f;
                    pageTransform.localRotation = Quaternion.Euler(0, fade, 0);
                }
                if (pageTime >= 1.0f)
                {
                    gameObject.SetActive(false);
                }
            }

            // Raised on every Update from halfway until the page stops updating, so a
            // PagingComplete handler can run more than once per turn.
            if (ticker >= pageTurnDuration * 0.5f)
            {
                PagingComplete?.Invoke(this, new PageEventArgs(PageNumber));
            }
        }
        
        public override void OnOpen()
        {
            base.OnOpen();
            // Pushing ticker past the duration makes Update return at once, cancelling any turn,
            // and the rotation is set flat again.
            ticker = pageTurnDuration + 1;
            pageTransform.localRotation = Quaternion.identity;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            var linkDestinationID = string.Empty;
            var textMeshPro = handbookPageTemplate.Content;
            if (textMeshPro != null)
            {
                linkDestinationID = GetNavigationLink(textMeshPro);
            }
            
            // PagingStarted fires before the paging choice, so every click shows the foreground.
            PagingStarted?.Invoke(this, new PageEventArgs(pageNumber));
            if (!string.IsNullOrEmpty(linkDestinationID))
            {
                PagingSpecific?.Invoke(this, new PageEventArgs(PageNumber, PrimaryPagingDirection, linkDestinationID));
                return;
            }
            // Without a link, even pages page forward and odd pages page back.
            if (IsPrimaryDirection)
            {
                PagingNext?.Invoke(this, new PageEventArgs(PageNumber, PrimaryPagingDirection));
                return;
            }
            
            PagingPrevious?.Invoke(this, new PageEventArgs(PageNumber, PrimaryPagingDirection.OppositeDirection()));
        }

        /// <summary>
        /// Hover events carry only the page number, which the listener uses to fold that page.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            PageHoverEnter?.Invoke(this, new PageEventArgs(PageNumber));
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            PageHoverExit?.Invoke(this, new PageEventArgs(PageNumber));
        }

        /// <summary>
        /// Sets the angle pair by direction and parity. To the left, an even page goes from 90 to 0
        /// starting invisible and an odd page from 0 to -90. Otherwise an even page goes from 0 to
        /// 90 and an odd page from -90 to 0 starting invisible.
        /// </summary>
        public void AnimatePageTurn(PageDirection pageDirection, PageComponent destinationPage)
        {
            // Any direction other than Left, None included, takes the forward path below.
            if (pageDirection == PageDirection.Left)
            {
                gameObject.SetActive(true);
                if (IsPrimaryDirection)
                {
                    previousAngle = 90f;
                    targetAngle = 0f;
                    canvasGroup.alpha = 0.0f;
                }
                else
                {
                    previousAngle = 0f;
                    targetAngle = -90f;
                }
                ticker = 0f;
                turningForward = false;
                return;
            }
            gameObject.SetActive(true);
            // Forward turns raise this page and the destination above the others until the first
            // PagingComplete, when DisableCanvasSortOrder resets both.
            EnableCanvasSortOrder();
            PagingComplete += DisableCanvasSortOrder;
            if (destinationPage)
            {
                rightPage = destinationPage;
                rightPage.EnableCanvasSortOrder();
            }

            if (IsPrimaryDirection)
            {
                previousAngle = 0f;
                targetAngle = 90f;
            }
            else
            {
                previousAngle = -90f;
                targetAngle = 0f;
                canvasGroup.alpha = 0.0f;
            }
            ticker = 0f;
            turningForward = true;
        }

        public void EnableCanvasSortOrder()
        {
            var canvas = GetComponent<Canvas>();
            canvas.overrideSorting = true;
            // Lower page numbers draw on top: page 2 gets order 98 and page 3 gets 97.
            canvas.sortingOrder = 100 - pageNumber;
        }
        
        /// <summary>
        /// Unsubscribes itself, so the next forward turn adds it again exactly once.
        /// </summary>
        public void DisableCanvasSortOrder(object obj, PageEventArgs args)
        {
            var canvas = GetComponent<Canvas>();
            canvas.overrideSorting = false;
            if (rightPage)
            {
                var rightPageCanvas = rightPage.GetComponent<Canvas>();
                rightPageCanvas.overrideSorting = false;
                rightPage = null;
            }

            PagingComplete -= DisableCanvasSortOrder;
        }
    }
}
