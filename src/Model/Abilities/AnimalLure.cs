/*
 * Implements the animal scan power. The player picks an animal type in the goal popup, aims at any
 * map tile, and the tiles within range 5 of it form the scan area. Flying animals use the plain
 * circle; others use a fill from the target through AnimalTileFillHelper, bounded by the target's
 * height. Tiles already in a herd's territory are drawn in the invalid colour and left out of the
 * scan area. One second after activation the scan checks the animal's spawn requirements, spawns
 * and discovers the herd when they are met, and always records and shows the guess result.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Global;
using Model.Commands;
using UnityEngine;
using Utils;
using View.Animals;
using View.Buildings;
using View.Handlers;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;
using View.UiHelpers.AnimalInterface;

namespace Model.Abilities
{
    public class AnimalLure : Ability
    {
        /// <summary>
        /// Lets a caller keep the goal popup open on the next Deselect; Deselect clears the flag
        /// again, so it covers one deselection only.
        /// </summary>
        public static bool OverrideClosingPanel = false;

        /// <summary>
        /// Scan radius in tiles, shared by the hover preview and GetTilesForScan.
        /// </summary>
        private static int _range = 5;

        public static int ScanRange => _range;

        /// <summary>
        /// Cache key for GetAffectedTargetTiles; both highlight sets are rebuilt only when the
        /// target changes.
        /// </summary>
        private GameplayTile lastTargetTile;
        private HashSet<GameplayTile> toHighlight;
        private HashSet<GameplayTile> toHighlightRed;
        /// <summary>
        /// Territory tiles of the herds present at Select; tiles in it are shown red and kept out
        /// of the scan.
        /// </summary>
        private HashSet<GameplayTile> existingHerdTiles = new();
        /// <summary>
        /// Static so that the static GetTilesForScan can use the type chosen at the last Select.
        /// </summary>
        private static AnimalType _selectedAnimalType;
        
        public AnimalLure(AbilityData data, ViewBuilding sourceBuilding) : base(data, sourceBuilding)
        {
        }

        protected override HashSet<GameplayTile> GetPossibleTargetTiles()
        {
            // Every gameplay tile is a legal target; only the scan area is restricted.
            return new HashSet<GameplayTile>(MonoSingleton<MapController>.Instance.GetAllGameplayTiles());
        }

        /// <summary>
        /// Replaces the base Select without highlighting possible targets, which would be the whole
        /// map, but keeps the same 0.1 second activation delay.
        /// </summary>
        public override void Select()
        {
            PossibleTargets = GetPossibleTargetTiles();
            Initialized = false;

            _selectedAnimalType = MonoSingleton<AnimalGoalPopup>.Instance.SelectedAnimalType;

            foreach (var herd in MonoSingleton<AnimalsHandler>.Instance.Herds)
            {
                // Added to rather than replaced, so selecting the same instance again keeps
                // territories gathered earlier.
                existingHerdTiles.AddRange(herd.Territory);
            }

            // Add small delay to prevent accidental activation instantly after selecting the ability
            CoroutineUtils.AfterSecondsRoutine(.1f, () => { Initialized = true; });
        }

        protected override HashSet<GameplayTile> GetAffectedTargetTiles()
        {
            // Hovering the same tile returns the cached set without recomputing.
            if (TargetTile == lastTargetTile)
            {
                return toHighlight;
            }

            toHighlight = new HashSet<GameplayTile>();
            toHighlightRed = new();
            if (TargetTile != null)
            {
                var intersectTiles = GetUnderlyingTilesInCircle(_range, TargetTile.UnderlyingTile);
                List<Tile> invalidTiles;
                HashSet<Tile> tiles = new();

                // Flyers take every tile in the circle, whatever its height or connection.
                if (MonoSingleton<AnimalsHandler>.Instance.IsFlyer(_selectedAnimalType))
                {
                    tiles = intersectTiles.ToHashSet();
                }
                else
                {
                    // Ground animals only get tiles the fill reaches from the target at its
                    // height; the out list of invalid tiles is not used.
                    tiles = Model.Helpers.AnimalTileFillHelper.TileFillTiles(TargetTile.UnderlyingTile, _range, TargetTile.height, intersectTiles, out invalidTiles);
                }

                foreach (var tile in tiles)
                {
                    var vtile = MonoSingleton<MapController>.Instance.GetGameplayTile(tile.x, tile.z);
                    // Herd tiles go only to the red set, so both the returned set and the scan
                    // context exclude them.
                    if (existingHerdTiles.Contains(vtile))
                    {
                        toHighlightRed.Add(vtile);
                    }
                    else
                    {
                        toHighlight.Add(vtile);
                    }
                }
            }

            lastTargetTile = TargetTile;
            return toHighlight;
        }

        public override void Deselect()
        {
            base.Deselect();
            if (!OverrideClosingPanel)
            {
                MonoSingleton<AnimalGoalPopup>.Instance.Hide(false);
            }
            OverrideClosingPanel = false;
        }

        public override void ActivateAbility()
        {
            base.ActivateAbility();
            MonoSingleton<AnimalsHandler>.Instance.CreatePingScan(TargetTile);
            // Reads the popup's current choice again instead of the static copy stored by Select.
            AnimalType selectedAnimalType = MonoSingleton<AnimalGoalPopup>.Instance.SelectedAnimalType;
            var config = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.animalConfigs[selectedAnimalType];
            // The context's tile list is the non-herd scan area for this target, as computed for
            // the preview.
            var reqContext = new AnimalRequirementsContext(
                selectedAnimalType,
                TargetTile,
                GetAffectedTargetTiles().ToList(),
                config
                );
            // The scan resolves one second later, after the ping started above.
            CoroutineUtils.AfterSecondsRoutine(1f, () => Scan(reqContext));
        }

        private void Scan(AnimalRequirementsContext reqContext)
        {
            // Spawning and discovery happen only when the spawn requirements hold for the scanned
            // area.
            if (reqContext.config.spawnRequirements.EvaluateRequirements(reqContext))
            {
                ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.SpawnAnimalHerd(reqContext.AnimalType,
                    reqContext.selectedTile);
                MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.DiscoverAnimal(reqContext.AnimalType);
            }

            // The guess is stored at the target's x and z and shown whether or not a herd spawned,
            // and progression is recalculated afterwards.
            var results = reqContext.config.spawnRequirements.GetResultOfGuess(reqContext);
            MonoSingleton<GameController>.Instance.GameState.animalGuessesState.AddGuessToAnimal(reqContext.AnimalType, new Vector2Int(reqContext.selectedTile.X, reqContext.selectedTile.Z), results);
            MonoSingleton<AnimalGoalPopup>.Instance.ShowScanResult(reqContext, results);
            MonoSingleton<GameController>.Instance.GameState.progressionState.UpdateCurrentProgress(MonoSingleton<GameController>.Instance.GameState);
        }

        /// <summary>
        /// Static counterpart of the preview area for callers without an ability instance. It uses
        /// the same range and flyer rule but no herd-territory split, and it depends on the animal
        /// type stored by the last Select.
        /// </summary>
        public static List<GameplayTile> GetTilesForScan(GameplayTile center)
        {
            var tiles = new List<GameplayTile>();
            if (center != null)
            {
                var intersectTiles = GetUnderlyingTilesInCircle(_range, center.UnderlyingTile);
                List<Tile> invalidTiles;
                HashSet<Tile> tilesInRadius = new();
                if (MonoSingleton<AnimalsHandler>.Instance.IsFlyer(_selectedAnimalType))
                {
                    tilesInRadius = intersectTiles.ToHashSet();
                }
                else
                {
                    tilesInRadius = Model.Helpers.AnimalTileFillHelper.TileFillTiles(center.UnderlyingTile, _range, center.height, intersectTiles, out invalidTiles);
                }

                foreach (var tile in tilesInRadius)
                {
                    tiles.Add(MonoSingleton<MapController>.Instance.GetGameplayTile(tile.x, tile.z));
                }
            }

            return tiles;
        }

        protected override void ShowTooltipAboveCursor(string s)
        {
            // Passes the chosen animal type so the cursor text is shown for that animal rather
            // than Undiscovered.
            MonoSingleton<UIHandler>.Instance.ShowTextAboveCursor(s, "", MonoSingleton<AnimalGoalPopup>.Instance.SelectedAnimalType);
        }

        public override void UpdateTargetTile(GameplayTile target)
        {
            // The base call rebuilds toHighlightRed through GetAffectedTargetTiles and clears old
            // highlights, so the red tiles must be drawn after it.
            base.UpdateTargetTile(target);
            MonoSingleton<HighlightHandler>.Instance.HighlightTiles(MonoSingleton<ColorHandler>.Instance.abilityTargetInvalidColor, toHighlightRed);
        }
    }
}
