/*
 * Sets the volume of ambient sound loops each frame from the map tiles around the point where a
 * ray through the cursor or screen centre meets the ground plane. Awake builds each ambience's
 * extra tile-type set. Start removes ambiences not listed for the current region and destroys
 * their audio objects. Update passes the ground point to AdjustAmbiences, which scores every
 * ambience from matching tiles in two circles, eases a short-lived boost keyed to lastTimePlaced,
 * and moves each audio source toward its share of the combined score. AdjustAmbiences reads
 * AdditionalTileTypesSet, so Awake has to run first.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Model;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using View.Handlers;
using Framework;
using Lib.InteractionModes;

namespace View.Audio
{
    /// <summary>
    /// Per-sound settings edited in the inspector; accumulatedEffect and boost are rewritten by
    /// AmbienceManager on every scoring pass.
    /// </summary>
    [System.Serializable]
    public class Ambience
    {
        public AudioSource audioSource;
        public float volumeM = 1;
        [FormerlySerializedAs("tileType")] public Type primaryTileType;
        public Type[] additionalTileTypes;
        public Region[] regions;
        /// <summary>
        /// AdjustAmbiences sets this to 0 at the start of each call, so the -60 starting value only
        /// lasts until the first pass.
        /// </summary>
        [HideInInspector] public float accumulatedEffect = -60;
        /// <summary>
        /// A Time.time value that the manager compares against to pick the boost target and how
        /// fast the volume eases; nothing in this file writes it.
        /// </summary>
        public float lastTimePlaced;
        public bool stopDuringClimateCondition;
        public bool playDuringClimateCondition;
        public string climateCondition;
        [HideInInspector] public float boost;
        /// <summary>
        /// Built in Awake from additionalTileTypes; the outer-circle scoring looks tile types up
        /// here.
        /// </summary>
        public HashSet<Type> AdditionalTileTypesSet;
    }
    
    public class AmbienceManager : MonoSingleton<AmbienceManager>
    {
        public Ambience[] ambiences;
        private Vector2Int _prevCoords = Vector2Int.zero;

        public override void Awake()
        {
            base.Awake();
            foreach (var ambience in ambiences)
            {
                // additionalTileTypes must not be null here, because the HashSet constructor
                // throws on a null collection.
                ambience.AdditionalTileTypesSet = new HashSet<Type>(ambience.additionalTileTypes);
            }
        }

        private void Start()
        {
            // Ambiences for other regions are gathered in this pass with their audio objects
            // destroyed at once, then removed from the array in a second pass.
            var list = new List<Ambience>();
            foreach (var ambience in ambiences)
            {
                if (!ambience.regions.Contains(GameController.Instance.Region))
                {
                    list.Add(ambience);
                    Destroy(ambience.audioSource.gameObject);
                }
            }

            foreach (var ambience in list)
            {
                // ambiences is reassigned once for each entry removed.
                ambiences = ambiences.Remove(ambience).ToArray();
            }
        }

        private void Update()
        {
            // Scoring stops during cutscenes, so volumes hold whatever value they last had.
            if (GameController.Instance.CurrentInteractionMode is CutsceneInteractionMode)
            {
                return;
            }
            
            var ray = Camera.main.ScreenPointToRay(ControlsHandler.Instance.GetMousePositionOrScreenCenter());
            if (ray.IntersectsPlane(new Plane(Vector3.up, Vector3.zero), out var point))
            {
                // Rounding the hit point gives tile coordinates; for example, a hit at (3.6, 0,
                // -1.2) becomes (4, -1).
                var intPoint = new Vector2Int(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.z));
                AdjustAmbiences(intPoint, 6);
            }
        }

        private void AdjustAmbiences(Vector2Int point, int range)
        {
            for (int i = 0; i < ambiences.Length; i++)
            {
                // Scores are not carried over between frames; each frame starts every ambience at
                // 0.
                ambiences[i].accumulatedEffect = 0;
            }

            var mapController = MapController.Instance;
            var centerTile = mapController.GetGameplayTile(point.x, point.y);
            // With no tile under the point, the method returns before the boost and volume steps,
            // so every audio source keeps its current volume.
            if (!centerTile)
            {
                return;
            }
            
            var outerArea = CartesianUtils.GetFilledCircle(range, point);
            foreach (var coordinate in outerArea)
            {
                var tile = mapController.GetGameplayTile(coordinate.x, coordinate.y);
                // Wasteland and Soil are skipped in the outer circle; they only score in the inner
                // circle below.
                if (!tile || tile.type is Type.Wasteland or Type.Soil)
                {
                    continue;
                }
                
                var distance = (tile.transform.position - centerTile.transform.position).magnitude;
                
                for (int i = 0; i < ambiences.Length; i++)
                {
                    // A tile counts for an ambience when its type is the primary type or is in the
                    // extra set.
                    if(ambiences[i].primaryTileType != tile.type && !ambiences[i].AdditionalTileTypesSet.Contains(tile.type))
                    {
                        continue;
                    }
                    var atClimateCondition = false;
                    if (!string.IsNullOrEmpty(ambiences[i].climateCondition))
                    {
                        // The condition counts as active when its name is among the climate
                        // blackboard's paid-out thresholds.
                        atClimateCondition = GameController.Instance.GameState.climateState.ClimateBlackboard.paidOutThresholds.Contains(ambiences[i].climateCondition);
                    }
                    // With only the stop flag set, the ambience scores nothing while the condition
                    // is active. With the play flag set, whether or not stop is also set, it
                    // scores only while the condition is active. With neither flag set, it always
                    // scores.
                    if (!(ambiences[i].stopDuringClimateCondition && !ambiences[i].playDuringClimateCondition && atClimateCondition))
                    {
                        if (ambiences[i].playDuringClimateCondition && atClimateCondition || !ambiences[i].playDuringClimateCondition)
                        {
                            // Each matching tile adds 0.7 plus up to 2 for closeness. With range
                            // 6, a tile at distance 0 adds 2.7, one at distance 3 adds 1.7, and
                            // one at distance 6 adds 0.7.
                            ambiences[i].accumulatedEffect += 0.7f + (range - distance) / range * 2;
                        }
                    }
                    
                }
            }

            // The inner circle has half the radius, rounded; for range 6 that is 3.
            var shorterRange = Mathf.RoundToInt(0.5f * range);
            var innerArea = CartesianUtils.GetFilledCircle(shorterRange, point);
            foreach (var coordinate in innerArea)
            {
                var tile = mapController.GetGameplayTile(coordinate.x, coordinate.y);
                if (!tile)
                {
                    continue;
                }

                for (int i = 0; i < ambiences.Length; i++)
                {
                    if(ambiences[i].primaryTileType != tile.type)
                    {
                        continue;
                    }
                    
                    // Only primary-type Wasteland or Soil tiles score in the inner circle, and
                    // each adds a flat 1 with no distance falloff.
                    if (tile.type == Type.Wasteland || tile.type == Type.Soil)
                    {
                        ambiences[i].accumulatedEffect += 1;
                    }
                }
            }

            for (int i = 0; i < ambiences.Length; i++)
            {
                // Boost target depends on time since placement: 0.6 under 0.5 s, eased at rate 4;
                // 0.3 under 0.9 s; 0.1 under 1.4 s; 0 afterwards, the last three eased at rate 1.
                // Lerp with deltaTime times a rate gives a frame-rate dependent exponential ease.
                if (Time.time - ambiences[i].lastTimePlaced < 0.5f)
                {
                    ambiences[i].boost = Mathf.Lerp(ambiences[i].boost, 0.6f, Time.deltaTime * 4f);
                }
                else if (Time.time - ambiences[i].lastTimePlaced < 0.9f)
                {
                    ambiences[i].boost = Mathf.Lerp(ambiences[i].boost, 0.3f, Time.deltaTime * 1f);
                }
                else if (Time.time - ambiences[i].lastTimePlaced < 1.4f)
                {
                    ambiences[i].boost = Mathf.Lerp(ambiences[i].boost, 0.1f, Time.deltaTime * 1f);
                }
                else
                {
                    ambiences[i].boost = Mathf.Lerp(ambiences[i].boost, 0, Time.deltaTime * 1f);
                }
            }

            // Starting at 1 keeps the divisor below from being zero; it is also clamped to the
            // range 1 to 1000.
            var totalEffect = 1f;
            for (int i = 0; i < ambiences.Length; i++)
            {
                totalEffect += ambiences[i].accumulatedEffect;
            }
            
            for (int i = 0; i < ambiences.Length; i++)
            {

                // Worked case: two ambiences scoring 9 and 0 with boost 0 and volumeM 1 give
                // totalEffect 10, so the first targets 0.86 * 0.9 = 0.774 and the second 0. Boost
                // adds volumeM * boost / 2 and also scales the share term by (1 + boost).
                var volume = Mathf.Clamp01((ambiences[i].boost * ambiences[i].volumeM) / 2f +
                                           0.86f * (ambiences[i].accumulatedEffect / Mathf.Clamp(totalEffect, 1, 1000)) *
                                           (ambiences[i].volumeM * (1 + ambiences[i].boost)));

                // For 2 s after placement the volume follows its target at rate 1. After that it
                // rises at rate 0.25 and falls at rate 0.5.
                if (Time.time - ambiences[i].lastTimePlaced < 2f)
                {
                    ambiences[i].audioSource.volume = Mathf.Lerp(ambiences[i].audioSource.volume, volume, Time.deltaTime * 1);
                }
                else if (volume > ambiences[i].audioSource.volume)
                {
                    ambiences[i].audioSource.volume = Mathf.Lerp(ambiences[i].audioSource.volume, volume, Time.deltaTime * 0.25f);
                }
                else if (ambiences[i].accumulatedEffect <= 2)
                {
                    ambiences[i].audioSource.volume = Mathf.Lerp(ambiences[i].audioSource.volume, volume, Time.deltaTime * 0.5f);
                }
                else
                {
                    ambiences[i].audioSource.volume = Mathf.Lerp(ambiences[i].audioSource.volume, volume, Time.deltaTime * 0.5f);
                }
            }
        }
    }
}
