/*
 * Provides a targeting power that, while selected, tracks the tile under the cursor or the touch
 * drag handle and, when confirmed, spawns a herd of one animal species from the current region at
 * that tile. PollInput updates _hitTile on each poll and calls AnyValidAnimalsToReveal, which
 * stores its answer in _hasValidAnimals. ValidTarget and TriggerPowerFunction read that stored
 * flag, so they reflect the most recent poll. AnimalToReveal filters the region's animals by
 * activity and tile validity and prefers undiscovered species. GetRarestTypes and
 * GetRandomRarestAnimal then pick among those with the highest rarityWeight. SelectPower creates
 * the on-screen indicator icon and DeselectPower destroys it.
 */
using System.Collections.Generic;
using Data;
using Framework;
using Global;
using Model;
using UnityEngine;
using Utils;
using View.Animals;
using Random = UnityEngine.Random;
using View.Handlers; 
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using UnityEngine.InputSystem;
using View.UiHelpers;
using View.UiHelpers.Powers;

namespace Lib.Powers
{
    public class AnimalLureOld : Power
    {
        /// <summary>
        /// Radius in tiles of the highlighted circle around _hitTile, also used by the island and
        /// tile-count helpers. Herd requirement checks use AnimalsHandler.herdRange instead.
        /// </summary>
        private int _range = 6;
        /// <summary>
        /// Result of the last AnyValidAnimalsToReveal call; it stays false until PollInput has run
        /// with a target tile.
        /// </summary>
        private bool _hasValidAnimals;

        public override string PowerLabel => "#Animal Lure#";
        public override string PowerActionName => "Lure";
        
        /// <summary>
        /// Prefab for the indicator shown near the pointer; SelectPower clones it.
        /// </summary>
        public GameObject indicatorIcon;
        /// <summary>
        /// Live clone of indicatorIcon while the power is selected. Unity compares it equal to null
        /// before SelectPower and after Destroy, and UpdateHitTileToTouchDragHandle relies on that
        /// to skip its work.
        /// </summary>
        GameObject activeIndicatorIcon;
        
        /// <summary>
        /// Returns an empty set when no tile is targeted, so nothing is highlighted while the
        /// cursor is off the map.
        /// </summary>
        public override HashSet<GameplayTile> GetHighlightTiles()
        {
            var result = new HashSet<GameplayTile>();
            if (_hitTile != null)
            {
                foreach (var tile in GetTilesInCircle(_range, _hitTile))
                {
                    result.Add(tile);
                }
            }
            return result;
        }

        public override void EnablePower()
        {
            base.EnablePower();
            
        }
        
