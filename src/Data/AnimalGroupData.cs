/*
 * Configures one animal group type and evaluates its needs against the map. Needs are split into
 * territory-based and non-territory lists on first access and cached, and the spawning checks walk
 * these lists. CalculateNeedsAndHappiness scores every need over a territory, takes the worst need
 * state as the group's state, and maps it into the happiness ranges set by happiness. DoFloodFill
 * grows a territory outward from a start tile using the territory rules. The cached arrays and set
 * are not serialized and are built lazily from needs, so changing needs after first use does not
 * update them.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Framework;
using Global;
using Model;
using Model.State;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;

namespace Data
{
    [CreateAssetMenu(fileName = "New Animal Group Data", menuName = "Terra Nil/Animals/New Animal Group Data")]
    public class AnimalGroupData : SerializedScriptableObject
    {
        public AnimalType type;

        public AnimalCategory category;

        public AnimalTerritoryData territory;

        public bool allowIdealLocationSpawning = false;

        public float despawnTime = 60f;
        public float minTimeBetweenSpawns = 20f;

        public float happinessUpdateSpeed = 0.01f;

        public int individualCountMin = 1;
        public int individualCountMax = 5;

        public AnimalNeed[] needs;

        [OdinSerialize]
        public AnimalInvisibleSpawningNeed[] invisibleSpawningNeeds;

        public AnimalHappinessData happiness;

        public AnimalTileConversionData[] idealConversionInTerritory;
        public AnimalTileConversionData[] idealConversionInNeighbours;

        /// <summary>
        /// Starts null because it is not serialized, and is filled from needs on the first read of
        /// NonTerritoryBasedNeeds.
        /// </summary>
        [System.NonSerialized] AnimalNeed[] _nonTerritoryBasedNeeds;

        public AnimalNeed[] NonTerritoryBasedNeeds => _nonTerritoryBasedNeeds ?? (_nonTerritoryBasedNeeds =
            needs.Where(need => !need.CaresAboutTerritory()).ToArray());

        [System.NonSerialized] AnimalNeed[] _territoryBasedNeeds;

        public AnimalNeed[] TerritoryBasedNeeds => _territoryBasedNeeds ?? (_territoryBasedNeeds =
            needs.Where(need => need.CaresAboutTerritory()).ToArray());

        /// <summary>
        /// Union of tileTypes over territory-based needs with tile requirements, built once on the
        /// first IsTerritoryTypeForNeed call.
        /// </summary>
        [System.NonSerialized] HashSet<Type> _territoryTypesForNeeds;

        /// <summary>
        /// Needs without tile requirements, or with null or empty tileTypes, add no types, so they
        /// never make this return true.
        /// </summary>
        public bool IsTerritoryTypeForNeed(Type type)
        {
            if (_territoryTypesForNeeds == null)
            {
                _territoryTypesForNeeds = new HashSet<Type>();

                foreach (var territoryBasedNeed in TerritoryBasedNeeds)
                {
                    if (territoryBasedNeed.hasTileRequirements &&
                        territoryBasedNeed.tileTypes != null
                        && territoryBasedNeed.tileTypes.Length > 0)
                    {
                        _territoryTypesForNeeds.AddRange(territoryBasedNeed.tileTypes);
                    }
                }
            }

            return _territoryTypesForNeeds.Contains(type);
        }

        /// <summary>
        /// Returns false at the first need with a positive spawningFactor whose state, after
        /// AdjustStateForSpawning, is below Adequate; needs with spawningFactor 0 or less are
        /// skipped, so an empty list returns true.
        /// </summary>
        public bool AreTerritoryBasedNeedsMetForSpawning(HashSet<Tile> sampleTerritory)
        {
            foreach (var territoryBasedNeed in TerritoryBasedNeeds)
            {
                if (territoryBasedNeed.spawningFactor <= 0) continue;

                var value = territoryBasedNeed.CalculateNeedValue(this, sampleTerritory);
                var state = territoryBasedNeed.GetStateForValueWithGranularity(value, out var granularity);
                territoryBasedNeed.AdjustStateForSpawning(type, ref state, ref granularity);

                if (!state.IsAdequateOrBetter())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as AreTerritoryBasedNeedsMetForSpawning for needs that ignore territory, which
        /// is why no territory is passed to CalculateNeedValue.
        /// </summary>
        public bool AreNonTerritoryNeedsMetForSpawning()
        {
            foreach (var nttNeed in NonTerritoryBasedNeeds)
            {
                if (nttNeed.spawningFactor <= 0) continue;

                var value = nttNeed.CalculateNeedValue(this, null);

                var state = nttNeed.GetStateForValueWithGranularity(value, out var granularity);
                nttNeed.AdjustStateForSpawning(type, ref state, ref granularity);

                if (!state.IsAdequateOrBetter())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills needValues with each need's value, creating the dictionary if null and clearing
        /// old entries first. With forSpawning, needs with spawningFactor 0 or less are skipped and
        /// states get AdjustStateForSpawning, matching the spawning checks.
        /// </summary>
        public float CalculateNeedsAndHappiness(HashSet<Tile> territory, Dictionary<AnimalNeed, float> needValues,
            out AnimalNeed.State happinessState, bool forSpawning = false)
        {
            needValues ??= new Dictionary<AnimalNeed, float>();
            needValues.Clear();
            AnimalNeed.State? worstState = null;

            foreach (var need in needs)
            {
                if (forSpawning && need.spawningFactor <= 0) continue;

                var value = need.CalculateNeedValue(this, territory);
                needValues[need] = value;

                var state = need.GetStateForValueWithGranularity(value, out var granularity);
                if (forSpawning)
                {
                    need.AdjustStateForSpawning(type, ref state, ref granularity);
                }

                // Nullable so the first scored need always sets it; a smaller enum value counts as
                // the worse state.
                if (worstState == null || worstState > state)
                {
                    worstState = state;
                }
            }

            if (worstState != null)
            {
                happinessState = worstState.Value;

                // Second pass measures how far the group sits inside the worst state: each need
                // above it adds 1 and each need at it adds its granularity.
                var total = 0f;

                foreach (var need in needs)
                {
                    if (forSpawning && need.spawningFactor <= 0) continue;

                    var state = need.GetStateForValueWithGranularity(needValues[need], out var granularity);
                    if (forSpawning)
                    {
                        need.AdjustStateForSpawning(type, ref state, ref granularity);
                    }

                    if (worstState.Value < state)
                    {
                        total += 1f;
                    }
                    else if (worstState.Value == state)
                    {
                        total += granularity;
                    }
                }

                // The offsets keep the denominator above zero, and it counts all needs, including
                // ones skipped for spawning. E.g. 3 needs, one above the worst and two at it with
                // granularity 0.5: total 2, actual 2.1/3.2 ≈ 0.656.
                var actual = (0.1f + total) / (0.2f + needs.Length);

                // Poor scales actual by adequate, Adequate places it between adequate and ideal,
                // and Ideal is always full happiness; e.g. Adequate with actual 0.5, adequate 0.3
                // and ideal 0.75 gives 0.3 + 0.5 × 0.45 = 0.525.
                switch (worstState.Value)
                {
                    case AnimalNeed.State.Poor:
                        return actual * happiness.adequate;
                    case AnimalNeed.State.Adequate:
                        return happiness.adequate + actual * (happiness.ideal - happiness.adequate);
                    case AnimalNeed.State.Ideal:
                        return 1f;
                    default:
                        throw new System.Exception($"Unsupported state {worstState.Value}");
                }
            }

            // Reached when no need was scored (needs empty, or all skipped for spawning): spawning
            // treats this as Adequate, otherwise the group is Poor with zero happiness.
            if (forSpawning)
            {
                happinessState = AnimalNeed.State.Adequate;
                return happiness.adequate;
            }

            happinessState = AnimalNeed.State.Poor;
            return 0f;
        }

        /// <summary>
        /// Breadth-first growth from start, one ring of tiles per loop; limit 0 means no cap, and
        /// except is passed to the check for other groups of this type nearby.
        /// </summary>
        public HashSet<Tile> DoFloodFill(Tile start, int limit = 0, AnimalGroup except = null)
        {
            var visitedTiles = new HashSet<Tile>();
            var frontier = new HashSet<Tile>();
            var animalState = MonoSingleton<CampaignStateManager>.Instance.GameState.animalState;
            frontier.Add(start);

            while (frontier.Count > 0)
            {
                // Snapshot of the current ring so the next ring can be gathered into a fresh set.
                var currentFrontier = new List<Tile>(frontier);
                frontier = new HashSet<Tile>();

                foreach (var current in currentFrontier)
                {
                    // A tile joins visitedTiles before its expandability is checked, so
                    // non-expandable tiles are still in the result but never spread further.
                    if (current is null || visitedTiles.Contains(current)) continue;

                    visitedTiles.Add(current);

                    if (!territory.IsExpandableFrom(current.type)) continue; // We are expandable.

                    foreach (var neighbour in current.Get4Neighbours())
                    {
                        // Only this ring's frontier is checked here; tiles already visited are
                        // filtered when the next ring is processed.
                        if (frontier.Contains(neighbour)) continue; // Already visited.

                        // The safety, nearby-group and sonic-pulse checks test current rather than
                        // neighbour, so any one of them stops current from spreading at all.
                        if (current.IsUnsafeForAnimals) continue; // We are not a safe tile.

                        if (!territory.CanExpandWithHeightChange(current, neighbour)) continue; // Tile transfer ok.

                        if (neighbour.HeightForAnimals < territory.ExpandHeightBottom ||
                            neighbour.HeightForAnimals > territory.ExpandHeightTop)
                        {
                            continue; // Wrong height
                        }

                        if (!territory.IsExpandableFromTo(current.type, neighbour.type)) continue; // ExpandToType

                        if (current.HasAnimalGroupsOfTypeInRange(type, except)) continue;

                        if (animalState.IsTileSonicPulsed(current)) continue; // Cannot be on tile with active sonic pulse

                        frontier.Add(neighbour);
                    }
                }

                // The limit is checked only after a whole ring, so the result can exceed it; e.g.
                // with limit 10 and 9 tiles visited, the next full ring is still added.
                if (limit > 0 && visitedTiles.Count >= limit)
                {
                    break;
                }
            }

            return visitedTiles;
        }
    }
}
