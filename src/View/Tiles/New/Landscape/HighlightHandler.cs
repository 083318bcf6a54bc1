/*
 * Draws tile highlights as pooled mesh pieces, one per distinct corner vertex and surface height
 * band, and clears them group by group. HighlightTiles first buckets the tiles by quantized
 * surface height and collects vertex and band pairs. For each pair it gets a prefab and yaw from
 * HighlightTileHolder, takes an instance from HighlightPoolHandler, and tints it through a
 * MaterialPropertyBlock. The colour chooses a parent transform, and each parent is a group that
 * one Clear method returns to the pool as a whole. Non-persistent building-allowed and max-range
 * pieces are also cached, so repeat calls skip pieces already drawn until
 * ClearTileHighlightsInclCache.
 */
namespace View.Tiles.New.Landscape
{
    using System.Collections.Generic;
    using Config;
    using Controller;
    using Controller.Map;
    using Framework;
    using Gameplay;
    using View.Tiles.Landscape;
    using Sirenix.Serialization;
    using UnityEngine;
    using UnityEngine.Serialization;
    using Utils;
    using View.Handlers;
    using static Config.GameConstants;
    using static TMPro.TMPro_ExtensionMethods;

    public class HighlightHandler : MonoSingleton<HighlightHandler>
    {
        // store all cached highlights in a dictionary of vert position & height
        [OdinSerialize] private Dictionary<HighlightKey, GameObject> cachedHighlights;

        [SerializeField] private Transform cachedParent;
        [SerializeField] private Transform nonCachedParent;
        [SerializeField] private Transform tutorialParent;
        [SerializeField] private Transform warningParent;
        [SerializeField] private Transform persistentHighlightParent;
        [SerializeField] private Transform abilityTargetParent;
        [SerializeField] private Transform abilityAreaParent;
        [FormerlySerializedAs("maintainedAreaParent"), SerializeField] private Transform animalAreaParent;

        /// <summary>
        /// Height bands per world unit; tiles whose surfaces round to the same band share one
        /// outline, and the reduced value merges more heights together.
        /// </summary>
        [SerializeField] private int heightGranularityDefault = 5;
        [SerializeField] private int heightGranularityReduced = 2;

        /// <summary>
        /// Property IDs are looked up once and reused for every highlight's tint and
        /// _BehindStrength value.
        /// </summary>
        private static readonly int TintColor = Shader.PropertyToID("_TintColor");
        private static readonly int BehindStrength = Shader.PropertyToID("_BehindStrength");


        /// <summary>
        /// Cache key; two draws match only when vertex position, height band and colour are all
        /// exactly equal.
        /// </summary>
        [System.Serializable]
        private struct HighlightKey
        {
            public Vector3 pos;
            public int h;
            public Color color;

            public HighlightKey(Vector3 pos, int h, Color color)
            {
                this.pos = pos;
                this.h = h;
                this.color = color;
            }

            public bool Equals(HighlightKey other)
            {
                return pos.Equals(other.pos) && h == other.h && color == other.color;
            }