        /// <summary>
        /// The first poll after the power becomes not ready only marks it ready, so input is acted
        /// on from the next poll onward.
        /// </summary>
        public override void PollInput()
        {
            if (IsReady)
            {
                // In touch mode the target follows the drag handle rather than the raw pointer,
                // and the click branch below is skipped.
                if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
                {
                    CheckToCreateOutOfBoundsTouchTileHighlight();
                    UpdateHitTileToTouchDragHandle();
                    UpdateOutOfBoundsHighlightVisibility();
                }
                else
                {
                    _hitTile = MonoSingleton<SelectionHandler>.Instance.GetGameplayTileAtMouseCursor();
                }

                // AnyValidAnimalsToReveal is evaluated before the mode check, so _hasValidAnimals
                // is refreshed in both touch and mouse modes.
                if (AnyValidAnimalsToReveal() && !MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
                {
                    if (MonoSingleton<ControlsHandler>.Instance.PlaceBuildingButtonClick())
                    {
                        // AnimalToReveal applies its own per-tile check and may return null even
                        // here. In that case nothing is spawned or paid, but the power still
                        // deselects or continues.
                        var animalToReveal = AnimalToReveal();
                        if (animalToReveal == null)
                        {
                            print("No animal was found for spawning");
                        }
                        else
                        {
                            // The cost is paid only after a herd is spawned, and the resource
                            // effect is sent to the herd's home tile.
                            var herd = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.SpawnAnimalHerd(animalToReveal.Value, _hitTile);
                            PayCost();
                            MonoSingleton<ResourceTornadoHandler>.Instance.SendConstructionResourcesToPoint(herd.homeTile.transform.position);
                        }
                        DeselectOrContinue();
                    }
                    else if (MonoSingleton<ControlsHandler>.Instance.PlaceBuildingButtonClick())
                    {
                        DeselectOrContinue();
                    }
                }
            }
            else
            {
                SetReady(true);
            }
        }

        /// <summary>
        /// Re-targets to the tile under the drag handle's offset pointer position, then redraws the
        /// effect preview by hiding it and showing it again.
        /// </summary>
        private void UpdateHitTileToTouchDragHandle()
        {
            if (activeIndicatorIcon == null)
            {
                return;
            }

            Vector2 dragHandleOffsetPosition = MonoSingleton<TouchPlacementHandler>.Instance.PointerPositionInitialOffset;
            _hitTile = MonoSingleton<SelectionHandler>.Instance.GetGameplayTile(dragHandleOffsetPosition);
            MonoSingleton<PreviewHandler>.Instance.HideEffectPreviews(this);
            MonoSingleton<PreviewHandler>.Instance.ShowEffectPreviewForPower(this);
        }

        /// <summary>
        /// Uses the same spawn path as the mouse click in PollInput, but it is gated by the stored
        /// _hasValidAnimals instead of a fresh check. If the flag is false it returns without
        /// deselecting.
        /// </summary>
        public override void TriggerPowerFunction()
        {
            if (!_hasValidAnimals)
            {
                return;
            }
            
            var animalToReveal = AnimalToReveal();
            
            if (animalToReveal == null)
            {
                print("No animal was found for spawning");
            }
            else
            {
                var herd = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.SpawnAnimalHerd(animalToReveal.Value, _hitTile);
                PayCost();
                MonoSingleton<ResourceTornadoHandler>.Instance.SendConstructionResourcesToPoint(herd.homeTile.transform.position);
            }
            
            DeselectOrContinue();
        }

        /// <summary>
        /// Takes the tiles that OutsideBorderTiles returns for Ocean and DirtyOcean within _range.
        /// It logs an island only if every one of those tiles is Ocean or DirtyOcean. It
        /// dereferences _hitTile, so a target tile is required.
        /// </summary>
        private void DebugReportIslandStatus()
        {
            List<Tile> borderTiles;
            var outBorderTiles = Model.Helpers.TileFillBorderHelper.OutsideBorderTiles(_hitTile.UnderlyingTile, new List<Model.Type>
            {
                Model.Type.Ocean,
                Model.Type.DirtyOcean
                
            }, _range, true, out borderTiles, true);

            bool isIsland = true;
            foreach (var tile in outBorderTiles)
            {
                if (tile.type != Model.Type.Ocean && tile.type != Model.Type.DirtyOcean)
                {
                    isIsland = false;
                    break;
                }
            }

            if (isIsland)
            {
                print("An island was found!");
            }
            else
            {
                print("Was not an island");
            }
        }

        private Dictionary<Type, int> GetTouchedTileCount()
        {
            // Returns a dictionary containing the tile count for each tile type
            var tileCounts = new Dictionary<Type, int>(); // Out of all the tiles in range, how many are in each tile type?
            foreach (var tile in GetTilesInCircle(_range, _hitTile))
            {
                if (tileCounts.ContainsKey(tile.type))
                {
                    tileCounts[tile.type]++;
                }
                else
                {
                    tileCounts.Add(tile.type, 1);
                }
            }

            // Logs one line per type; for example, three Forest tiles in range print "Forest: 3".
            foreach (var key in tileCounts.Keys)
            {
                var tileType = key.ToString();
                print($"{tileType}: {tileCounts[key]}");
            }
            
            return tileCounts;
        }

        /// <summary>
        /// Returns null when there is no target, or when no inactive species passes
        /// CheckTileForAnimalValidity at _hitTile. Otherwise species not yet discovered take
        /// priority: with candidates A (discovered) and B (not discovered), only B is considered.
        /// </summary>
        private AnimalType? AnimalToReveal()
        {
            var validTypes = new List<AnimalType>();
            if (_hitTile != null)
            {
                foreach (var animalPair in MonoSingleton<AnimalsHandler>.Instance.animalsInCurrentRegion)
                {
                    if (!MonoSingleton<AnimalsHandler>.Instance.IsAnimalActive(animalPair.Key) &&
                        MonoSingleton<AnimalsHandler>.Instance.CheckTileForAnimalValidity(animalPair.Key, animalPair.Value, _hitTile))
                    {
                        validTypes.Add(animalPair.Key);
                    }
                }
            }

            if (validTypes.Count < 1)
            {
                return null;
            }

            // Holds the candidates that the player's meta progress does not yet mark as
            // discovered; if it ends up empty, all valid types are used instead.
            var originalValidTypes = new List<AnimalType>();
            foreach (var validType in validTypes)
            {
                var discovered = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState
                    .AnimalDiscovered(validType);
                if (!discovered)
                {
                    originalValidTypes.Add(validType);
                }
            }

            if (originalValidTypes.Count > 0)
            {
                return GetRandomRarestAnimal(MonoSingleton<AnimalsHandler>.Instance.animalsInCurrentRegion, originalValidTypes);
            }
            return GetRandomRarestAnimal(MonoSingleton<AnimalsHandler>.Instance.animalsInCurrentRegion, validTypes);
        }

        /// <summary>
        /// Picks uniformly among the types tied for the top rarityWeight. The list from
        /// GetRarestTypes must be non-empty, or rarestTypes[0] throws.
        /// </summary>
        public AnimalType GetRandomRarestAnimal(Dictionary<AnimalType, AnimalConfig> regionAnimals, List<AnimalType> validTypes)
        {
            var rarestTypes = GetRarestTypes(MonoSingleton<AnimalsHandler>.Instance.animalsInCurrentRegion, validTypes);
            if (rarestTypes.Count > 1)
            {
                // The int overload of Random.Range excludes the upper bound, so the index is
                // always a valid position in rarestTypes.
                var randomIndex = Random.Range(0, rarestTypes.Count);
                return rarestTypes[randomIndex];
            }

            return rarestTypes[0];
        }

        /// <summary>
        /// Keeps the types that share the largest rarityWeight and restarts the list whenever a
        /// larger weight appears; for example, weights 2, 5 and 5 keep the last two. A single
        /// candidate is returned as the same list without a lookup. maxRarity starts at 0, so zero
        /// weights tie in and negative weights are never kept. Every type must be a key of
        /// regionAnimals.
        /// </summary>
        public List<AnimalType> GetRarestTypes(Dictionary<AnimalType, AnimalConfig> regionAnimals, List<AnimalType> validTypes)
        {
            if (validTypes.Count == 1)
            {
                return validTypes;
            } 
            var rarestTypeList = new List<AnimalType>();
            var maxRarity = 0F;
            for (int i = 0; i < validTypes.Count; i++)
            {
                if (regionAnimals[validTypes[i]].rarityWeight > maxRarity)
                {
                    rarestTypeList = new List<AnimalType>();
                    rarestTypeList.Add(validTypes[i]);
                    maxRarity = regionAnimals[validTypes[i]].rarityWeight;
                } 
                else if (regionAnimals[validTypes[i]].rarityWeight == maxRarity)
                {
                    rarestTypeList.Add(validTypes[i]);
                }
            }

            return rarestTypeList;
        }

        /// <summary>
        /// Creates the indicator under the UI canvas, offset to the right of the pointer by 2.5% of
        /// the screen width, and binds it to this power. In touch mode it also takes the initial
        /// target from the drag handle right away.
        /// </summary>
        public override void SelectPower()
        {
            base.SelectPower();
            
            Pointer current = Pointer.current;
            activeIndicatorIcon = Instantiate(indicatorIcon,
                new Vector3(current.position.x.ReadValue() + Screen.width * 0.025F, current.position.y.ReadValue(), 0), 
                Quaternion.identity,
                MonoSingleton<UiCanvas>.Instance.gameObject.transform);
            activeIndicatorIcon.GetComponent<AnimalLureValidIndicatorIcon>().Init(this);
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                UpdateHitTileToTouchDragHandle();
            }
        }
        
