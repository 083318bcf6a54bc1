/*
 * A screen-space marker that follows a world target. Each LateUpdate projects the target plus
 * offset to the screen and tests it against an ellipse inscribed in the UI's arrow safe area.
 * Inside the ellipse the marker sits on the target and bounces. Outside it is pinned to the
 * ellipse edge and rotated toward the target. It destroys itself once the target is gone or
 * cleared, and when tracking an animal group it shows despawn progress and selects the group on
 * click.
 */
namespace View.UiHelpers
{
    using Framework;
    using Handlers;
    using Handlers.Selection;
    using Model;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using Utils;

    public class AlertArrow : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// For testing: spawn this as a child of the target and it will be tracked to that
        /// </summary>
        [SerializeField]
        private GameObject test;

        /// <summary>
        /// Added to the target position in world space before projecting to the screen.
        /// </summary>
        [SerializeField]
        private Vector3 _offset;

        [SerializeField]
        private Image arrow;

        [SerializeField]
        private Image alternateIcon;

        [SerializeField]
        private Image despawnProgressBar;

        [SerializeField]
        private Image iconOverArrow;

        private Transform _target;
        private Camera _camera;
        private Transform _transform;
        private Animation _anim;
        private ViewAnimalGroup _animalGroup;

        private void Start()
        {
            _anim = GetComponentInChildren<Animation>();
            _camera = Camera.main;
            _transform = transform;
            // With the test object set, tracks it two units above its position.
            if (test)
            {
                SetTarget(test.transform, Vector3.up * 2f);
            }
        }

        public void SetTarget(Transform target, Vector3 offset)
        {
            _target = target;
            _offset = offset;
        }

        /// <summary>
        /// Also remembers the group so the progress bar and click selection work.
        /// </summary>
        public void SetTarget(ViewAnimalGroup animalGroup, Vector3 offset)
        {
            _animalGroup = animalGroup;
            _target = animalGroup.transform;
            _offset = offset;
        }

        /// <summary>
        /// The next LateUpdate sees no target and destroys this marker.
        /// </summary>
        public void ClearTarget()
        {
            _animalGroup = null;
            _target = null;
        }

        private void LateUpdate()
        {
            if (!_target)
            {
                Destroy(gameObject);
                return;
            }

            Vector3 targetPosition = _camera.WorldToScreenPoint(_target.position + _offset);
            targetPosition.z = 0;

            Rect rect = MonoSingleton<UIHandler>.Instance.arrowSafeArea.GetScreenSpaceRect(MonoSingleton<UIHandler>.Instance.canvasGroup);
            // Radius is half the rect height, and x is divided by the aspect so the ellipse
            // becomes a circle. For a 1600x900 rect (aspect ~1.78, radius 450), a point 700 px
            // right and 300 px up of centre scales to (394, 300), length ~495 > 450. It counts as
            // outside even though it lies inside the rect.
            float aspect = rect.width / rect.height;

            float radius = rect.height / 2f;
            float sqrRadius = radius * radius;

            bool isInside = rect.Contains(targetPosition);
            if (isInside)
            {
                Vector2 circleCenterToThing = targetPosition.XY() - rect.center;
                circleCenterToThing.x /= aspect;
                if (circleCenterToThing.sqrMagnitude > sqrRadius)
                {
                    isInside = false;
                }
            }

            if (isInside)
            {
                _anim.Play();
                _transform.position = targetPosition;
                _transform.rotation = Quaternion.identity;
                // With an alternate icon, the on-target state shows that icon instead of the
                // arrow.
                if (alternateIcon)
                {
                    arrow.enabled = false;
                    if (iconOverArrow)
                    {
                        iconOverArrow.gameObject.SetActive(false);
                    }

                    alternateIcon.gameObject.SetActive(true);
                }
            }
            else
            {
                Vector2 circleCenterToThing = targetPosition.XY() - rect.center;
                circleCenterToThing.x /= aspect;
                // Scales the squashed offset to the circle radius, then stretches x back, giving
                // the matching point on the ellipse edge.
                circleCenterToThing *= radius / circleCenterToThing.magnitude;
                circleCenterToThing.x *= aspect;
                _transform.position = circleCenterToThing + rect.center;
                // Angle of the vector from the target to the rect centre, turned into a z rotation
                // minus 90 degrees.
                var angle = Mathf.Atan2(rect.center.y - targetPosition.y, rect.center.x - targetPosition.x);
                _transform.rotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg - 90);
                arrow.transform.localPosition = Vector3.zero;
                // The bounce is rewound and stopped so the pinned arrow stays still at the edge.
                _anim["arrowBounce"].time = 0f;
                _anim.Stop();
                if (alternateIcon)
                {
                    arrow.enabled = true;
                    if (iconOverArrow)
                    {
                        iconOverArrow.gameObject.SetActive(true);
                        iconOverArrow.transform.rotation = Quaternion.identity;
                    }

                    alternateIcon.gameObject.SetActive(false);
                }
            }

            // Only a marker tracking an animal group that has a progress bar fills the bar with
            // that group's normalised despawn time.
            if (despawnProgressBar && _animalGroup)
            {
                var value = _animalGroup.AnimalGroup.GetNormalizedDespawnTime();
                despawnProgressBar.fillAmount = value;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_animalGroup != null)
            {
                MonoSingleton<SelectionHandler>.Instance.SelectAnimalGroup(_animalGroup, true);
            }
        }
    }
}
