/*
 * Keeps an airship on a sphere of radius flyingHeight around the world origin and flies it between
 * points with DOTween. MoveTo turns the airship toward its target, then follows a three-point path
 * along the sphere, telling PlanetController when a flight starts or is cut short. Update keeps
 * the airship's up axis pointing away from the centre, shows dust only over land, and eases the
 * engine loop's volume and pitch between their flying and landed values.
 */
using DG.Tweening;
using UnityEngine;

namespace WorldMap
{
    public class WorldMapAirship : MonoBehaviour
    {
        public float  FlyingHeight => flyingHeight;
        
        [SerializeField] private AudioSource       airshipLoop;
        [SerializeField] private ParticleSystem    dustParticles;
        [SerializeField] private float             flyingHeight    = 6;
        [SerializeField] private float             flyingSpeed     = 3.5f;
        [SerializeField] private float             landedVolume    = 0.005f;
        [SerializeField] private float             flyingVolume    = 0.2f;
        [SerializeField] private float             landedPitch     = 0.7f;
        [SerializeField] private float             flyingPitch     = 1f;
        
        
        private Sequence                               s;
        private ParticleSystem.EmissionModule          _emission;
        private bool                                   _isMoving;

        public void SetPosition(Vector3 position)
        {
            // A zero vector has no direction to normalise, so it means keep the current direction
            // and only snap to flying height.
            if (position == Vector3.zero)
                position = transform.position;
            transform.position = GetFlyingPosition(position);
        }

        private void Start()
        { 
            _emission = dustParticles.emission;
            airshipLoop.Play();
        }
        
        private Vector3 GetFlyingPosition(Vector3 position)
        {
            return position.normalized * flyingHeight;
        }

        public Quaternion GetFacing(Vector3 target)
        {
            Vector3 pos = transform.position.normalized;
            // Forward is the direction to the target with its radial part removed: (a×b)×a = b −
            // a(a·b) for a unit a. The heading therefore lies in the tangent plane, while up
            // points away from the centre.
            return Quaternion.LookRotation(Vector3.Cross(-Vector3.Cross((GetFlyingPosition(target) - transform.position).normalized, pos), pos), pos);
        }

        public void SetFacing(Vector3 target)
        {
            transform.rotation = GetFacing(target);
        }
        
        private void Update()
        {
            CorrectRotation();
            _emission.enabled = PlanetController.Instance.IsOverLand(transform.position);
            if (_isMoving)
            {
                // Each frame closes a fraction of the gap, so both values approach their targets
                // exponentially, with pitch moving faster than volume.
                airshipLoop.volume += (flyingVolume - airshipLoop.volume) * Time.deltaTime * 2;
                airshipLoop.pitch  += (flyingPitch - airshipLoop.pitch)   * Time.deltaTime * 5;
            }
            else
            {
                airshipLoop.volume += (landedVolume - airshipLoop.volume) * Time.deltaTime * 2;
                airshipLoop.pitch  += (landedPitch - airshipLoop.pitch)   * Time.deltaTime * 5;
            }

            airshipLoop.volume = Mathf.Clamp(airshipLoop.volume, 0f, 0.2f);
        }

        private void CorrectRotation()
        {
            // Aiming at a point one unit ahead keeps the current heading while re-aligning up with
            // the new radial direction every frame.
            SetFacing(transform.position + transform.forward);
        }

        public void MoveTo(Vector3 position)
        {
            if (s != null)
            {
                PlanetController.Instance.AirshipMoveStop();
                // Kill(false) stops the old flight without running its completion callback.
                s.Kill(false);
                s = null;
            }
            Vector3 target = GetFlyingPosition(position);
            if (Vector3.Distance(transform.position, target) <= 0.01f)
            {
                return;
            }

            Vector3 relativeTarget = transform.parent.InverseTransformPoint(target);
            s = DOTween.Sequence();

            // rotate to face target
            var endRotation = GetFacing(target);  
            var angle = Quaternion.Angle(transform.rotation, endRotation);
            // Turns under 10° take proportionally less time: 4° takes 0.2 s, and any turn of 10°
            // or more takes 0.5 s.
            var turnDuration = (angle < 10f ? angle / 10f * 1f : 1f) * 0.5f;
            _isMoving = true;
            s.Append(transform.DORotateQuaternion(endRotation, turnDuration));

            // flight
            Vector3 startPosition = transform.localPosition;
            Vector3 mid = (relativeTarget + startPosition) / 2;
            // The chord midpoint is pushed back out to the sphere, so the Catmull-Rom path bows
            // along the surface instead of cutting through it.
            Vector3 midPos = GetFlyingPosition(mid);
                
            // Dot product over radius squared is the cosine of the angle between the two points.
            // Points 90° apart at height 6 give an arc of about 9.42, which at speed 3.5 is a
            // flight of about 2.7 s.
            var arc = flyingHeight * Mathf.Acos(Vector3.Dot(startPosition, relativeTarget) / (flyingHeight * flyingHeight));
            var flightTime = arc / flyingSpeed;
            PlanetController.Instance.AirshipMoveStart(transform.position, target, turnDuration + flightTime);
            s.Append(
                transform.DOLocalPath(new[] { startPosition, midPos, relativeTarget }, flightTime, PathType.CatmullRom, gizmoColor: Color.red)
                         .SetEase(Ease.Linear)
                         .OnComplete(() =>
                                     {
                                         s = null;
                                         _isMoving = false;
                                     })
            );
            
            s.Play();
        }
    }
}
