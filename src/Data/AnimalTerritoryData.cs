/*
 * Holds an animal's territory rules and answers which tile types count as through, onto and over
 * types for expansion. Each of the three sets is built on first use from category flags, plus
 * additions, minus exclusions, and cached in a non-serialized field, and the movement set is
 * copied from the through set. IsExpandableFromTo and CanExpandWithHeightChange combine these sets
 * with tile heights to decide a single step, and MaxTiles caps the territory size.
 */
using System;
using System.Collections.Generic;
using BitCode;
using UnityEngine;

namespace Data
{
    [Serializable]
    public class AnimalTerritoryData
    {   
        /// <summary>
        /// Height bounds exposed through properties; this class does not apply them itself.
        /// </summary>
        [SerializeField] private int expandHeightBottom = -99;
        [SerializeField] private int expandHeightTop = 99;

        [SerializeField] private int maxExpansionPerRun = 5;
        /// <summary>
        /// Also the divisor of AnimalNeed's need value, so raising it lowers every need score for
        /// the same territory.
        /// </summary>
        [SerializeField] private int maxTiles = 100;
        
        [SerializeField] private AnimalTerritoryTypeCategory expandThroughCategories;
        [SerializeField] private Model.Type[] expandThroughAdditions;
        [SerializeField] private Model.Type[] expandThroughExclusions;

        [SerializeField] private AnimalTerritoryTypeCategory expandOntoCategories;
        [SerializeField] private Model.Type[] expandOntoAdditions;
        [SerializeField] private Model.Type[] expandOntoExclusions;
        /// <summary>
        /// Lets a step onto an onto type ignore a height difference, without relaxing the rule for
        /// other steps.
        /// </summary>
        [SerializeField] private bool expandOntoAcrossHeightChanges;

        [SerializeField] private AnimalTerritoryTypeCategory expandOverCategories;
        [SerializeField] private Model.Type[] expandOverAdditions;
        [SerializeField] private Model.Type[] expandOverExclusions;
        /// <summary>
        /// When true, CanExpandWithHeightChange accepts any height difference.
        /// </summary>
        [SerializeField] private bool expandAcrossHeightChanges;
        
        /// <summary>
        /// Lazily built sets, where null means not yet built; FlushCaches resets all four so they
        /// are rebuilt from the serialized fields.
        /// </summary>
        [NonSerialized] private HashSet<Model.Type> _expandThroughTypes;
        [NonSerialized] private HashSet<Model.Type> _expandOntoTypes;
        [NonSerialized] private HashSet<Model.Type> _expandOverTypes;
        [NonSerialized] private HashSet<Model.Type> _moveableTypes;
        
        /// <summary>
        /// Migration tuning values; none of them is read in this class.
        /// </summary>
        [SerializeField]
        public float migrationMinTimeBetweenMoves = 30f;
        [SerializeField]
        public float migrationMinTimeBetweenExpensiveSearches = 2f;
        [SerializeField]
        public float migrationDistance = 5f;
        [SerializeField]
        public float migrationCheckTerritoryFactor = 1.2f;
        [SerializeField]
        public float migrationMinHappinessImprovement = .1f;
        [SerializeField]
        public int migrationTilesToDrop = 5;

        public int ExpandHeightBottom => expandHeightBottom;

        public int ExpandHeightTop => expandHeightTop;

        public bool ExpandAcrossHeightChanges => expandAcrossHeightChanges;

        public int MaxExpansionPerRun => maxExpansionPerRun;
        
        public int MaxTiles => maxTiles;

        /// <summary>
        /// Each flag is tested on its own, so a combined mask adds every matching category to the
        /// set passed in.
        /// </summary>
        public static void UnionTypesWithCategories(HashSet<Model.Type> types, AnimalTerritoryTypeCategory categories)
        {
            if (categories.HasFlag(AnimalTerritoryTypeCategory.Land))
            {
                types.UnionWith(Model.TypeExtensions.GetAnimalTerritoryTypesForLand());
                // Special case since the military base is built on shallow water but defined as land
                types.Add(Model.Type.ResourceWaterWell);
            }

            if (categories.HasFlag(AnimalTerritoryTypeCategory.FreshWater))
            {
                types.UnionWith(Model.TypeExtensions.GetAnimalTerritoryTypesForFreshWater());
            }

            if (categories.HasFlag(AnimalTerritoryTypeCategory.Buildings))
            {
                types.UnionWith(Model.TypeExtensions.GetAnimalTerritoryTypesForBuildings());
            }

            if (categories.HasFlag(AnimalTerritoryTypeCategory.SaltWater))
            {
                types.UnionWith(Model.TypeExtensions.GetAnimalTerritoryTypesForSaltWater());
            }
        }
        