        /// <summary>
        /// Reads the base class's outOfBoundsTouchHighlight, which must already exist when this is
        /// called.
        /// </summary>
        public override Vector3 GetOutOfBoundsGroundPosition()
        {
            return outOfBoundsTouchHighlight.transform.position;
        }

        /// <summary>
        /// Destroys the indicator created in SelectPower and the touch out-of-bounds highlight.
        /// </summary>
        public override void DeselectPower()
        {
            Destroy(activeIndicatorIcon);
            DestroyOutOfBoundsHighlight();
        }
        
        /// <summary>
        /// Returns true as soon as one inactive species in the region passes its spawnRequirements
        /// for the herdRange circle around _hitTile. Species with no requirements never count. It
        /// also writes _hasValidAnimals, which ValidTarget and TriggerPowerFunction read.
        /// </summary>
        private bool AnyValidAnimalsToReveal()
        {
            foreach (var animalPair in MonoSingleton<AnimalsHandler>.Instance.animalsInCurrentRegion)
            {
                if (!MonoSingleton<AnimalsHandler>.Instance.IsAnimalActive(animalPair.Key) && SufficientDistanceToOtherHerds())
                {
                    var context = GetContextForAnimalAndTiles(animalPair.Key, animalPair.Value);
                    if (animalPair.Value.spawnRequirements != null && animalPair.Value.spawnRequirements.EvaluateRequirements(context))
                    {
                        _hasValidAnimals = true;
                        return true;
                    }
                }
            }
            _hasValidAnimals = false;
            return false;
        }

        /// <summary>
        /// Returns false only when there is no target tile; otherwise it returns true.
        /// </summary>
        public bool SufficientDistanceToOtherHerds()
        {
            if (_hitTile == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the requirements context from the target tile and every tile within
        /// AnimalsHandler.herdRange of it, not _range.
        /// </summary>
        public AnimalRequirementsContext GetContextForAnimalAndTiles(AnimalType animalType, AnimalConfig config)
        {
            var herdRange = MonoSingleton<AnimalsHandler>.Instance.herdRange;
            var tilesInRange = GetTilesInCircle(herdRange, _hitTile);
            return new AnimalRequirementsContext(animalType, _hitTile, tilesInRange, config);
        }

        /// <summary>
        /// Reports the value stored by the last AnyValidAnimalsToReveal call rather than running a
        /// fresh check.
        /// </summary>
        public override bool ValidTarget()
        {
            return _hasValidAnimals;
        }
    }
}
