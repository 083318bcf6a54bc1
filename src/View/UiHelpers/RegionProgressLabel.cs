/*
 * Draws a region's percentage label on the world map, placed on a circle of the given radius, with
 * a leader line running from a dot at the region's position to the label. UpdatePosition is called
 * per label with its index and the label total. It toggles visibility through SetActive, spaces
 * the labels vertically, flips a label to the other side when the region or the info panel
 * requires it, and converts both points into the map info canvas. Each Update, PositionLines
 * advances a ticker that grows the line toward the label or retracts it. It scales the text in
 * once the line is drawn and deactivates the object when retraction ends.
 */
using System.Collections.Generic;
using Controller;
using DG.Tweening;
using Framework;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using WorldMap;

namespace View.UiHelpers
{
    public class RegionProgressLabel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _textLabel;
        [SerializeField] private LineRenderer _lineRenderer;
        [SerializeField] private float radius = 6.5f;
        [SerializeField] private float textSwitchPadding = 1f;
        [SerializeField] private RectTransform targetDot;
        
        /// <summary>
        /// Starts true, so a first SetActive(true) returns early without restarting the grow
        /// animation.
        /// </summary>
        private bool _isActive = true;
        /// <summary>
        /// Progress counter, reset to 0 whenever the line starts growing or hiding and raised each
        /// frame in PositionLines.
        /// </summary>
        private float _ticker;
        /// <summary>
        /// Set when the line starts growing, so the text scales in exactly once when the line
        /// completes.
        /// </summary>
        private bool _mustShowText;
        /// <summary>
        /// True while the line retracts. This makes the ticker run twice as fast and the line
        /// length count down.
        /// </summary>
        private bool _hideLine;
        public TextMeshProUGUI TextLabel => _textLabel;

        /// <summary>
        /// Start replaces the serialized label and line renderer with the first child
        /// TextMeshProUGUI and this object's LineRenderer, so inspector assignments matter only
        /// until Start runs.
        /// </summary>
        private void Start()
        {
            _textLabel = GetComponentInChildren<TextMeshProUGUI>();
            _lineRenderer = GetComponent<LineRenderer>();
        }

        public void SetValue(float value)
        {
            // Turkish puts the percent sign before the number, and other languages put it after.
            // For value 42, this gives "%42" or "42%", with the sign drawn at 60% size.
            if (!StringsController.Instance.IsTurkish)
            {
                _textLabel.text = $"{value}<size=60%>%</size>";
            }
            else
            {
                _textLabel.text = $"<size=60%>%</size>{value}";
            }
        }

        public void SetActive(bool active)
        {
            // Returning when the state is unchanged keeps the per-frame UpdatePosition calls from
            // restarting the animation.
            if(_isActive == active)
            {
                return;
            }
            _isActive = active;
            _ticker = 0f;
            // Activating re-enables the label and dot, collapses the text to zero scale and starts
            // the line growing. Deactivating only starts retraction; PositionLines switches the
            // objects off once the line has shrunk to nothing.
            if (active)
            {
                gameObject.SetActive(true);
                targetDot.gameObject.SetActive(true);
                _mustShowText = true;
                _textLabel.transform.localScale = Vector3.zero;
                Reverse(false);
            }
            else
            {
                Reverse(true);
            }
        }

        public void UpdatePosition(bool isVisible, Vector3 targetPosition, int index, int totalLabels)
        {
            SetActive(isVisible);
            if (!isVisible)
            {
                return;
            }

            Vector3 worldPos = _textLabel.rectTransform.position.WithZ(0f);
            // Labels are stacked between y = -3.5 and 4 by index, each centred in its slot. With 4
            // labels, index 0 gets t = 0.125 and y = -2.5625.
            worldPos.y = Mathf.Lerp(-3.5f, 4f, (index + 0.5f) / totalLabels);
            float xSign = Mathf.Sign(worldPos.x);
            // The label switches sides in three cases. It moves right when it is on the left, the
            // region lies right of the padding and the info panel is hidden. It moves left when it
            // is on the right and the region lies left of the negative padding, or when it is on
            // the right while the info panel shows. Switching restarts the grow animation with the
            // text hidden.
            if (worldPos.x < 0f && targetPosition.x >= textSwitchPadding && !MonoSingleton<WorldMapSelectionHandler>.Instance.InfoIsShowing ||
                worldPos.x >= 0f && targetPosition.x < -textSwitchPadding ||
                worldPos.x >= 0f && MonoSingleton<WorldMapSelectionHandler>.Instance.InfoIsShowing)
            {
                xSign *= -1f;
                _ticker = 0f;
                _mustShowText = true;
                _textLabel.transform.localScale = Vector3.zero;
                Reverse(false);
            }
            
            // Places the point on the circle. With radius 6.5 and y = 2.5, x is 6 times the side
            // sign. The default y range -3.5 to 4 stays within the radius. Mathf.Sign returns 1
            // for 0, so a label at x = 0 counts as on the right.
            worldPos.x = Mathf.Sqrt(radius * radius - worldPos.y * worldPos.y) * xSign;
            Vector2 localPointerPosition;
            // Both the label point and the region position are projected to the screen through
            // Camera.main, then into the map info canvas's local space to become anchored
            // positions.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(MonoSingleton<WorldMapSceneHandler>.Instance.mapInfoCanvas.transform as RectTransform, RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos), Camera.main, out localPointerPosition);
            _textLabel.rectTransform.anchoredPosition = localPointerPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(MonoSingleton<WorldMapSceneHandler>.Instance.mapInfoCanvas.transform as RectTransform, RectTransformUtility.WorldToScreenPoint(Camera.main, targetPosition), Camera.main, out var localPoint);
            targetDot.anchoredPosition = localPoint;
        }

