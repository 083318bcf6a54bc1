/*
 * Stores per-map random seeds and the map size, and derives from them lazily cached sets of tile
 * coordinates where trees, ice, kelp, snow and ocean-current changes may occur. Only the seeds,
 * size and the ideal-vegetation list are serialized. Each set is built on first access, kept for
 * the object's life, and rebuilt from the seeds after a load or GetCopy. Tree positions come from
 * Poisson-disc sampling, as do ice positions on the PolarFjord mission; the others threshold
 * Perlin noise read at a seeded offset. The Can* and ShouldChange* checks combine set membership
 * with region and climate blackboard flags read through GameController.
 */
using System;
using System.Collections.Generic;
using Controller;
using Data;
using Framework;
using UnityEngine;
using Utils;
using View.Handlers;

namespace Model.State {
    
    [Serializable]
    public class ClimateMapDataState {
        [SerializeField] private int treeTilesSeed;
        [NonSerialized] private HashSet<Vector2Int> _allowedTreePositions;
        [SerializeField] private int snowTilesSeed;
        [NonSerialized] private HashSet<Vector2Int> _allowedSnowPositions;
        [SerializeField] private int iceTilesSeed;
        [NonSerialized] private HashSet<Vector2Int> _allowedIcePositions;
        [SerializeField] private int kelpTilesSeed;
        [NonSerialized] private HashSet<Vector2Int> _allowedKelpPositions;
        [SerializeField] private int oceanCurrentsSeed;
        [NonSerialized] private HashSet<Vector2Int> _allowedOceanCurrentPositions;
        [SerializeField] private List<Vector2Int> idealVegetationCoords;
        /// <summary>
        /// Side length of the square map; the noise-based sets scan x and y from 1 to size-2,
        /// leaving the border out.
        /// </summary>
        [SerializeField] private int size;
        
        /// <summary>
        /// Leaves idealVegetationCoords null, which the ideal-vegetation methods below handle.
        /// </summary>
        public ClimateMapDataState(){}
        public ClimateMapDataState(MissionData missionData) {
            size = missionData.mapSize;
            // Unity's integer Random.Range excludes the maximum, so seeds fall in int.MinValue to
            // int.MaxValue - 1.
            treeTilesSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            snowTilesSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            iceTilesSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            oceanCurrentsSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            idealVegetationCoords = new List<Vector2Int>();
        }

        /// <summary>
        /// Only the seeds, size and a fresh copy of the ideal-vegetation list are carried over; the
        /// cached sets stay null, so the copy regenerates them from the same seeds on first access.
        /// </summary>
        public ClimateMapDataState GetCopy() {
            return new ClimateMapDataState() {
                treeTilesSeed = treeTilesSeed,
                snowTilesSeed = snowTilesSeed,
                iceTilesSeed = iceTilesSeed,
                kelpTilesSeed = kelpTilesSeed,
                oceanCurrentsSeed = oceanCurrentsSeed,
                size = size,
                idealVegetationCoords = idealVegetationCoords == null ? new List<Vector2Int>() : new List<Vector2Int>(idealVegetationCoords)
            };
        }

        public void AddToIdealVegetationCoords(Vector2Int idealVegCoords) {
            if (idealVegetationCoords == null) {
                idealVegetationCoords = new List<Vector2Int>();
            }
            // Duplicates are not filtered; IsIdealVegetationCoord does a linear Contains over this
            // list.
            idealVegetationCoords.Add(idealVegCoords);
        }

        public bool IsIdealVegetationCoord(Vector2Int idealVegCoords) {
            if (idealVegetationCoords == null) {
                return false;
            }
            return idealVegetationCoords.Contains(idealVegCoords);
        }

        public bool CanBeTree(Tile t) {
            // Unlike ice and kelp, tree eligibility has no region or blackboard condition.
            return AllowedTreePositions.Contains(new Vector2Int(t.x, t.z));
        }
        
        
        public HashSet<Vector2Int> AllowedTreePositions {
            get {
                if (_allowedTreePositions != null)
                    return _allowedTreePositions;
                // might be able to just embed the exact hashsets in the representation, 
                // but i don't wanna work with representations LOL.
                _allowedTreePositions = new HashSet<Vector2Int>();
                PoissonDiscSampler sampler = new PoissonDiscSampler(size, size, 2.5f);
                foreach (Vector2 center in sampler.Samples(new System.Random(treeTilesSeed))) {
                    // Each sample center is rounded to its nearest tile; centers that round to the
                    // same tile collapse into one HashSet entry.
                    _allowedTreePositions.Add(new Vector2Int(Mathf.RoundToInt(center.x), Mathf.RoundToInt(center.y)));
                }

                return _allowedTreePositions;
            }
        }

        public bool CanBeIce(Tile t) {
            // The && chain short-circuits, so the ice set is only built once the region is Polar
            // and the IceForms flag is true.
            return GameController.Instance.Region == Region.Polar 
                   && GameController.Instance.GameState.climateState.ClimateBlackboard.GetValue("IceForms")
                   && AllowedIcePositions.Contains(new Vector2Int(t.x, t.z));
        }