        /// <summary>
        /// Exclusions are applied after additions, so a type listed in both ends up excluded.
        /// </summary>
        private static HashSet<Model.Type> MakeExpansionTypeSet(AnimalTerritoryTypeCategory categories,
            IEnumerable<Model.Type> additions,
            IEnumerable<Model.Type> exclusions)
        {
            var expandTypes = new HashSet<Model.Type>();
            
            AnimalTerritoryData.UnionTypesWithCategories(expandTypes, categories);

            if (additions != null)
            {
                expandTypes.UnionWith(additions);
            }

            if (exclusions != null)
            {
                expandTypes.ExceptWith(exclusions);
            }

            return expandTypes;
        }

        /// <summary>
        /// The first call builds and stores the set, and later calls only do a lookup.
        /// </summary>
        public bool IsExpandThrough(Model.Type type)
        {
            if (this._expandThroughTypes == null)
            {
                this._expandThroughTypes = MakeExpansionTypeSet(this.expandThroughCategories, this.expandThroughAdditions,
                    this.expandThroughExclusions);
            }

            return this._expandThroughTypes.Contains(type);
        }
        
        public bool IsExpandOnto(Model.Type type)
        {
            if (this._expandOntoTypes == null)
            {
                this._expandOntoTypes = MakeExpansionTypeSet(this.expandOntoCategories, this.expandOntoAdditions,
                    this.expandOntoExclusions);
            }
            
            return this._expandOntoTypes.Contains(type);
        }
        
        public bool IsExpandOver(Model.Type type)
        {
            if (this._expandOverTypes == null)
            {
                this._expandOverTypes = MakeExpansionTypeSet(this.expandOverCategories, this.expandOverAdditions,
                    this.expandOverExclusions);
            }
            
            return this._expandOverTypes.Contains(type);
        }

        public bool IsAllowedType(Model.Type type)
        {
            return IsExpandThrough(type) || IsExpandOnto(type) || IsExpandOver(type);
        }

        /// <summary>
        /// Onto types are end points: a tile of such a type can be expanded to but not from.
        /// </summary>
        public bool IsExpandableFrom(Model.Type type)
        {
            return IsExpandThrough(type) || IsExpandOver(type);
        }

        /// <summary>
        /// From a through type any allowed type can be reached; from an over type only a through
        /// type can, so over-to-over and over-to-onto steps fail.
        /// </summary>
        public bool IsExpandableFromTo(Model.Type typeFrom, Model.Type typeTo)
        {
            if(IsExpandThrough(typeFrom))
            {
                return IsAllowedType(typeTo);
            }

            return (IsExpandOver(typeFrom) && IsExpandThrough(typeTo));
        }

        /// <summary>
        /// Returns the cached instance itself, so every caller shares the same set.
        /// </summary>
        public HashSet<Model.Type> GetMovementTypes()
        {
            if (this._moveableTypes == null)
            {
                this.IsExpandThrough(Model.Type.None); // This builds the _expandThroughTypes cache if needed
                // The set is copied so the movement exclusions don't remove types from the through
                // set.
                this._moveableTypes = new HashSet<Model.Type>(this._expandThroughTypes);
                this._moveableTypes.ExceptWith(Model.TypeExtensions.GetAnimalTerritoryTypesExcludedForMovement());
            }

            return this._moveableTypes;
        }
        
        /// <summary>
        /// Checks run in order and the first match allows the step: the global flag, equal heights,
        /// a one-level climb off a wildlife bridge or ramp, a one-level drop onto one, then the
        /// onto rule.
        /// </summary>
        public bool CanExpandWithHeightChange(Model.Tile fromTile, Model.Tile toTile)
        {
            if (this.ExpandAcrossHeightChanges)
            {
                return true;
            }

            if (fromTile.HeightForAnimals == toTile.HeightForAnimals)
            {
                return true;
            }

            // Example: a step from a bridge at height 2 to a tile at height 3 passes, and the next
            // check allows the same step in the other direction.
            if ((fromTile.type == Model.Type.WildlifeBridge || fromTile.type == Model.Type.WildlifeBridgeRamp) && fromTile.HeightForAnimals + 1 == toTile.HeightForAnimals)
            {
                return true;
            }

            if ((toTile.type == Model.Type.WildlifeBridge || toTile.type == Model.Type.WildlifeBridgeRamp) && toTile.HeightForAnimals + 1 == fromTile.HeightForAnimals)
            {
                return true;
            }
            
            if (IsExpandOnto(toTile.type) && this.expandOntoAcrossHeightChanges)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Clearing forces each set to be rebuilt from the serialized fields on its next query.
        /// </summary>
        private void FlushCaches()
        {
            this._expandThroughTypes = null;
            this._expandOntoTypes = null;
            this._expandOverTypes = null;
            this._moveableTypes = null;
        }
    }
}
