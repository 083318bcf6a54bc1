/*
 * Draws a cable from a point fixed relative to the parent Airship to this object's current
 * position, and moves this end with a tween so it can pick up or carry a WaterRecycler. Awake
 * captures the anchor offset and the components. MoveTowardsPoint and Retract tween the end and,
 * when the tween finishes, parent the recycler under it.
 */
using DG.Tweening;
using Lib.Recyclers;
using UnityEngine;
using View.Buildings.Tier3;

namespace View.Effects
{
    [ExecuteAlways]
    public class AirshipCable : MonoBehaviour
    {
        private LineRenderer _lineRenderer;
        private Airship _airship;
        private Vector3 _offset;
        
        private void Awake()
        {
            _airship = GetComponentInParent<Airship>();
            _lineRenderer = GetComponent<LineRenderer>();
            // The local position at Awake becomes the anchor offset, which is added to the
            // airship's world position for both the line start and the retract target.
            _offset = transform.localPosition;
        }

        public void MoveTowardsPoint(Vector3 point, float duration, WaterRecycler waterRecycler)
        {
            transform.DOMove(point, duration)
                .SetEase(Ease.InOutSine)
                .OnComplete(() =>
                {
                    // Parenting happens only on completion, so the recycler follows the cable end
                    // after both extending and retracting.
                    waterRecycler.transform.parent = transform;
                });
        }

        public void Retract(float duration, WaterRecycler waterRecycler)
        {
            MoveTowardsPoint(_airship.transform.position + _offset, duration, waterRecycler);
        }

        private void Update()
        {
            // This runs every frame, and in edit mode too because of ExecuteAlways.
            _lineRenderer.positionCount = 2;
            _lineRenderer.SetPosition(0, _airship.transform.position + _offset);
            _lineRenderer.SetPosition(1, transform.position);
        }
    }
}
