/*
 * Flies a marker along the globe toward a target and leaves a trail of fading dots behind it.
 * Awake records the marker's distance from the world origin as the radius it travels at. MoveTo
 * builds a Catmull-Rom path on that sphere and, on each tween update, drops a dot at the airship's
 * flying height whenever the remaining distance passes another half-unit step. Update turns the
 * marker toward _localTarget while one is set.
 */
using System;
using DG.Tweening;
using Data;
using Framework;
using UnityEngine;
using Utils;

namespace WorldMap
{
    public class WorldMapDirectionMarker : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer dotPrefab;
        [SerializeField] private float          flyingSpeed = 1;

        private float   r;
        /// <summary>
        /// Zero means no flight is in progress; MoveTo sets a target and the completion callback
        /// clears it, which stops Update from steering.
        /// </summary>
        private Vector3 _localTarget = Vector3.zero;
        
        private void Awake()
        {
            r = Vector3.Distance(transform.position, Vector3.zero);
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = GetFlyingHeight(position);
        }
        
        public void MoveTo(Vector3 position, float delay, Action onComplete)
        {
            // The start and target positions are read when MoveTo is called, not after the delay
            // has passed.
            Vector3 startPosition = transform.localPosition;
            _localTarget = transform.parent.InverseTransformPoint(GetFlyingHeight(position));
            Vector3 mid = (_localTarget + startPosition) / 2;
            Vector3 midPos = GetFlyingHeight(mid);
                
            // The clamp stops rounding error from pushing the cosine outside Acos's range of −1 to
            // 1.
            var arc = r * Mathf.Acos(Mathf.Clamp(Vector3.Dot(startPosition, _localTarget) / Mathf.Pow(r, 2f), -1f, 1f));
            var flightTime = arc / flyingSpeed;
            // Sets the dot spacing. With a 4.3-unit chord the threshold starts at 4, and a dot is
            // placed when the remaining distance falls below 4, then 3.5, then 3, and so on, with
            // at most one dot per update.
            float dotThreshold = Mathf.Round(Vector3.Distance(startPosition, _localTarget));
            transform.DOLocalPath(new[] { startPosition, midPos, _localTarget }, flightTime, PathType.CatmullRom, gizmoColor: Color.green)
                     .SetDelay(delay)
                     .SetEase(Ease.Linear)
                     .OnComplete(() =>
                                 {
                                     _localTarget = Vector3.zero;
                                     onComplete.Invoke();
                                 })
                     .OnUpdate(() =>
                               {
                                   if (Vector3.Distance(this.transform.localPosition, _localTarget) < dotThreshold)
                                   {
                                       dotThreshold -= 0.5f;
                                       Vector3 newPos = GetFlyingHeight(this.transform.position, MonoSingleton<WorldMapSceneHandler>.Instance.worldMapAirship.FlyingHeight);
                                       SpriteRenderer dot = Instantiate(dotPrefab, newPos, 
                                                                                      Quaternion.LookRotation(GetFlyingHeight(newPos, MonoSingleton<WorldMapSceneHandler>.Instance.worldMapAirship.FlyingHeight)), 
                                                                                      PlanetController.Instance.transform);
                                       // Each dot stays for ten seconds, fades over one second,
                                       // and then its GameObject is destroyed.
                                       dot.DOFade(0f, 1f)
                                          .SetDelay(10f)
                                          .OnComplete(() => { Destroy(dot.gameObject); });
                                       AudioHolder.Instance.worldMapDot.Play();
                                   }
                               });
        }

        private Vector3 GetFlyingHeight(Vector3 input, float withRad = -1f)
        {
            var height = r;
            if (withRad > 0)
            {
                height = withRad;
            }
            return input.normalized * height;
        }
        
        private void Update()
        {
            // Within 0.1 of the target the direction to it becomes unstable, so steering stops
            // there.
            if (_localTarget.magnitude > 0 && Vector3.Distance(transform.localPosition, _localTarget) > 0.1f)
            {
                Vector3 up      = (transform.localPosition - Vector3.zero).normalized;
                Vector3 forward = (_localTarget            - transform.localPosition).normalized;
                transform.rotation = Quaternion.LookRotation(forward, up);
            }
        }
    }
}
