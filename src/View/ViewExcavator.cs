/*
 * Plays the excavator's placement effects and carves its riverbed on the map view. TrackRotation
 * turns the mesh and sets _facingVector, the grid step the sweep follows. PlayPlacementSequence
 * starts the placement animation and returns when its FireProjectile event fires; FireProjectile,
 * the method that event names, starts FireRoutine. FireRoutine picks the laser or drill look once,
 * steps from an origin along _facingVector to the distance of the farthest riverbed tile, changes
 * each view tile, moves the bit there and schedules eruptions on fissures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Framework;
using JetBrains.Annotations;
using Model;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Buildings.Tier1;
using SoundManager;
using View;
using View.Buildings;
using View.Handlers;
using View.Tiles.Gameplay;
using Lib;
using UnityEngine;
using UnityEngine.Serialization;
using Type = Model.Type;

namespace View
{
    public class ViewExcavator : MonoBehaviour, ITrackRotation
    {
        [SerializeField] Transform BuildingMesh;
        [SerializeField] Animation PlacementAnimation;

        [SerializeField] GameObject DrillBit;

        [SerializeField] LineRenderer LaserLine;
        [SerializeField] GameObject LaserFlare;
        [SerializeField] Transform LaserTurretHead;
        [SerializeField] ParticleSystem LaserImpact;

        [SerializeField] ParticleSystem TerrainDebris;
        [SerializeField] ParticleSystem RearFlash;
        [SerializeField] ParticleSystem Distortion;
        [SerializeField] ParticleSystem Shockwave;
        [SerializeField] ParticleSystem ChargeUp;

        ViewBuilding _viewBuilding;
        /// <summary>
        /// Grid step for one unit of sweep distance; RotateMesh keeps it in line with the
        /// building's rotation.
        /// </summary>
        Vector2Int _facingVector;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        private void Start()
        {
            TrackRotation((IRotatable)_viewBuilding.UnderlyingBuilding);
            _facingVector = RotationToDirection(_viewBuilding.UnderlyingBuilding.rotation);
        }

        #region Tracking
        public void TrackRotation(IRotatable rotatable)
        {
            RotateMesh(rotatable.GetRotation());
        }

        private void RotateMesh(int rotation)
        {
            // Yaw is rotation × 90° − 90°, so rotation 0 faces −90° and rotation 2 faces 90°.
            BuildingMesh.rotation = Quaternion.Euler(0f, (rotation * 90f) - 90f, 0f);
            _facingVector = RotationToDirection(rotation);
        }
        #endregion

        #region Sequences
        /// <summary>
        /// Returns the clip time of the first FireProjectile animation event, or 0 if the clip has
        /// none.
        /// </summary>
        public float PlayPlacementSequence()
        {
            PlacementAnimation.Play();
            foreach (AnimationEvent e in PlacementAnimation.clip.events)
            {
                if (e.functionName.Equals("FireProjectile")) return e.time;
            }

            return 0f;
        }

        public void FireProjectile()
        {
            StartCoroutine(FireRoutine());
        }

        public void ChargeLaser()
        {
            ChargeUp.gameObject.SetActive(true);
            StartCoroutine(TurretLowerRoutine());
        }

        /// <summary>
        /// After 0.5 s, tilts the head from 0 to 36° about its local x axis with a cubic ease over
        /// about one second of frame time.
        /// </summary>
        IEnumerator TurretLowerRoutine()
        {
            yield return new WaitForSeconds(0.5f);
            float tick = 0f;
            while (tick < 1f)
            {
                tick += Time.deltaTime;
                float easedAngle = Easing.Ease(0, 36, tick, EasingType.CubicIn);
                LaserTurretHead.localRotation = Quaternion.Euler(easedAngle, 0, 0);
                yield return null;
            }
        }

        IEnumerator FireRoutine()
        {
            // Read once, so the laser or drill choice holds for the whole sweep.
            bool isLaserTurret = GameController.Instance.GameState.hasResearchCenterBeenPlaced;

            // Handle effects now
            if (isLaserTurret)
            {
                LaserFlare.SetActive(true);
                LaserLine.gameObject.SetActive(true);
                Distortion.Play();
                Shockwave.Play(true);

                var emission = LaserImpact.emission;
                emission.enabled = true;
            }
            else
            {
                RearFlash.Play(true);
                Distortion.Play();
                Shockwave.Play(true);
            }

            // Calculate bounds of the excavation
            List<Vector2Int> affectedTiles = new List<Vector2Int>();
            // Riverbed tiles are reduced to distinct grid positions, and only their distances are
            // used, to find how far to sweep.
            foreach (Tile tile in ((Excavator)_viewBuilding.UnderlyingBuilding).riverbedTiles)
            {
                Vector2Int pT = new Vector2Int(tile.x, tile.z);
                if (!affectedTiles.Contains(pT)) affectedTiles.Add(pT);
            }

            Vector2Int origin = new Vector2Int(_viewBuilding.UnderlyingBuilding.x + 1, _viewBuilding.UnderlyingBuilding.z + 1);
            if (isLaserTurret) origin = new Vector2Int(_viewBuilding.UnderlyingBuilding.x, _viewBuilding.UnderlyingBuilding.z);
            // Tiles are sorted by distance so the last one gives the sweep length. An empty
            // riverbedTiles list (the bed blocked at its start) gives no sweep.
            affectedTiles.Sort((a, b) => Vector2Int.Distance(a, origin).CompareTo(Vector2Int.Distance(b, origin)));
            float maxDist = affectedTiles.Count > 0 ? Vector2Int.Distance(affectedTiles[affectedTiles.Count - 1], origin) : 0f;

            // Move drill bit!
            if (!isLaserTurret) DrillBit.SetActive(true);
            // For the laser, DrillBit stays inactive, but its transform is still moved each step
            // as the point that the impact, the turret head and the beam end follow.
            Vector3 prevPos = DrillBit.transform.position;

            int dist = isLaserTurret ? 1 : 2; // We're cheating a little here, we start past the edge of the excavator (the laser's 1x1 has its edge at 1)
            float tick = 0;
            yield return null; // Delay a little for dramatic flair

            // dist only steps along _facingVector, so tiles off that line are not visited. If the
            // farthest tile is 5 steps out, the drill visits dist 2 to 5 and the laser visits 1 to
            // 5.
            while (dist <= maxDist)
            {
                Vector2Int nextTilePos = origin + _facingVector * dist;
                GameplayTile gT = MapController.Instance.GetGameplayTile(nextTilePos.x, nextTilePos.y);
                Tile uT = MapController.Instance.MapState.GetTile(nextTilePos.x, nextTilePos.y);

                if (uT.type == Type.Fissure)
                {
                    // IT'S ALIIIVEEE!
                    ParticleEffectsHandler.Instance.PlayFissureEruptEffect(gT.transform.position);
                    // The eruption delay is (maxDist − dist) × 0.15 s: with maxDist 6, a fissure
                    // at dist 2 waits 0.6 s and one at 6 erupts at once.
                    CoroutineUtils.StartCoroutine(EruptFissure(gT, (maxDist - dist) * 0.15f));

                }

                // If the model tile's type already matches the view tile, the tile is synced and
                // unlocked; otherwise the view becomes DryRiverbed at the model tile's height.
                if (uT.type == gT.type)
                {
                    // Workaround for a weird bug or two.
                    MapSyncController.Instance.ManuallySyncTile(nextTilePos);
                    MapSyncController.Instance.UnlockTile(nextTilePos);
                }
                else
                {
                    gT.ChangeType(Type.DryRiverbed);
                    gT.ChangeHeight(uT.height);
                }

                Vector3 targetPos = MapController.Instance.GetGameplayTile(nextTilePos.x, nextTilePos.y).transform.position;

                tick = 0;
                // Each step lerps over 0.1 s, with tick × 10 mapping that to 0–1. The bit can stop
                // just short of targetPos, but prevPos becomes targetPos, so the next step starts
                // there.
                while (tick < 0.1f)
                {
                    DrillBit.transform.position = Vector3.Lerp(prevPos, targetPos, tick * 10f);
                    if (isLaserTurret)
                    {
                        LaserImpact.transform.position = DrillBit.transform.position;
                        LaserTurretHead.LookAt(DrillBit.transform);
                        LaserLine.SetPosition(1, LaserLine.transform.InverseTransformPoint(DrillBit.transform.position));
                    }

                    tick += Time.deltaTime;
                    yield return null;
                }
                prevPos = targetPos;

                Instantiate(TerrainDebris, targetPos, Quaternion.identity);
                dist++;


                yield return null;
            }

            if (isLaserTurret)
            {
                LaserTurretHead.localRotation = Quaternion.identity;
                LaserFlare.SetActive(false);
                LaserLine.gameObject.SetActive(false);
                var emission = LaserImpact.emission;
                emission.enabled = false;
            }
            if (!isLaserTurret) Framework.ScriptableObjectSingleton<AudioHolder>.Instance.drillBreakSound.Play();
            if (!isLaserTurret) DrillBit.SetActive(false);
        }
        #endregion

        /// <summary>
        /// Any rotation outside 0–3 gives a zero step, so every step would target the origin tile
        /// itself.
        /// </summary>
        private Vector2Int RotationToDirection(int rotation)
        {
            switch (rotation)
            {
                case 0:
                    // Right
                    return new Vector2Int(-1, 0);
                case 1:
                    // Up
                    return new Vector2Int(0, 1);
                case 2:
                    // Left
                    return new Vector2Int(1, 0);
                case 3:
                    // Down
                    return new Vector2Int(0, -1);
                default:
                    return Vector2Int.zero;
            }
        }

        /// <summary>
        /// Uses no state of this component; after the delay, the building on the tile's underlying
        /// model tile is replaced through a new BuildingAutomaticReplacer.
        /// </summary>
        private static IEnumerator EruptFissure(GameplayTile gT, float delay)
        {
            yield return new WaitForSeconds(delay);
            new BuildingAutomaticReplacer().ReplaceBuilding(gT.UnderlyingTile);
        }
    }
}