            public override bool Equals(object obj)
            {
                return obj is HighlightKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                // Multiply-by-397 and xor mixing; unchecked lets the multiplication wrap instead
                // of throwing in a checked build.
                unchecked
                {
                    var hashCode = pos.GetHashCode();
                    hashCode = (hashCode * 397) ^ h;
                    hashCode = (hashCode * 397) ^ color.ToInt();
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// The set of these pairs is what HighlightTiles draws, so a vertex shared by several tiles
        /// in one band is drawn once, while a vertex used by tiles in two bands is drawn in each.
        /// </summary>
        [System.Serializable]
        private struct VertHeightPair
        {
            public Vert vert;
            public int height;

            public bool Equals(VertHeightPair other)
            {
                return Equals(vert, other.vert) && Mathf.Approximately(height, other.height);
            }

            public override bool Equals(object obj)
            {
                return obj is VertHeightPair pair && Equals(pair);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // A null vertex hashes as 0.
                    return ((vert != null ? vert.GetHashCode() : 0) * 397) ^ height;
                }
            }
        }

        // k1: height int, v1: HashSet<Cell>
        // cellsAtHeightDict {
        // 5: [Cell, Cell, Cell],
        // 6: [Cell, Cell, Cell, Cell]
        // }

        private Dictionary<int, HashSet<Cell>> _heightCellSets;
        /// <summary>
        /// Both fields are rebuilt by every PopulateSets call and read straight after by
        /// HighlightTiles, so they only describe the latest request.
        /// </summary>
        private HashSet<VertHeightPair> _vertHeightPairs;

        /// <summary>
        /// Replaces both sets, putting each tile's cell into the bucket for its band and pairing
        /// each of its corner vertices with that band; an empty tile set leaves both empty, so
        /// nothing is drawn.
        /// </summary>
        private void PopulateSets(HashSet<GameplayTile> highlightedTiles, int granularity)
        {
            _heightCellSets = new Dictionary<int, HashSet<Cell>>();
            _vertHeightPairs = new HashSet<VertHeightPair>();
            foreach (var tile in highlightedTiles)
            {
                // E.g. surface y 1.2 gives band 6 at granularity 5 but band 2 at granularity 2,
                // which is later drawn at 1.0 instead of 1.2.
                var height = Mathf.RoundToInt(tile.GetSurfacePosition().y * granularity);

                if (!_heightCellSets.ContainsKey(height))
                {
                    _heightCellSets[height] = new HashSet<Cell>();
                }

                _heightCellSets[height].Add(tile.Cell);

                foreach (var vert in tile.Cell.cornerVerts.Values)
                {
                    var pair = new VertHeightPair
                    {
                        vert = vert,
                        height = height
                    };

                    _vertHeightPairs.Add(pair);
                }
            }
        }

        /// <summary>
        /// Draws one piece per distinct vertex and band of the given tiles. The force flags and
        /// strength only decide how strongly a piece shows through, via ShouldDrawOver.
        /// </summary>
        public void HighlightTiles(Color colour, HashSet<GameplayTile> tiles,
            bool shouldPersist = false,
            bool forceDrawAllowedOver = false,
            bool forceDrawAffectedOver = false, bool reducedGranularity = false,
            float forceDrawOverStrength = 1.0f)
        {
            // Created lazily because ClearTileHighlightsInclCache sets the cache to null.
            this.cachedHighlights ??= new Dictionary<HighlightKey, GameObject>();

            var granularity =
                reducedGranularity ? this.heightGranularityReduced : this.heightGranularityDefault;

            // Must run first; it fills the two fields this loop reads.
            PopulateSets(tiles, granularity);

            foreach (var pair in _vertHeightPairs)
            {
                // The bucket always exists, since PopulateSets created one for every band it
                // paired with a vertex.
                var matchingCellsAtHeight = _heightCellSets[pair.height];
                var vert = pair.vert;

                // The colour is part of the key, so the same area drawn in another colour is not
                // treated as already drawn.
                var cachedKey = new HighlightKey
                    { pos = vert.position, h = pair.height, color = colour };

                if (this.cachedHighlights.ContainsKey(cachedKey))
                    continue;

                // While a tutorial runs, vertices with x or z at or beyond (MapSize - 2) / 2 are
                // skipped; e.g. if MapSize were 20 that is any vertex at 9 or more on either axis.
                if (MonoSingleton<TutorialController>.Instance
                    && MonoSingleton<TutorialController>.Instance.TutorialInProgress
                    && (vert.position.x >= (MapSize - 2) / 2f
                        || vert.position.z >= (MapSize - 2) / 2f))
                {
                    continue;
                }

                // Shape and yaw come from the vertex and only the cells in this band, so the
                // outline follows same-height neighbours only.
                var highlightResult = ScriptableObjectSingleton<HighlightTileHolder>.Instance
                    .GetHighlightMeshPrefab(vert, matchingCellsAtHeight);

                // Lifts the piece above its band height; e.g. band 6 at granularity 5 is placed at
                // y 1.25.
                const float yOffset = 0.05f;
                // Persistent pieces share one parent whatever their colour, so only the
                // ClearPersistentHighlights methods remove them.
                var parent = shouldPersist
                    ? this.persistentHighlightParent
                    : GetParentForColour(colour);

                var highlight = MonoSingleton<HighlightPoolHandler>.Instance.GetPooledInstance(
                    highlightResult.result,
                    vert.position.WithY(((float)pair.height / granularity) + yOffset),
                    Quaternion.Euler(0, highlightResult.rotation, 0),
                    parent);

                // Only building-allowed and building-ability pieces keep their collider; every
                // other colour turns it off.
                if (colour.Compare(MonoSingleton<ColorHandler>.Instance.buildingAllowedColor) ||
                    colour.Compare(MonoSingleton<ColorHandler>.Instance.buildingAbilityColor))
                {
                }
                else
                {
                    highlight.GetComponent<HighlightMesh>().DisableCollider();
                }


                // Runs after placement, since the probe casts from the piece's current position.
                var tileBelow = highlight.GetComponent<HighlightMesh>()
                    .GetGameplayTileBelowHighlight();

                var renderer = highlight.GetComponent<Renderer>();
                // A per-renderer block tints this piece without changing the shared material.
                var propertyBlock = new MaterialPropertyBlock();

                // Strength is zero unless ShouldDrawOver accepts this colour over the tile below.
                var strength = ShouldDrawOver(colour, tileBelow,
                    forceDrawAllowedOver, forceDrawAffectedOver)
                    ? forceDrawOverStrength
                    : 0.0f;

                propertyBlock.SetColor(TintColor, colour);
                propertyBlock.SetFloat(BehindStrength, strength);

                // Each shape gets its own horizontal texture offset; a shape not listed leaves
                // _UOffset unset on this fresh block.
                switch (highlight.GetComponent<HighlightShapeComponent>().highlightShape)
                {
                    case HighlightShapeComponent.HighlightShape.Concave:
                        propertyBlock.SetFloat("_UOffset", 0.25f);
                        break;

                    case HighlightShapeComponent.HighlightShape.Convex:
                        propertyBlock.SetFloat("_UOffset", 0.0f);
                        break;

                    case HighlightShapeComponent.HighlightShape.Cross:
                        propertyBlock.SetFloat("_UOffset", 0.5625f);
                        break;

                    case HighlightShapeComponent.HighlightShape.Square:
                        propertyBlock.SetFloat("_UOffset", 0.8125f);
                        break;

                    case HighlightShapeComponent.HighlightShape.Straight:
                        propertyBlock.SetFloat("_UOffset", 0.4375f);
                        break;
                }

                renderer.SetPropertyBlock(propertyBlock);

                // Persistent pieces are never cached, so repeat persistent calls draw again.
                if (!shouldPersist)
                {
                    if (colour.Compare(MonoSingleton<ColorHandler>.Instance.buildingAllowedColor) ||
                        colour.Compare(MonoSingleton<ColorHandler>.Instance.buildingAllowedMaxRangeColor))
                    {
                        this.cachedHighlights.Add(cachedKey, highlight);
                    }
                }
            }
        }

        // Building ability highlights over Fynbos / Tundra
        // Building affected highlights over rock / greenery
        private bool ShouldDrawOver(Color c, GameplayTile tileBelow,
            bool forceDrawAllowedOver,
            bool forceDrawAffectedOver)
        {
            // building allowed should be drawn over rock/Greenery
            if (forceDrawAllowedOver
                && c.Compare(MonoSingleton<ColorHandler>.Instance.buildingAllowedColor))
            {
                return true;
            }

            // building affected should be drawn over fynbos/tundra
            if (forceDrawAffectedOver &&
                c.Compare(MonoSingleton<ColorHandler>.Instance.buildingAffectedColor))
            {
                return true;
            }

            // Animal group pieces show through whatever lies below, even where the probe found no
            // tile.
            if (c.Compare(MonoSingleton<ColorHandler>.Instance.animalGroupColor))
            {
                return true;
            }

            // With no tile found below, only the forced and animal checks above can return true.
            if (tileBelow)
            {
                // The switches run in turn, so Rock is tested twice; each case returns true only
                // for its own colour and otherwise falls through to the next check.
                switch (tileBelow.type)
                {
                    // building allowed should be drawn over rock/lichen
                    case Model.Type.Rock:
                    case Model.Type.Lichen:
                    case Model.Type.OceanRock:
                    case Model.Type.MonorailPylon:
                    case Model.Type.StandaloneRecyclingBeacon:
                    {
                        if (c.Compare(
                            MonoSingleton<ColorHandler>.Instance.buildingAllowedColor))
                        {
                            return true;
                        }

                        break;
                    }
                }

                switch (tileBelow.type)
                {
                    // building affected should be drawn over rock/greenery
                    case Model.Type.Greenery:
                    case Model.Type.Rock:
                    {
                        if (c.Compare(
                            MonoSingleton<ColorHandler>.Instance.buildingAffectedColor))
                        {
                            return true;
                        }

                        break;
                    }
                }

                switch (tileBelow.type)
                {
                    // building ability should be drawn over fynbos/tundra
                    case Model.Type.Fynbos:
                    case Model.Type.Tundra:
                    {
                        if (c.Compare(MonoSingleton<ColorHandler>.Instance.buildingAbilityColor))
                        {
                            return true;
                        }

                        break;
                    }
                }

                // Ability target colours show through over any found tile, but not where the probe
                // hit nothing.
                if (c.Compare(MonoSingleton<ColorHandler>.Instance.abilityTargetValidColor) ||
                    c.Compare(MonoSingleton<ColorHandler>.Instance.abilityTargetInvalidColor))
                {
                    return true;
                }
            }


            return false;
        }

        public void ClearWarningTiles()
        {
            ReturnChildrenOfTransformToPool(this.warningParent);
        }

        public void ClearNonCachedTileHighlights()
        {
            ReturnChildrenOfTransformToPool(this.nonCachedParent);
        }

        /// <summary>
        /// Drops the cache and empties the cached, ability-area, non-cached and ability-target
        /// groups; tutorial, warning, persistent and animal groups are left in place.
        /// </summary>
        public void ClearTileHighlightsInclCache()
        {
            this.cachedHighlights = null;
            ReturnChildrenOfTransformToPool(this.cachedParent);
            ClearBuildingAbilityHighlights();
            ClearNonCachedTileHighlights();
            ClearAbilityTargetHighlights();
        }

        public void ClearTutorialHighlights()
        {
            ReturnChildrenOfTransformToPool(this.tutorialParent);
        }

        public void ClearPersistentHighlights()
        {
            ReturnChildrenOfTransformToPool(this.persistentHighlightParent);
        }

        public void ClearAbilityTargetHighlights()
        {
            ReturnChildrenOfTransformToPool(this.abilityTargetParent);
        }

        public void ClearBuildingAbilityHighlights()
        {
            ReturnChildrenOfTransformToPool(this.abilityAreaParent);
        }

        public void ClearAnimalHighlights()
        {
            ReturnChildrenOfTransformToPool(this.animalAreaParent);
        }

        /// <summary>
        /// Returns only persistent pieces whose probe finds one of the given tiles.
        /// </summary>
        public void ClearPersistentHighlights(HashSet<GameplayTile> highlightedTiles)
        {
            // Collected first so the pool returns happen after the parent's children have been
            // enumerated.
            var persistentHighlightsToBeRemoved = new List<GameObject>();

            foreach (Transform highlightTransform in this.persistentHighlightParent)
            {
                var tileBelow = highlightTransform.GetComponent<HighlightMesh>()
                    .GetGameplayTileBelowHighlight();

                foreach (var tileToBeRemoved in highlightedTiles)
                {
                    if (tileBelow == tileToBeRemoved)
                    {
                        persistentHighlightsToBeRemoved.Add(highlightTransform.gameObject);
                        break;
                    }
                }
            }

            foreach (var t in persistentHighlightsToBeRemoved)
            {
                MonoSingleton<HighlightPoolHandler>.Instance.ReturnPooledInstance(t);
            }
        }

        /// <summary>
        /// Copies the children to a list first, so the pool calls run only after enumeration of the
        /// transform has finished.
        /// </summary>
        private void ReturnChildrenOfTransformToPool(Transform parent)
        {
            var children = new List<GameObject>();

            foreach (Transform child in parent)
            {
                children.Add(child.gameObject);
            }

            foreach (var child in children)
            {
                MonoSingleton<HighlightPoolHandler>.Instance
                    .ReturnPooledInstance(child);
            }
        }

        /// <summary>
        /// For each footprint cell, returns tutorial pieces whose world x and z lie strictly inside
        /// a square of half-width 3 around it; e.g. a 2 by 2 footprint at x 10, z 4 clears x
        /// between 7 and 14 and z between 1 and 8, bounds excluded.
        /// </summary>
        public void ClearTutorialHighlightAt(Model.Buildings.Building building)
        {
            var radius = 3;

            for (var x = 0; x < building.Footprint.x; x++)
            {
                for (var z = 0; z < building.Footprint.y; z++)
                {
                    var minX = building.x + x - radius;
                    var maxX = building.x + x + radius;
                    var minZ = building.z + z - radius;
                    var maxZ = building.z + z + radius;

                    var childrenInBounds = new List<GameObject>();

                    foreach (Transform child in this.tutorialParent)
                    {
                        var childPosition = child.position;
                        if ((childPosition.x > minX) &&
                            (childPosition.x < maxX) &&
                            (childPosition.z > minZ) &&
                            (childPosition.z < maxZ))
                        {
                            childrenInBounds.Add(child.gameObject);
                        }
                    }

                    foreach (var childGO in childrenInBounds)
                    {
                        MonoSingleton<HighlightPoolHandler>.Instance.ReturnPooledInstance(
                            childGO);
                    }
                }
            }
        }

        /// <summary>
        /// Maps colour to group: allowed and max-range go to the cached group, ability to ability
        /// area, valid and invalid target to ability target, animal group to animal area, tutorial
        /// to tutorial, anything else to non-cached. Checks run in this order, so if two
        /// ColorHandler colours were equal the earlier one wins.
        /// </summary>
        private Transform GetParentForColour(Color color)
        {
            if (color.Compare(MonoSingleton<ColorHandler>.Instance.buildingAllowedColor)
                || color.Compare(MonoSingleton<ColorHandler>.Instance.buildingAllowedMaxRangeColor))
            {
                return this.cachedParent;
            }

            if (color.Compare(MonoSingleton<ColorHandler>.Instance.buildingAbilityColor))
            {
                return this.abilityAreaParent;
            }

            if (color.Compare(MonoSingleton<ColorHandler>.Instance.abilityTargetValidColor) ||
                color.Compare(MonoSingleton<ColorHandler>.Instance.abilityTargetInvalidColor))
            {
                return this.abilityTargetParent;
            }

            if (color.Compare(MonoSingleton<ColorHandler>.Instance.animalGroupColor))
            {
                return this.animalAreaParent;
            }

            if (color.Compare(MonoSingleton<ColorHandler>.Instance.buildingTutorialColor))
            {
                return this.tutorialParent;
            }

            return this.nonCachedParent;
        }
    }
}
