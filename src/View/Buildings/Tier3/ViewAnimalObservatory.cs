/*
 * Turns a telescope to follow the point where the mouse ray meets the ground plane, once the
 * building is placed or testAnims is set. Each frame it compares the telescope's facing with the
 * direction to that point. When they roughly agree, it eases in with a slerp and drives the zoom
 * parts from the target's distance. Otherwise it spins about Y with an accelerating, speed-capped
 * velocity. _velocity is shared by both branches, so the turn keeps its momentum when the branch
 * changes.
 */
using Framework;
using UnityEngine;
using UnityEngine.InputSystem;

namespace View.Buildings.Tier3
{
    public class ViewAnimalObservatory : MonoBehaviour, ICallOnPlace
    {
        [SerializeField]
        private Transform telescope;

        [SerializeField]
        private Transform zoomer;

        [SerializeField]
        private Transform zoomRotator;
        
        [SerializeField]
        private float maxRotationSpeed;

        [SerializeField]
        private float acceleration;

        [SerializeField]
        private float slerpSpeed;

        [SerializeField]
        private FloatRange zoomOffset;

        [SerializeField]
        private FloatRange zoomDistances;

        [SerializeField]
        private FloatRange zoomRotatorRange;

        [SerializeField]
        private bool testAnims;

        private ViewBuilding _viewBuilding;
        /// <summary>
        /// Horizontal plane at world height zero with an upward normal; mouse rays are intersected
        /// with it to find the target.
        /// </summary>
        private Plane _groundPlane;
        private Camera _mainCam;

        /// <summary>
        /// Yaw speed in degrees per second; its sign gives the turn direction.
        /// </summary>
        private float _velocity;

        private bool _hasPlaced;
        
        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();

            _groundPlane = new Plane(Vector3.up, Vector3.zero);

            _mainCam = Camera.main;

            _velocity = 0;
        }

        private void Update()
        {
            if (!_hasPlaced && !testAnims)
            {
                return;
            }
            
            var ray = _mainCam.ScreenPointToRay(Mouse.current.position.ReadValue());
            if (_groundPlane.Raycast(ray, out var hitDistance))
            {
                var intersectionPoint = ray.origin + ray.direction * hitDistance;
                // Flattening the target to the telescope's height keeps the look rotation purely
                // about Y.
                intersectionPoint.y = telescope.position.y;

                var rotTo = Quaternion.LookRotation(intersectionPoint - telescope.position, Vector3.up);

                var forward = rotTo.GetForwardVector();

                var dot = Vector3.Dot(telescope.forward, forward);

                Debug.DrawRay(telescope.position, forward, Color.red, Time.deltaTime);

                Debug.DrawRay(telescope.position, telescope.forward, Color.blue, Time.deltaTime);
                
                // Step time is held between 0.01 and 0.0333 seconds, so a stalled or very fast
                // frame cannot make velocity or zoom steps jump.
                var deltaTime = Mathf.Clamp(Time.deltaTime, 0.01f, 0.0333f);
                
                // A dot above 0.9 means the target lies within roughly 26 degrees of the current
                // facing.
                if (dot > 0.9f)
                {
                    var startYRotation = telescope.rotation.eulerAngles.y;

                    telescope.rotation = Quaternion.Slerp(telescope.rotation, rotTo, Time.deltaTime * slerpSpeed);

                    var currYRotation = telescope.rotation.eulerAngles.y;

                    // Records the yaw change as a velocity, so the spin branch starts from the
                    // current turning speed.
                    _velocity = (currYRotation - startYRotation) / deltaTime;

                    // Maps distance to 0..1 across zoomDistances: Min 5, Max 15 and distance 10
                    // give 0.5. The Mathf.Lerp calls below clamp values outside that span.
                    var distInterpolant = (Vector3.Distance(intersectionPoint, telescope.position) - zoomDistances.Min) / (zoomDistances.Max - zoomDistances.Min);

                    var newZoomerPos = zoomer.localPosition.WithZ(Mathf.Lerp(zoomOffset.Min, zoomOffset.Max, distInterpolant));
                    
                    // Moves a deltaTime fraction of the remaining gap each frame, easing toward
                    // the target offset rather than jumping.
                    zoomer.localPosition += (newZoomerPos - zoomer.localPosition) * deltaTime;

                    var newZoomRotatorRotation = Mathf.Lerp(zoomRotatorRange.Min, zoomRotatorRange.Max, distInterpolant);
                    var zoomRotatorRotation = zoomRotator.localRotation.eulerAngles.z;
                    zoomRotatorRotation += (newZoomRotatorRotation - zoomRotatorRotation) * Time.deltaTime;

                    zoomRotator.localRotation = Quaternion.Euler(0, 0, zoomRotatorRotation);
                }
                else
                {
                    var anglesCross = Vector3.Cross(telescope.forward, forward);
                    Debug.DrawRay(telescope.position, anglesCross, Color.green, Time.deltaTime);

                    // Cross Y is positive when the target is toward increasing yaw: forward
                    // (0,0,1) against target (1,0,0) gives (0,1,0), so velocity grows that way.
                    _velocity = anglesCross.y > 0 ? _velocity + acceleration * deltaTime : _velocity - acceleration * deltaTime;

                    if (Mathf.Abs(_velocity) > maxRotationSpeed)
                    {
                        _velocity = Mathf.Sign(_velocity) * maxRotationSpeed;
                    }

                    var rotation = telescope.rotation.eulerAngles;

                    rotation.y += (_velocity * deltaTime);

                    // Applies the new angles only when they are non-zero and free of NaN.
                    if (rotation.sqrMagnitude > 0 && !rotation.HasNaNComponent())
                    {
                        telescope.rotation = Quaternion.Euler(rotation);
                    }
                }
            }
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            _hasPlaced = true;
        }
    }
}
