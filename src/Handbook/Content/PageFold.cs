/*
 * Animates a page-corner fold. A fold point and two clipping masks move along straight segments
 * from the page's bottom outer corner, and the pages behind them are repositioned to follow. Awake
 * measures currentPage's world corners, builds the rest and folded endpoints, and stores them in
 * three marker rects. FoldPage starts an animation from the current positions toward the folded
 * end or back to the corner. Update then advances it with SmoothStep over foldDuration until
 * ChangePosition reports arrival. RecalculatePositions rebuilds the endpoints from the marker
 * rects and snaps everything back to the start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Handbook.Content
{
    public class PageFold : MonoBehaviour
    {
        /// <summary>
        /// The value is used as the sign of the horizontal offset. Left (+1) moves the fold
        /// rightward from the bottom-left edge toward the spine; Right (-1) moves it leftward.
        /// </summary>
        private enum PageSide
        {
            Left = 1,
            Right = -1
        }
        
        [SerializeField] private PageSide pageSide = PageSide.Left;

        [SerializeField, Range(0f, 1f)]
        [Tooltip("The fraction resulting from: the horizontal distance the page fold should travel over the " +
                 "distance between the two bottom corners of the page.\n\n " +
                 "This fraction is used to calculate the horizontal distance the fold should reach and keep " +
                 "it consistent when the handbook sizes change.")]
        private float horizontalDistanceFraction = 0.1f;

        /// <summary>
        /// Seconds per fold. At 0, elapsedTime / 0 is infinite and SmoothStep clamps it to 1, so
        /// the fold jumps to its end in one frame.
        /// </summary>
        [SerializeField] private float foldDuration = 1.0f;

        [SerializeField] private RectTransform pageEndPointRect;
        [SerializeField] private RectTransform clipEndPointRect;

        [SerializeField] private RectTransform startPointRect;

        [SerializeField] private RectTransform currentPage;
        [SerializeField] private RectTransform behindCurrentPage;

        [SerializeField] private RectTransform currentPageClippingMask;
        [SerializeField] private RectTransform behindHolderClippingMask;
        [SerializeField] private RectTransform behindHolderPage;

        [SerializeField] private RectTransform foldPointRect;

        private float horizontalDistance;
        private float spineEdgeBottomDistance;
        private float spineEdgeBottomDistanceLimit;
        private float elapsedTime;
        /// <summary>
        /// Starts true so Update does nothing until FoldPage is called.
        /// </summary>
        private bool destinationReached = true;

        /// <summary>
        /// World position of currentPage captured at setup; behindHolderPage is pinned there on
        /// every animated frame.
        /// </summary>
        private Vector3 behindHolderPageFreezePosition;
        private Vector3 spineBottom;
        private Vector3 edgeBottom;

        /// <summary>
        /// foldSegment and clipSegment are the active animation paths. previousFoldSegment and
        /// previousClipSegment hold the rest point (Start) and the fully folded point (End).
        /// </summary>
        private Segment foldSegment;
        private Segment clipSegment;
        private Segment previousFoldSegment;
        private Segment previousClipSegment;

        private readonly struct Segment
        {
            public readonly Vector3 Start;
            public readonly Vector3 End;

            public Segment(Vector3 start, Vector3 end)
            {
                Start = start;
                End = end;
            }

            public Vector3 Lerp(float interpolation)
            {
                return Vector3.Lerp(Start, End, interpolation);
            }
        }

        /// <summary>
        /// Each animation starts from wherever the fold point and mask are now. Reversing mid-fold
        /// therefore continues from the current spot, and the shorter path still takes the full
        /// foldDuration.
        /// </summary>
        public void FoldPage(bool foldUp)
        {
            destinationReached = false;
            elapsedTime = 0f;

            if (foldUp)
            {
                foldSegment = new Segment(foldPointRect.position, previousFoldSegment.End);
                clipSegment = new Segment(currentPageClippingMask.position, previousClipSegment.End);
            }
            else
            {
                foldSegment = new Segment(foldPointRect.position, previousFoldSegment.Start);
                clipSegment = new Segment(currentPageClippingMask.position, previousClipSegment.Start);
            }
        }

        private void Awake()
        {
            InitializePositions();
        }

        private void Update()
        {
            if (destinationReached)
            {
                elapsedTime = 0f;
                return;
            }

            elapsedTime += Time.deltaTime;
            // With foldDuration 1, after 0.5 s interpolation is 0.5 and SmoothStep returns 0.5;
            // values past 1 are clamped.
            float interpolation = elapsedTime / foldDuration;
            destinationReached = ChangePosition(Mathf.SmoothStep(0f, 1.0f, interpolation));
        }

        private void InitializePositions()
        {
            transform.rotation = Quaternion.identity;
            behindHolderPageFreezePosition = currentPage.position;
            Vector3[] corners = new Vector3[4];
            // Unity returns world corners in the order bottom-left, top-left, top-right,
            // bottom-right, which the indices 0 and 3 below rely on.
            currentPage.GetWorldCorners(corners);

            /*------------------------------------------------------
             * This script will be attached to the Page fold.
             * Depending on if the fold is on the left or right side,
             * select the appropriate corners for the spine and edge.
             *------------------------------------------------------*/
            if (pageSide == PageSide.Right)
            {
                spineBottom = corners[0]; // Bottom Left
                edgeBottom = corners[3]; // Bottom Right
            }
            else
            {
                spineBottom = corners[3]; // Bottom Right
                edgeBottom = corners[0]; // Bottom Left
            }

            behindCurrentPage.position = edgeBottom;
            currentPageClippingMask.position = edgeBottom;
            behindHolderClippingMask.position = edgeBottom;
            foldPointRect.position = edgeBottom;

            /*------------------------------------------------------
             * Calculate the maximum distance possible for the horizontal reach
             * and the horizontal reach we want.
             * 
             * Set this reach to the target positions (segment ends).
             * Also set the start segment.
             *------------------------------------------------------*/

            spineEdgeBottomDistance = Vector3.Distance(edgeBottom, spineBottom);
            // The reach is capped at half the page width. For example, with corners 800 apart, a
            // fraction of 0.1 gives 80, while 0.75 would give 600 and is cut to 400.
            spineEdgeBottomDistanceLimit = spineEdgeBottomDistance * 0.5f;

            horizontalDistance = spineEdgeBottomDistance * horizontalDistanceFraction;

            if (horizontalDistance > spineEdgeBottomDistanceLimit)
            {
                horizontalDistance = spineEdgeBottomDistanceLimit;
            }

            // The end point is offset by the same amount horizontally and vertically, a 45-degree
            // diagonal. A left page with edgeBottom (0,0) and reach 80 ends at (80,80).
            Vector3 fold = CalculateEndPoint(horizontalDistance, edgeBottom);
            foldSegment = new Segment(edgeBottom, fold);
            previousFoldSegment = new Segment(edgeBottom, fold);

            // The clip end shares the fold's x but stays on the bottom edge, so (80,0) in that
            // example.
            Vector3 clip = new Vector3(fold.x, edgeBottom.y, fold.z);
            clipSegment = new Segment(edgeBottom, clip);
            previousClipSegment = new Segment(edgeBottom, clip);

            // These markers store the computed endpoints so RecalculatePositions can rebuild the
            // segments from them later.
            startPointRect.position = edgeBottom;
            pageEndPointRect.position = fold;
            clipEndPointRect.position = clip;
        }

        /// <summary>
        /// Cancels any running fold and reads the endpoints back from the marker rects' current
        /// world positions. The reach is not recomputed. Fold point, masks and the behind page are
        /// snapped to the start, and the freeze position is re-captured from currentPage.
        /// </summary>
        public void RecalculatePositions()
        {
            destinationReached = true;
            elapsedTime = 0f;

            previousFoldSegment = new Segment(startPointRect.position, pageEndPointRect.position);
            previousClipSegment = new Segment(previousFoldSegment.Start, clipEndPointRect.position);
            foldPointRect.position = previousFoldSegment.Start;
            currentPageClippingMask.position = previousFoldSegment.Start;
            behindHolderClippingMask.position = previousFoldSegment.Start;
            behindCurrentPage.position = previousFoldSegment.Start;
            behindHolderPageFreezePosition = currentPage.position;
            behindHolderPage.position = behindHolderPageFreezePosition;

            foldSegment = previousFoldSegment;
            clipSegment = previousClipSegment;
        }

        private void RecalculatePagePositions()
        {
            behindHolderPage.position = behindHolderPageFreezePosition;
            // behindHolderPage stays frozen while behindCurrentPage tracks the fold point.
            behindCurrentPage.position = foldPointRect.position;
        }

        /// <summary>
        /// Moves the fold point and both masks to the given fraction of their segments, then
        /// re-pins the pages. Returns true once the clip position lies within Mathf.Epsilon of
        /// foldSegment.End.
        /// </summary>
        private bool ChangePosition(float interpolation)
        {
            Vector3 foldPosition = foldSegment.Lerp(interpolation);
            foldPointRect.position = foldPosition;

            Vector3 clipPosition = clipSegment.Lerp(interpolation);
            behindHolderClippingMask.position = clipPosition;
            currentPageClippingMask.position = clipPosition;

            RecalculatePagePositions();

            var distance = Vector3.Distance(clipPosition, foldSegment.End);

            return Mathf.Approximately(distance, Mathf.Epsilon) || distance < Mathf.Epsilon;
        }

        /// <summary>
        /// Calculate the end point of the segment. 
        /// </summary>
        /// <param name="magnitude"> The magnitude i.e. The horizontal distance to be added to the startPosition.
        /// The magnitude is a fraction of the distance between the two bottom corners of the page, capped at
        /// half of it. (This way if the page widens, the distance remains consistent.)</param>
        /// <param name="startPosition"> The position where the segment will start. This should be the bottom edge of
        /// the background square.</param>
        private Vector3 CalculateEndPoint(float magnitude, Vector3 startPosition)
        {
            // For a Right page with start x 500 and magnitude 80, the end point is x 420 at y +
            // 80.
            var endPoint = new Vector3(startPosition.x + (magnitude * (int)pageSide), startPosition.y + magnitude,
                startPosition.z);
            return endPoint;
        }
    }
}