        private void Update()
        {
            PositionLines();
        }

        private void Reverse(bool reverse)
        {
            _hideLine = reverse;
        }

        /// <summary>
        /// Returns the point at the given distance from WorldMapSceneHandler's MainCamera, along
        /// the ray through the label's screen position. This uses that camera rather than the
        /// Camera.main used elsewhere in this class.
        /// </summary>
        public Vector3 GetScreenProjectedPosition(float distance)
        {
            var mainCam = MonoSingleton<WorldMapSceneHandler>.Instance.MainCamera;
            var pointerPosition = mainCam.WorldToScreenPoint(_textLabel.transform.position);
            var ray = mainCam.ScreenPointToRay(pointerPosition);
            return mainCam.transform.position + ray.direction * distance;
        }

        private void PositionLines()
        {
            if (targetDot == null)
            {
                return;
            }
            
            // Hiding advances at 16 per second and growing at 8, so retraction finishes in 1/16 s.
            if (_hideLine)
            {
                _ticker += Time.deltaTime * 16f;
            }
            else
            {
                _ticker += Time.deltaTime * 8f;
            }

            // lerpValue is a line length in world units. While growing it keeps rising past 1.
            // While hiding it falls from 1 and is clamped at 0.
            float lerpValue = _hideLine ? 1f - _ticker : _ticker;
            
            lerpValue = Mathf.Max(0f, lerpValue);
            
            Vector3 targetDotScreen = RectTransformUtility.WorldToScreenPoint(Camera.main, targetDot.position);
            // Both endpoints are projected onto a plane at depth 5.2 from Camera.main, so the line
            // renderer draws in world space at a fixed distance.
            Vector3 targetDotWorld = Camera.main.ScreenToWorldPoint(targetDotScreen.WithZ(5.2f));
            
            // The pivot moves the text box off its anchor away from the dot. With x = 1.2, the box
            // sits to the left of the anchor when the label is left of the dot. With x = -0.2, it
            // sits to the right otherwise. Either way there is a small gap.
            _textLabel.rectTransform.pivot = _textLabel.transform.position.x < targetDotWorld.x ? new Vector2(1.2f, 0.5f) : new Vector2(-0.2f, 0.5f);
            
            Vector3 textScreen = RectTransformUtility.WorldToScreenPoint(Camera.main, _textLabel.transform.position);
            Vector3 textWorld = Camera.main.ScreenToWorldPoint(textScreen.WithZ(5.2f));
            
            List<Vector3> positions = new List<Vector3>(3);
            positions.Add(targetDotWorld);
            float heightDiffence = targetDotWorld.y - textWorld.y;
            float widthDifference = targetDotWorld.x - textWorld.x;
            bool hasReachedString = false;
            Vector3 targetPosition = Vector3.zero;
            // The middle point sits at the text's height, shifted sideways toward the text by the
            // height gap, which makes a 45-degree first segment. When dot and text are at exactly
            // the same height, a single straight segment is drawn instead.
            if (Mathf.Abs(heightDiffence) > 0f)
            {
                var heightPoint = targetDotWorld - Vector3.up * heightDiffence;
                heightPoint += ((widthDifference < 0f ? Mathf.Abs(heightDiffence) : -Mathf.Abs(heightDiffence))) * Vector3.right;
                // The drawn fraction of the diagonal treats its length as the height gap. For
                // example, lerpValue 0.5 with a gap of 2 draws a quarter of it.
                float tAtStringPoint = Mathf.Abs(lerpValue / heightDiffence);
                targetPosition = Vector3.Lerp(targetDotWorld, heightPoint, Mathf.Clamp01(tAtStringPoint));
                positions.Add(targetPosition);
                
                hasReachedString = true;
            }

            if (hasReachedString)
            {
                // Length beyond the diagonal grows the horizontal segment, measured against the
                // full width difference. Vector3.Lerp clamps t, so the segment stops at the text.
                if (lerpValue > Mathf.Abs(heightDiffence))
                {
                    float tLeft = (lerpValue - Mathf.Abs(heightDiffence)) / Mathf.Abs(widthDifference);
                    positions.Add(Vector3.Lerp(targetPosition, textWorld, tLeft));
                }
            }
            else
            {
                positions.Add(Vector3.Lerp(targetDotWorld, textWorld, lerpValue));
            }
            
            // The text pops in once the line length reaches 1. _mustShowText is cleared so this
            // happens only once per grow.
            if (lerpValue >= 1f && _mustShowText)
            {
                _textLabel.transform.DOScale(Vector3.one, 0.125f);
                _mustShowText = false;
            }

            // Zero is reached when hiding has run for 1/16 s; the label and dot are then switched
            // off.
            if (lerpValue == 0f)
            {
                gameObject.SetActive(false);
                targetDot.gameObject.SetActive(false);
            }

            // The renderer gets two or three points, depending on whether a height gap exists and
            // how far the line has grown.
            _lineRenderer.positionCount = positions.Count;
            _lineRenderer.SetPositions(positions.ToArray());
        }
    }
}