        public HashSet<Vector2Int> AllowedIcePositions {
            get {
                if (_allowedIcePositions != null)
                    return _allowedIcePositions;
                // might be able to just embed the exact hashsets in the representation, 
                // but i don't wanna work with representations LOL.
                _allowedIcePositions = new HashSet<Vector2Int>();
                // Mission is read only on the first build; the result is cached, so a set built
                // while GameController is absent keeps the noise-based layout.
                if (GameController.Instance && GameController.Instance.Mission == Mission.PolarFjord) {
                    PoissonDiscSampler sampler = new PoissonDiscSampler(size, size, 5f);
                    // polar fjord = 2x2 grid of big ice, not the whole map
                    foreach (Vector2 center in sampler.Samples(new System.Random(iceTilesSeed))) {
                        Vector2Int cornerPos = new Vector2Int(Mathf.RoundToInt(center.x), Mathf.RoundToInt(center.y));
                        for (int i = 0; i < 2; i++) {
                            for (int j = 0; j < 2; j++) {
                                // Each sample adds a 2x2 block from its rounded corner: center
                                // (3.6, 7.2) rounds to (4, 7) and adds (4,7), (5,7), (4,8) and
                                // (5,8).
                                _allowedIcePositions.Add(new Vector2Int(cornerPos.x + i, cornerPos.y + j));
                            }
                        }
                    }
                    return _allowedIcePositions;
                }
                
                // The seeded offset, drawn between 1000 and 10000, is added to both axes, so
                // different seeds read different regions of the noise field.
                float iceOffset = RandomExtensions.Range(new System.Random(iceTilesSeed), 1000, 10000);
                for (int x = 1; x < size-1; x++) {
                    for (int y = 1; y < size-1; y++) {
                        // same values as the previous kelp threshold calcs (might be smarter but whatever)
                        float kelpROLL = Mathf.PerlinNoise(x * 0.15f + iceOffset, y * 0.15f + iceOffset);
                        if (kelpROLL > 0.675f) {
                            _allowedIcePositions.Add(new Vector2Int(x, y));
                        }    
                    }
                }

                return _allowedIcePositions;
            }
        }
        
        public bool CanBeKelp(Tile t) {
            // Kelp requires the City region and the KelpInOcean flag; the set is only built once
            // both hold.
            return GameController.Instance.Region == Region.City 
                   && GameController.Instance.GameState.climateState.ClimateBlackboard.GetValue("KelpInOcean")
                   && AllowedKelpPositions.Contains(new Vector2Int(t.x, t.z));
        }
        
        public HashSet<Vector2Int> AllowedKelpPositions {
            get {
                if (_allowedKelpPositions != null)
                    return _allowedKelpPositions;
                // might be able to just embed the exact hashsets in the representation, 
                // but i don't wanna work with representations LOL.
                _allowedKelpPositions = new HashSet<Vector2Int>();

                // Same scan as the noise-based ice layout, using the kelp seed and a 0.575
                // threshold.
                float kelpOffset = RandomExtensions.Range(new System.Random(kelpTilesSeed), 1000, 10000);
                for (int x = 1; x < size-1; x++) {
                    for (int y = 1; y < size-1; y++) {
                        // same values as the previous kelp threshold calcs (might be smarter but whatever)
                        float kelpROLL = Mathf.PerlinNoise(x * 0.15f + kelpOffset, y * 0.15f + kelpOffset);
                        if (kelpROLL > 0.575f) {
                            _allowedKelpPositions.Add(new Vector2Int(x, y));
                        }    
                    }
                }
                return _allowedKelpPositions;
            }
        }

        public bool CanBeSnow(Tile t) {
            return AllowedSnowPositions.Contains(new Vector2Int(t.x, t.z));
        }
        
        public HashSet<Vector2Int> AllowedSnowPositions {
            get {
                if (_allowedSnowPositions != null)
                    return _allowedSnowPositions;
                // might be able to just embed the exact hashsets in the representation, 
                // but i don't wanna work with representations LOL.
                _allowedSnowPositions = new HashSet<Vector2Int>();
                
                float snowOffset = RandomExtensions.Range(new System.Random(snowTilesSeed), 1000, 10000);
                for (int x = 1; x < size-1; x++) {
                    for (int y = 1; y < size-1; y++) {
                        // same values as the previous snow threshold coords
                        float snowROLL = Mathf.PerlinNoise(x * 0.075f + snowOffset, y * 0.075f + snowOffset);
                        if (snowROLL > 0.6f) {
                            _allowedSnowPositions.Add(new Vector2Int(x, y));
                        }    
                    }
                }
                
                return _allowedSnowPositions;
            }
        }
        
        public bool ShouldChangeDueToOceanCurrents(Tile t) {
            // There is no region check here, only the OceanCurrents blackboard flag before the set
            // lookup.
            return GameController.Instance.GameState.climateState.ClimateBlackboard.GetValue("OceanCurrents")
                   && AllowedOceanCurrentsPositions.Contains(new Vector2Int(t.x, t.z));
        }
        public HashSet<Vector2Int> AllowedOceanCurrentsPositions {
            get {
                if (_allowedOceanCurrentPositions != null)
                    return _allowedOceanCurrentPositions;
                // might be able to just embed the exact hashsets in the representation, 
                // but i don't wanna work with representations LOL.
                _allowedOceanCurrentPositions = new HashSet<Vector2Int>();
                
                float ocOffset = RandomExtensions.Range(new System.Random(oceanCurrentsSeed), 1000, 10000);
                for (int x = 1; x < size-1; x++) {
                    for (int y = 1; y < size-1; y++) {
                        float ocROLL = Mathf.PerlinNoise(x * 0.075f + ocOffset, y * 0.075f + ocOffset);
                        // 0.45 is the lowest threshold among these sets, so it admits the widest
                        // range of noise rolls.
                        if (ocROLL > 0.45f) {
                            _allowedOceanCurrentPositions.Add(new Vector2Int(x, y));
                        }    
                    }
                }
                
                return _allowedOceanCurrentPositions;
            }
        }
    }
}
