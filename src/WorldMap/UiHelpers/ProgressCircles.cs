/*
 * Shows a count as a row of circle images and redraws it whenever FilledCircles is set. In limit
 * mode, Start builds a fixed row of maximumCircles once, and later updates only recolour it; the
 * text switches to the filled colour when the row is full. Otherwise, every update destroys the
 * row and rebuilds it with one filled circle per count. A change to a positive count punches the
 * scale of the last filled circle.
 */
using System.Collections.Generic;
using DG.Tweening;
using Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WorldMap.UiHelpers
{
    public class ProgressCircles : MonoBehaviour
    {
        [SerializeField] protected Image circle;
        [SerializeField] protected Color unfilledColour;
        [SerializeField] protected Color filledColour;
        [SerializeField] protected Color filledTextColour;
        [SerializeField] protected Color unfilledTextColour;
        [SerializeField] protected Transform circleParent;
        [SerializeField] protected TextMeshProUGUI text;

        public int maximumCircles = 3;
        public bool isLimit;

        private List<Image> _circles;

        private int _filledCircles;
        public int FilledCircles
        {
            get => _filledCircles;
            set
            {
                _filledCircles = value;
                RefreshVisuals();
            }
        }
        private int _previousFilledCircles;

        private void Start()
        {
            circleParent.DestroyChildren();
            _circles = new List<Image>(maximumCircles);

            if(isLimit)
            {
                for (var i = 0; i < maximumCircles; i++)
                {
                    var newCircle = Instantiate(circle, circleParent);
                    newCircle.color = filledColour;
                    _circles.Add(newCircle);
                }
            }

            // Syncing the previous count here means a value set before Start does not play the
            // punch on the first draw.
            _previousFilledCircles = _filledCircles;
            RefreshVisuals();
        }

        private void RefreshVisuals()
        {
            if(isLimit)
            {
                // Circles with an index below the count are filled, so a count of 2 out of 3 fills
                // indices 0 and 1.
                for (var i = 0; i < maximumCircles; i++)
                    _circles[i].color = i < _filledCircles ? filledColour : unfilledColour;
            }
            else
            {
                // The row is rebuilt from scratch, so a count of 0 leaves no circles at all.
                circleParent.DestroyChildren();
                _circles = new List<Image>(maximumCircles);
                for(var i = 0; i < _filledCircles; i++)
                {
                    var newCircle = Instantiate(circle, circleParent);
                    newCircle.color = filledColour;
                    _circles.Add(newCircle);
                }
            }

            // Only a changed, positive count animates. The newest circle, at index count minus 1,
            // gets the punch and is forced to the filled colour.
            if (_previousFilledCircles != _filledCircles && _filledCircles > 0)
            {
                _circles[_filledCircles - 1].transform.DOPunchScale(Vector3.one * .25f, 0.3f, 10);
                _circles[_filledCircles - 1].color = filledColour;
                _previousFilledCircles = _filledCircles;
            }

            // In non-limit mode the text always uses the unfilled colour.
            text.color = (_filledCircles == maximumCircles && isLimit) ? filledTextColour : unfilledTextColour;
        }
    }
}
