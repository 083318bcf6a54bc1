/*
 * Draws an arc across the planet with a LineRenderer, then shakes a locked mission's lock, fades
 * and destroys itself. CreateArc sets the end points and starts _ticker at 0. Update then moves it
 * through phases: 0–1 grows the line, 1–2 shakes the lock once, 2–3 fades, and past 3 the object
 * is destroyed.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;

namespace WorldMap
{
    public class WorldMapTrail : MonoBehaviour
    {
        [SerializeField] private float minimumDistance = 0.1f;
        [SerializeField] private AnimationCurve heightCurve;
        [SerializeField] private float speed = 1;
        [SerializeField] private LineRenderer lineRenderer;

        private Vector3 _localStart;
        private Vector3 _localEnd;
        /// <summary>
        /// A value of -1 means idle; TrailUpdate does nothing until CreateArc sets it to 0.
        /// </summary>
        private float _ticker = -1;
        private Vector3 _prevPos;
        private List<Vector3> _linePos;
        private WorldMapMission _lockedMission;
        private bool _hasShakenLock;

        public void CreateArc(Vector3 worldStartPos, Vector3 worldEndPos, WorldMapMission lockedMission)
        {
            // Both end points are stored in the parent's local space, and the arc is built between
            // them there.
            _localStart = transform.parent.InverseTransformPoint(worldStartPos);
            _localEnd = transform.parent.InverseTransformPoint(worldEndPos);
            _lockedMission = lockedMission;

            _ticker = 0;
            _linePos = new List<Vector3> { _localStart };
            lineRenderer.positionCount = _linePos.Count;
            lineRenderer.SetPositions(_linePos.ToArray());
            _prevPos = _localStart;
            _hasShakenLock = false;
        }

        private void Update()
        {
            TrailUpdate();
        }

        private void TrailUpdate()
        {
            if (_ticker < 0)
            {
                return;
            }

            // With speed 1, each phase lasts one second.
            _ticker += Time.deltaTime * speed;

            if (_ticker <= 1f)
            {
                var t = Mathf.Clamp01(_ticker);
                // The point is interpolated on the sphere and lifted to radius 5 plus the height
                // curve at t.
                var pos = Vector3.Slerp(_localStart, _localEnd, t).WithMagnitude(5 + heightCurve.Evaluate(t));

                // A point is added only after moving more than minimumDistance from the last one,
                // compared squared (0.1 becomes 0.01).
                if ((pos - _prevPos).sqrMagnitude > minimumDistance * minimumDistance)
                {
                    _linePos.Add(pos);
                    lineRenderer.positionCount = _linePos.Count;
                    lineRenderer.SetPositions(_linePos.ToArray());
                    _prevPos = pos;
                }
            }
            else if (_ticker < 2f)
            {
                if (!_hasShakenLock)
                {
                    _lockedMission.ShakeLock();
                    _hasShakenLock = true;
                }
            }
            else if (_ticker <= 3f)
            {
                // Alpha is 3 minus _ticker, so 2.5 gives 0.5 and 3 gives 0.
                var a = Mathf.Clamp01(1f - _ticker + 2f);
                lineRenderer.material.color = lineRenderer.material.color.WithAlpha(a);
            }
            else
            {
                // The ticker is reset before destroying so no further phase runs.
                _ticker = -1;
                gameObject.SmartDestroy();
            }
        }
    }
}
