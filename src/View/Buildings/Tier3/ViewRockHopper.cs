/*
 * Drives the rock hopper's view: it turns a yaw pivot to match the building's rotation and, on
 * placement, fires a rock a set number of tiles ahead. The rotation index (0 to 3) sets both the
 * mesh yaw and the facing vector that FireRoutine uses to pick its target tile. The launch speed
 * is solved so that a 30-degree shot from the barrel lands on that tile's surface, and the same
 * flight time delays both the impact particles and the tile sync. The class also supplies the
 * endpoints and validity check for a parabolic aiming line toward the model's new rock tile.
 */
using System.Collections;
using Controller;
using Controller.Map;
using Framework;
using Lib;
using Model;
using Model.Buildings.Tier3;
using SoundManager;
using UnityEngine;
using Utils;

namespace View.Buildings.Tier3
{
    public class ViewRockHopper : MonoBehaviour, ITrackRotation, ICallOnPlace, Interfaces.IShowParabolicLine
    {
        [SerializeField]
        private Transform yawPivot;
        [SerializeField]
        private float fireDistance = 6;
        [SerializeField]
        private ParticleSystem launchBarrelParticles;
        [SerializeField]
        private ParticleSystem rockProjectile;
        [SerializeField]
        private ParticleSystem impactParticles;
        [SerializeField]
        private EffectSoundBank impactSound;

        private ViewBuilding _viewBuilding;
        /// <summary>
        /// Grid direction the barrel faces; updated whenever the rotation changes.
        /// </summary>
        private Vector2Int _facingVector;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        void Start()
        {
            TrackRotation((Model.Buildings.Interfaces.IRotatable)_viewBuilding.UnderlyingBuilding);
            _facingVector = RotationToDirection(_viewBuilding.UnderlyingBuilding.rotation);
        }

        public void TrackRotation(Model.Buildings.Interfaces.IRotatable rotatable)
        {
            RotateMesh(rotatable.GetRotation());
        }

        private void RotateMesh(int rotation)
        {
            // Rotation 0 gives -90 degrees, 1 gives 0, 2 gives 90 and 3 gives 180, matching the
            // facing vectors below.
            yawPivot.rotation = Quaternion.Euler(0f, rotation * 90f - 90, 0f); 
            _facingVector = RotationToDirection(rotation);
        }

        private Vector2Int RotationToDirection(int rotation)
        {
            switch (rotation)
            {
                case 0:
                    return new Vector2Int(-1, 0);
                
                case 1:
                    return new Vector2Int(0, 1);
                    
                case 2:
                    return new Vector2Int(1, 0);
                
                case 3:
                    return new Vector2Int(0, -1);
            }
            // Any rotation outside 0 to 3 yields zero, which makes the target the hopper's own
            // tile.
            return Vector2Int.zero;
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            StartCoroutine(FireRoutine());
        }

        private IEnumerator FireRoutine()
        {
            // Fires two seconds after placement.
            yield return new WaitForSeconds(2);
            var barrelPos = launchBarrelParticles.transform.position;
            // With the default fireDistance of 6 and rotation 1, the target lies six tiles along
            // +Z from the building's X, Z.
            var targetTile =
                MapController.Instance.GetGameplayTile(_viewBuilding.X + _facingVector.x * fireDistance, _viewBuilding.Z + _facingVector.y * fireDistance);
            var targetPos = targetTile.GetSurfacePosition();
            var verticalDist = targetPos.y - barrelPos.y;
            var horizontalDist = (targetPos - barrelPos).WithY(0.0f).magnitude;

            var rockProjectileMain = rockProjectile.main;
            float gravity = 19.6f;
            var launchDegrees = 30;
            var startSpeed = GetProjectileInitialSpeed(horizontalDist, verticalDist, gravity, launchDegrees);
            rockProjectileMain.startSpeed = new ParticleSystem.MinMaxCurve(startSpeed);
            launchBarrelParticles.Play();
            // Horizontal distance divided by the horizontal part of the velocity. Example: 6 units
            // on level ground with gravity 19.6 needs a speed of about 11.65, whose horizontal
            // part is about 10.09, so the flight lasts about 0.59 seconds.
            var flightDuration = horizontalDist / (startSpeed * Mathf.Cos(Mathf.Deg2Rad * launchDegrees));

            var impactParticlesMain = impactParticles.main;
            // The impact effect starts now but is delayed by the flight time, so it appears when
            // the rock arrives.
            impactParticlesMain.startDelay = new ParticleSystem.MinMaxCurve(flightDuration);
            impactParticles.transform.position = targetTile.GetSurfacePosition();
            impactParticles.Play();
            
            yield return new WaitForSeconds(flightDuration);

            // Tiles the model locked are synced only once the rock has landed.
            foreach (var coordToLock in _viewBuilding.UnderlyingBuilding.CoordsToLock)
            {
                MapSyncController.Instance.ManuallySyncTile(coordToLock);
            }
            
            impactSound.Play();
        }

        private float GetProjectileInitialSpeed(float horizontalDistance, float verticalDistance, float gravity, float degrees)
        {
            var horizontal = horizontalDistance;
            var vertical = verticalDistance;
            var g = gravity;
            var radians = degrees * Mathf.Deg2Rad;
            // Solves y = x tan(a) - g x^2 / (2 v^2 cos^2 a) for v. If the target is too high for
            // the angle, the denominator is zero or negative and the result is infinite or NaN.
            return Mathf.Sqrt((horizontal * horizontal * g) / (horizontal * Mathf.Sin(2 * radians) - 2 * vertical * Mathf.Cos(radians) * Mathf.Cos(radians)));
        }

        public View.Tiles.Gameplay.GameplayTile GetOriginTile()
        {
            return _viewBuilding.GetRootTile;
        }

        public View.Tiles.Gameplay.GameplayTile GetTargetTile()
        {
            // The aiming line uses the model's GetNewRockTile rather than the facing-vector
            // calculation in FireRoutine, and gives null when the model is not a RockHopper.
            var rockHopper = _viewBuilding.UnderlyingBuilding as RockHopper;
            if (rockHopper != null)
            {
                return MapController.Instance.GetGameplayTile(rockHopper.GetNewRockTile());
            }
            return null;
        }

        public Vector3 GetOriginPoint()
        {
            return _viewBuilding.powerCablePoint.position;
        }

        public Vector3 GetTargetPoint()
        {
            var rockHopper = _viewBuilding.UnderlyingBuilding as RockHopper;
            if (rockHopper != null)
            {
                return MapController.Instance.GetGameplayTile(rockHopper.GetNewRockTile()).GetSurfacePosition();
            }
            // A zero vector when the model is not a RockHopper.
            return default;
        }

        public bool IsValid()
        {
            var rockHopper = _viewBuilding.UnderlyingBuilding as RockHopper;
            // Valid only for a RockHopper model whose placement check at the root tile passes.
            return rockHopper != null && rockHopper.PlacementCheckAtRootTile();
        }
    }
}
