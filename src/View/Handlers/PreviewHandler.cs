/*
 * Shows placement and effect previews on the map by colouring tiles through HighlightHandler,
 * tinting building and animal renderers, and drawing path, straight and parabolic line indicators.
 * ShowAllowedTilesForBuilding and ShowAnimalGroupTerritory compute their tile sets once and keep
 * them until ClearAllowedTiles or ClearAnimalGroupTiles sets them back to null. The
 * ShowEffectPreview methods also push a projected currency change to UIHandler. HideEffectPreviews
 * undoes these previews: it clears highlights, destroys icons and lines, and resets building
 * tints. Only grey "allowed" tints survive when the highlight cache is kept.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Lib.InteractionModes;
using Lib.Powers;
using Power = Lib.Powers.Power;
using Lib.Powers.Interfaces;
using Lib.Recyclers;
using Model;
using Model.Abilities;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Buildings.Tier2;
using Model.Commands;
using Shapes;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Buildings;
using View.Handlers.Selection;
using View.Tiles;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;
using Tile = Model.Tile;

namespace View.Handlers
{
    public class PreviewHandler : MonoSingleton<PreviewHandler>
    {

        /// <summary>
        /// Parent canvas for the screen-space icons made by PlaceIconsAtCentersOfContiguousAreas.
        /// </summary>
        [SerializeField] private Canvas canvas;
        /// <summary>
        /// Null means "not yet computed" for ShowAllowedTilesForBuilding. ShowEffectPreviewForPower
        /// also fills it when the target is valid, and HasAvailableTiles reads it.
        /// </summary>
        private HashSet<GameplayTile> _allowedTiles;
        /// <summary>
        /// Tiles shown in the max-range colour. Built together with _allowedTiles and cleared
        /// together with it.
        /// </summary>
        private HashSet<GameplayTile> _allowedMaxRangeTiles;
        /// <summary>
        /// Cached animal territory. Null means ShowAnimalGroupTerritory will rebuild it on its next
        /// call.
        /// </summary>
        private HashSet<GameplayTile> _animalTiles;
        private List<GameObject> _icons;
        private List<Polyline> _lineIndicators;
        private List<ParabolicLine> _parabolicLineIndicators;
        /// <summary>
        /// Tiles already given to some block during the current GetContiguousBlocks call. It is
        /// shared with the recursive FloodFill so a tile never joins two blocks.
        /// </summary>
        private HashSet<GameplayTile> _floodedTiles;
        /// <summary>
        /// Block that FloodFill is growing now. GetContiguousBlocks replaces it before each new
        /// seed tile.
        /// </summary>
        private HashSet<GameplayTile> _currentFlood;

        public bool HasAvailableTiles => _allowedTiles != null && _allowedTiles.Count > 0;

        /// <summary>
        /// Shader property IDs are looked up once and reused for every property-block and material
        /// write below.
        /// </summary>
        private static readonly int Color = Shader.PropertyToID("_Color");
        private static readonly int Preview = Shader.PropertyToID("_Preview");

        /// <summary>
        /// Only the list fields are created here. The tile sets stay null, because null is what
        /// tells the Show methods to compute them.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            _icons = new List<GameObject>();
            _lineIndicators = new List<Polyline>();
            _parabolicLineIndicators = new List<ParabolicLine>();
        }

        /// <summary>
        /// Does nothing while _allowedTiles is non-null. A caller must call ClearAllowedTiles
        /// before the preview for a different building can be built.
        /// </summary>
        public void ShowAllowedTilesForBuilding(Building building)
        {
            if (_allowedTiles == null)
            {
                _allowedTiles = new HashSet<GameplayTile>();
                _allowedMaxRangeTiles = new HashSet<GameplayTile>();
                // Chooses the optional extra layers once, by the interfaces the building
                // implements, before the map scan.
                var thisShoulDShowMaxAllowedRange = building is IShowMaxAllowedRange;
                var showContextualMonorailHighlight = building is IShowContextualMonorailHighlight;
                var contextualMonorailHighlightSet = new HashSet<Tile>();
                if (showContextualMonorailHighlight)
                {
                    // Pylon ranges are gathered before the loop, so each tile only needs a set
                    // lookup.
                    contextualMonorailHighlightSet =
                        GetContextualMonorailHighlightSet(((IShowContextualMonorailHighlight)building)
                            .UseMaxRangeTiles());
                }

                // Scans every map tile once and sorts it into the allowed and max-range sets.
                foreach (Tile tile in MapController.Instance.MapState.map)
                {
                    // A tile is allowed only if all three checks pass: the building accepts the
                    // tile, the tile has the needed resources, and MapController's restricted-tile
                    // check passes.
                    if (building.AllowedOnTile(tile) && building.TileHasRequiredResources(tile) &&
                        MapController.Instance.CheckRestrictedTiles(tile))
                    {
                        var gameplayTile = MapController.Instance.GetGameplayTile(tile.x, tile.z);

                        // While a tutorial runs, allowed tiles whose object is inactive in the
                        // hierarchy are skipped, so only visible tiles are offered.
                        if (TutorialController.Instance.TutorialInProgress && !gameplayTile.gameObject.activeInHierarchy)
                            continue;

                        _allowedTiles.Add(gameplayTile);

                        // If a building fits perfectly ontop of an existing building we'll make the existing building grey
                        if (gameplayTile.Building)
                            ChangeBuildingRendererColors(ColorHandler.Instance.buildingAllowedColor,
                                gameplayTile.Building);
                    }

                    // Max-range tiles leave out tiles already allowed, so one tile never gets both
                    // colours. The check works because this tile's allowed test has just run
                    // above.
                    if (thisShoulDShowMaxAllowedRange)
                    {
                        var tileRef = MapController.Instance.GetGameplayTile(tile.x, tile.z);
                        if (((IShowMaxAllowedRange)building).ShouldShowTileAsPartOfMaxRange(tile))
                            if (!_allowedTiles.Contains(tileRef))
                                _allowedMaxRangeTiles.Add(tileRef);
                    }

                    // Contextual monorail tiles go into the max-range set even if they are also
                    // allowed.
                    if (showContextualMonorailHighlight)
                    {
                        var tileRef = MapController.Instance.GetGameplayTile(tile.x, tile.z);

                        if (contextualMonorailHighlightSet.Contains(tile))
                            _allowedMaxRangeTiles.Add(tileRef);
                    }
                }

                // restrict placement to center
                if (GameController.Instance.CurrentInteractionMode is TutorialInteractionMode { restrictPlacementToCenter: true })
                {
                    // Iterates over a copy, because removing from a HashSet while enumerating it
                    // would throw.
                    foreach (GameplayTile tile in _allowedTiles.ToArray())
                    {
                        // Keeps only tiles with X and Z both in 12..20 inclusive. For example,
                        // (12,20) stays and (11,15) is removed.
                        if (tile.X < 12 || tile.X > 20 || tile.Z < 12 || tile.Z > 20)
                            _allowedTiles.Remove(tile);
                    }
                }

                // Each layer is highlighted only when it is non-empty. The allowed layer takes its
                // force-draw flag and strength from the building's data.
                if (_allowedTiles.Count > 0)
                {
                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingAllowedColor,
                        _allowedTiles, false,
                        building.BuildingData.forceDrawAllowHighlightsOverAll,
                        false, false, building.BuildingData.forceDrawHighlightStrength);
                }

                if (_allowedMaxRangeTiles.Count > 0)
                {
                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingAllowedMaxRangeColor,
                        _allowedMaxRangeTiles, false, false, false, false, 1);
                }
            }
        }

        /// <summary>
        /// Like the allowed-tile preview, it is computed once. Later calls do nothing until
        /// ClearAnimalGroupTiles resets the cache.
        /// </summary>
        public void ShowAnimalGroupTerritory(ViewAnimalGroup viewAnimalGroup)
        {
            if (_animalTiles == null)
            {
                _animalTiles = new HashSet<GameplayTile>();

                var mapController = MapController.Instance;

                var territory = viewAnimalGroup.AnimalGroup.GetTerritory().ToList();

                for (var i = 0; i < territory.Count; i++)
                    _animalTiles.Add(mapController.GetGameplayTile(territory[i]
                        .x, territory[i].z));

                HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.animalGroupColor,
                    _animalTiles, false, false, false, true, 1);
            }
        }

        /// <summary>
        /// Only drops the cached sets. Highlights already drawn stay until HideEffectPreviews
        /// clears them, and the next ShowAllowedTilesForBuilding call recomputes.
        /// </summary>
        public void ClearAllowedTiles()
        {
            _allowedTiles = null;
            _allowedMaxRangeTiles = null;
        }

        /// <summary>
        /// Unlike ClearAllowedTiles, this also removes the animal highlights straight away.
        /// </summary>
        public void ClearAnimalGroupTiles()
        {
            _animalTiles = null;

            HighlightHandler.Instance.ClearAnimalHighlights();
        }

        /// <summary>
        /// Previews what a placed or selected building would do. It projects the currency change,
        /// then sorts the command's deltas into highlight layers by building type, then draws them.
        /// </summary>
        public void ShowEffectPreviewForBuilding(ViewBuilding viewBuilding)
        {
            if (viewBuilding == null)
                return;
            
            var building = viewBuilding.UnderlyingBuilding;

            var command = new Command(building, false);

            // Recycling buildings show their net cost. For example, cost 100 and recycling value
            // 30 give a currencyDelta of -70.
            if (building is IHasRecyclingValue recyclingBuilding)
                command.currencyDelta = -building.Cost + recyclingBuilding.GetRecyclingValue();

            // With the monorail ability selected, its cost is subtracted and the building cost
            // added back. Continuing the example with a monorail cost of 20: -70 - 20 + 100 = 10.
            if (SelectionHandler.Instance.CurrentlySelectedAbility is Monorail monorailAbility)
            {
                command.currencyDelta -= monorailAbility.Data.Cost;
                command.currencyDelta += building.Cost;
            }

            UIHandler.Instance.ShowProjectedProgress(command);

            var negativeTiles = new HashSet<GameplayTile>();
            var neutralTiles = new HashSet<GameplayTile>();
            var increaseTiles = new HashSet<GameplayTile>();
            var decreaseTiles = new HashSet<GameplayTile>();

            // Only assigned and read for IClimateBuilding. The first climate impact alone decides
            // each tile's direction.
            ClimateImpact.ClimatePair climatePair = null;

            if (building is IClimateBuilding climateBuilding)
                climatePair = climateBuilding.CalcClimateImpact().climateImpacts[0];

            var recycledBuildings = new HashSet<Building>();

            // The local function captures recycledBuildings as a variable. It therefore sees the
            // list assigned below, not the empty set created above.
            void ChangeBuildingColourForRecycling(GameplayTile gT)
            {
                if (gT && gT.Building && recycledBuildings.Contains(gT.Building.UnderlyingBuilding))
                {
                    ChangeBuildingRendererColors(UnityEngine.Color.green, gT.Building);
                }
            }

            if (building is IHasRecyclingList buildingWithRecyclingList)
            {
                recycledBuildings = buildingWithRecyclingList.GetRecycledBuildingsList();
            }
            
            // Each delta tile goes into at most one layer. Climate buildings come first, then
            // negative deltas of IHasNegativeEffect buildings, and everything else is neutral.
            foreach (Delta delta in command.deltas)
            {
                var tile = MapController.Instance.GetGameplayTile(delta.x, delta.z);

                if (building is IClimateBuilding)
                {
                    // A climate impact of exactly zero puts the tile in neither the increase nor
                    // the decrease set.
                    if (climatePair.f > 0)
                        increaseTiles.Add(tile);
                    else if (climatePair.f < 0)
                        decreaseTiles.Add(tile);
                }
                else if (building is IHasNegativeEffect && delta.negativeEffect)
                {
                    negativeTiles.Add(tile);
                }
                else
                {
                    neutralTiles.Add(tile);
                    // Only neutral tiles are checked for recycled buildings, which are tinted
                    // green.
                    ChangeBuildingColourForRecycling(tile);
                }
            }

            // Climate buildings stop after their up and down colours. The possible-tile, negative,
            // max-range, extra-visual and neutral steps below never run for them.
            if (building is IClimateBuilding climateBuildingInfo)
            {
                var climateImpact = climateBuildingInfo.CalcClimateImpact();

                if (climateImpact.HasImpact() && climateImpact.climateImpacts.Count > 0)
                {
                    var parameter = climateImpact.climateImpacts[0].climateParameter;

                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.GetUpColourForClimateParam(parameter),
                        increaseTiles, false, false, false, false, 1);
                    HighlightHandler.Instance.HighlightTiles(
                        ColorHandler.Instance.GetDownColourForClimateParam(parameter),
                        decreaseTiles, false, false, false, false, 1);
                }

                return;
            }
            
            var buildingPossibleTiles = new HashSet<GameplayTile>();
            if (building is IShowAllPossibleTiles showPossibleTilesBuilding)
            {
                foreach (var tile in showPossibleTilesBuilding.ShowAllPossibleTiles())
                {
                    var gameplayTile = MapController.Instance.GetGameplayTile(tile.x, tile.z);
                    // Tiles already in the neutral or negative layers are left out, so the
                    // possible-tile colour does not cover them.
                    if (!neutralTiles.Contains(gameplayTile) && !negativeTiles.Contains(gameplayTile))
                    {
                        buildingPossibleTiles.Add(gameplayTile);
                        ChangeBuildingColourForRecycling(gameplayTile);
                    }
                }

                if (buildingPossibleTiles.Count > 0)
                {
                    // Recycling buildings, and the RecyclingSilo type, use the affected colour for
                    // possible tiles. Every other building uses the possible colour.
                    if (building is IHasRecyclingValue || building.Type == Type.RecyclingSilo)
                        HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingAffectedColor,
                            buildingPossibleTiles, false, false, false, false, 1);
                    else
                        HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingPossibleColor,
                            buildingPossibleTiles, false, false, false, false, 1);
                }
            }

            // A building with negative effects never shows its max range, even if it also
            // implements IShowMaxRange.
            if (building is IHasNegativeEffect)
            {
                if (negativeTiles.Count > 0)
                {
                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingNegativeAffectedColor,
                        negativeTiles, false, false, false, false, 1);
                }
            }
            else if (building is IShowMaxRange showMaxRangeBuilding)
            {
                var tiles = TilesToGameplayTiles(showMaxRangeBuilding.GetMaxRangeTiles());

                if (tiles.Count > 0)
                {
                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingMaxRangeColor, tiles, false,
                        false, false, false, 1);
                }
            }

            // Every IExtraSelectionVisuals component on the building draws its own extra
            // highlights. HideEffectPreviews(ViewBuilding, bool) hides them again.
            foreach (var extraSelectionVisualsComponent in viewBuilding.GetComponents<IExtraSelectionVisuals>())
                extraSelectionVisualsComponent.ShowExtraHighlights();

            // Neutral tiles are highlighted last, and may be forced over other highlights through
            // the building data flag.
            if (neutralTiles.Count > 0)
            {
                HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingAffectedColor, neutralTiles,
                    false, false, building.BuildingData.forceDrawAffectedHighlightsOverAll, false, 1);
            }
        }

        /// <summary>
        /// Colours each footprint tile as placeable or forbidden. Tiles off the map give no
        /// GameplayTile and are skipped.
        /// </summary>
        public void ShowFootprintTiles(Building building, bool canPlace)
        {
            var allowed = new HashSet<GameplayTile>();
            var forbidden = new HashSet<GameplayTile>();
            
            var root = building.RootTile;

            // The footprint is walked from the building's x and z. Footprint.y is added to z, not
            // to a height.
            for (var x = 0; x < building.Footprint.x; x++)
            {
                for (var y = 0; y < building.Footprint.y; y++)
                {
                    var gameplayTile = MapController.Instance.GetGameplayTile(building.x + x, building.z + y);

                    // canPlace stands in for the per-tile allowed and resource checks, but the
                    // height rule still applies. A tile is allowed only if its height is negative
                    // or equals the root tile's height. For example, with a root height of 2,
                    // tiles at height 2 or -1 are allowed, and a tile at height 3 is forbidden
                    // even when canPlace is true.
                    if (gameplayTile)
                        if ((canPlace || building.AllowedOnTile(gameplayTile.UnderlyingTile) &&
                             building.TileHasRequiredResources(gameplayTile.UnderlyingTile)) &&
                            (gameplayTile.height < 0 || gameplayTile.height == root.height))
                            allowed.Add(gameplayTile);
                        else
                            forbidden.Add(gameplayTile);
                }
            }

            if (allowed.Count > 0)
                HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingAffectedColor, allowed, false,
                    false, false, false, 1);

            if (forbidden.Count > 0)
                HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingCantPlaceColor, forbidden, false,
                    false, false, false, 1);
        }

        /// <summary>
        /// Draws the pathfinder's route between two tiles, using the tile types WaterRecycler can
        /// path over. The line colour and the text above the cursor follow buildingAllowed, not
        /// whether a path was found.
        /// </summary>
        public void ShowPath(GameplayTile from, GameplayTile to, string keyToShowIfNoPath, bool buildingAllowed)
        {
            // Raises each line point a little above the tile surface so the line is drawn over the
            // ground.
            const float height = 0.05f;
            var lineIndicator = Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.lineIndicatorPrefab);
            
            var path = Lib.Pathfinding.Pathfinder.Pathfind(from, to, true, false, false, false,
                WaterRecycler.PathableTypes);
            var convertedPathToWorldPos = new List<Vector3>();
            // An empty path gives a line with no points, but it is still stored and later
            // destroyed like any other.
            foreach (var t in path)
            {
                convertedPathToWorldPos.Add(t.GetSurfacePosition().PlusY(height));
            }

            // Both colours use alpha 0.33, so the tiles stay visible under the line.
            lineIndicator.Color = buildingAllowed
                ? UnityEngine.Color.green.WithAlpha(0.33f)
                : UnityEngine.Color.red.WithAlpha(0.33f);

            if (!buildingAllowed)
            {
                UIHandler.Instance.ShowTextAboveCursor(keyToShowIfNoPath);
            }
            else
            {
                UIHandler.Instance.HideTextAboveCursor();
            }
            
            lineIndicator.SetPoints(convertedPathToWorldPos);
            // Stored so HideEffectPreviewsShared can destroy it. Each call adds one more line.
            _lineIndicators.Add(lineIndicator);
        }

        /// <summary>
        /// A two-point line from surface to surface at the same small lift as ShowPath. It is
        /// always green and does not change the cursor text.
        /// </summary>
        public void ShowStraightLine(GameplayTile from, GameplayTile to)
        {
            const float height = 0.05f;
            var lineIndicator = Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.lineIndicatorPrefab);
            
            var points = new List<Vector3>() {from.GetSurfacePosition().PlusY(height), to.GetSurfacePosition().PlusY(height) };
            
            lineIndicator.Color = UnityEngine.Color.green;
            lineIndicator.SetPoints(points);
            _lineIndicators.Add(lineIndicator);
        }

        /// <summary>
        /// The colour is applied to the prefab's LineRenderer at both ends, after Draw has set the
        /// arc.
        /// </summary>
        public void DrawParabolicLine(Vector3 origin, Vector3 target, Color color)
        {
            var point = Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.parabolicLinePrefab);
            point.Draw(origin,target);
            point.GetComponent<LineRenderer>().startColor = color;
            point.GetComponent<LineRenderer>().endColor = color;
            _parabolicLineIndicators.Add(point);
        }

        /// <summary>
        /// Destroys only the parabolic lines. Path lines and icons are left for
        /// HideEffectPreviewsShared.
        /// </summary>
        public void ClearParabolicLines()
        {
            foreach (var point in _parabolicLineIndicators)
            {
                Destroy(point.gameObject);
            }

            _parabolicLineIndicators = new List<ParabolicLine>();
        }

        /// <summary>
        /// Projects only the power's cost as a currency change, then draws target, affected and
        /// negative layers. Each layer is drawn only if it is non-empty.
        /// </summary>
        public void ShowEffectPreviewForPower(Power power)
        {
            var command = new Command(new List<Delta>());
            command.currencyDelta = -power.GetCost();

            UIHandler.Instance.ShowProjectedProgress(command);

            var highlightTiles = power.GetHighlightTiles();
            if (highlightTiles.Count > 0)
            {
                // Only a valid target stores its tiles in _allowedTiles, which makes
                // HasAvailableTiles true. An invalid target is drawn in the can't-place colour and
                // leaves _allowedTiles unchanged.
                if (power.ValidTarget())
                {
                    _allowedTiles = highlightTiles;
                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingAllowedColor, highlightTiles,
                        false, false, false, false, 1);                }
                else
                {
                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingCantPlaceColor,
                        highlightTiles, false, false, false, false, 1);
                }
            }

            if (power is IHasAffectedHighlight hasAffectedPower)
            {
                var affectedTiles = hasAffectedPower.GetAffectedHighlightTiles();
                if (affectedTiles != null && affectedTiles.Count > 0)
                {
                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingAffectedColor, affectedTiles,
                        false, false, false, false, 1);
                }
            }

            // Negative power tiles are drawn with buildingPossibleColor.
            if (power is IHasNegativeHighlight hasNegativePower)
            {
                var negativeTiles = hasNegativePower.GetNegativeHighlightTiles();
                if (negativeTiles != null && negativeTiles.Count > 0)
                {
                    HighlightHandler.Instance.HighlightTiles(ColorHandler.Instance.buildingPossibleColor, negativeTiles,
                        false, false, false, false, 1);
                }
            }

            UIHandler.Instance.ProjectPower(power);
        }

        /// <summary>
        /// A null building returns before anything is cleared, including highlights and lines.
        /// </summary>
        public void HideEffectPreviews(ViewBuilding viewBuilding, bool clearCache)
        {
            if (viewBuilding == null)
                return;
            
            HideEffectPreviewsShared(clearCache);

            foreach (var extraSelectionVisualsComponent in viewBuilding.GetComponents<IExtraSelectionVisuals>())
                extraSelectionVisualsComponent.HideExtraHighlights();
        }

        /// <summary>
        /// Always clears cached highlights too. The power argument is not read.
        /// </summary>
        public void HideEffectPreviews(Power power = null)
        {
            HideEffectPreviewsShared(true);
        }

        /// <summary>
        /// clearCache true clears every tile highlight and resets every building tint. False keeps
        /// cached highlights, and also keeps buildings tinted with the allowed colour that
        /// ShowAllowedTilesForBuilding applied.
        /// </summary>
        private void HideEffectPreviewsShared(bool clearCache)
        {
            if (clearCache)
            {
                HighlightHandler.Instance.ClearTileHighlightsInclCache();
            }
            else
            {
                HighlightHandler.Instance.ClearNonCachedTileHighlights();
            }

            // The icon list is replaced after the destroy loop, not cleared inside it, so the loop
            // never changes the list it is walking.
            foreach (GameObject icon in _icons)
            {
                Destroy(icon);
            }

            _icons = new List<GameObject>();

            UIHandler.Instance.HideProjectedProgress();

            foreach (ViewBuilding building in MapController.Instance.Buildings)
            {
                // Relies on savedRendererColor, which ChangeBuildingRendererColors writes, to tell
                // the allowed-colour grey apart from other preview tints.
                if (clearCache || !building.savedRendererColor.Equals(ColorHandler.Instance.buildingAllowedColor))
                    ChangeBuildingRendererColors(UnityEngine.Color.white, building);
            }

            foreach (var line in _lineIndicators)
            {
                Destroy(line.gameObject);
            }

            _lineIndicators = new List<Polyline>();

            foreach (var line in _parabolicLineIndicators)
            {
                Destroy(line.gameObject);
            }

            _parabolicLineIndicators = new List<ParabolicLine>();
        }

        /// <summary>
        /// Buildings without a model are skipped entirely, so their savedRendererColor keeps its
        /// old value.
        /// </summary>
        public void ChangeBuildingRendererColors(Color c, ViewBuilding viewBuilding)
        {
            if (!viewBuilding || !viewBuilding.buildingModel)
                return;

            viewBuilding.savedRendererColor = c;
            viewBuilding.BuildingPropertyBlock.SetColor(Color, c);
            // White switches the shader's preview mode off (0). Any other colour switches it on
            // (1).
            viewBuilding.BuildingPropertyBlock.SetFloat(Preview, c == UnityEngine.Color.white ? 0 : 1);
            viewBuilding.RefreshPropertyBlock();
        }

        /// <summary>
        /// Same white-means-off rule as buildings, but it writes each child renderer's material
        /// instead of a property block.
        /// </summary>
        public void ChangeAnimalGroupRendererColors(Color c, ViewAnimalGroup viewAnimalGroup)
        {
            foreach (Renderer animal in viewAnimalGroup.GetComponentsInChildren<Renderer>())
            {
                animal.material.SetColor(Color, c);
                animal.material.SetFloat(Preview, c == UnityEngine.Color.white ? 0 : 1);
            }
        }

        /// <summary>
        /// Places one icon over the centre of each 4-connected block of increasing and of
        /// decreasing tiles. The icons are parented to the canvas, and HideEffectPreviewsShared
        /// destroys them.
        /// </summary>
        private void PlaceIconsAtCentersOfContiguousAreas(HashSet<GameplayTile> incTiles, HashSet<GameplayTile> decTiles,
            GameObject incIconPrefab, GameObject decIconPrefab)
        {
            var incBlocks = GetContiguousBlocks(incTiles);
            var decBlocks = GetContiguousBlocks(decTiles);

            foreach (HashSet<GameplayTile> block in incBlocks)
            {
                var centre = GetCoM(block);
                // The centre is lifted 2 units, then converted to a screen point with the main
                // camera before being used as the canvas position.
                var go = Instantiate(incIconPrefab,
                    Camera.main.WorldToScreenPoint(centre.PlusY(2)),
                    Quaternion.identity, canvas.transform);
                _icons.Add(go);
            }

            foreach (HashSet<GameplayTile> block in decBlocks)
            {
                var centre = GetCoM(block);
                var go = Instantiate(decIconPrefab,
                    Camera.main.WorldToScreenPoint(centre.PlusY(2)),
                    Quaternion.identity, canvas.transform);
                _icons.Add(go);
            }
        }

        /// <summary>
        /// Averages the grid X, height and Z of the tiles. For example, tiles (1,0,1) and (3,0,1)
        /// give (2,0,1).
        /// </summary>
        private Vector3 GetCoM(HashSet<GameplayTile> set)
        {
            var com = Vector3.zero;

            var count = 0f;

            foreach (GameplayTile gT in set)
            {
                com += new Vector3(gT.X, gT.height, gT.Z);
                count++;
            }

            com /= count;

            return com;
        }

        /// <summary>
        /// Splits the set into 4-connected groups. For example, {(0,0),(0,1),(5,5)} gives two
        /// blocks: {(0,0),(0,1)} and {(5,5)}.
        /// </summary>
        public List<HashSet<GameplayTile>> GetContiguousBlocks(HashSet<GameplayTile> set)
        {
            var blockList = new List<HashSet<GameplayTile>>();

            // Reset on every call, so tiles flooded in an earlier call do not block this one.
            _floodedTiles = new HashSet<GameplayTile>();

            foreach (GameplayTile gT in set)
            {
                // A tile already reached from an earlier seed belongs to that block and does not
                // start a new one.
                if (_floodedTiles.Contains(gT))
                    continue;

                _currentFlood = new HashSet<GameplayTile>();

                FloodFill(gT, set);

                blockList.Add(_currentFlood);
            }

            return blockList;
        }

        /// <summary>
        /// Recursive depth-first fill over the four edge neighbours. The recursion depth can grow
        /// to the size of the largest block.
        /// </summary>
        private void FloodFill(GameplayTile gT, HashSet<GameplayTile> set)
        {
            _currentFlood.Add(gT);
            _floodedTiles.Add(gT);

            // Each neighbour is followed only if it exists on the map, has not been flooded yet,
            // and belongs to the input set. Diagonal tiles are never joined.
            var adjacent = MapController.Instance.GetGameplayTile(gT.X, gT.Z + 1);
            if (adjacent != null && !_floodedTiles.Contains(adjacent) && !_currentFlood.Contains(adjacent) &&
                set.Contains(adjacent))
                FloodFill(adjacent, set);

            adjacent = MapController.Instance.GetGameplayTile(gT.X, gT.Z - 1);
            if (adjacent != null && !_floodedTiles.Contains(adjacent) && !_currentFlood.Contains(adjacent) &&
                set.Contains(adjacent))
                FloodFill(adjacent, set);

            adjacent = MapController.Instance.GetGameplayTile(gT.X - 1, gT.Z);
            if (adjacent != null && !_floodedTiles.Contains(adjacent) && !_currentFlood.Contains(adjacent) &&
                set.Contains(adjacent))
                FloodFill(adjacent, set);

            adjacent = MapController.Instance.GetGameplayTile(gT.X + 1, gT.Z);
            if (adjacent != null && !_floodedTiles.Contains(adjacent) && !_currentFlood.Contains(adjacent) &&
                set.Contains(adjacent))
                FloodFill(adjacent, set);
        }

        /// <summary>
        /// Converts model tiles to their GameplayTiles. Any duplicates collapse in the result set.
        /// </summary>
        private HashSet<GameplayTile> TilesToGameplayTiles(HashSet<Tile> tiles)
        {
            var gTiles = new HashSet<GameplayTile>();

            foreach (Tile tile in tiles)
                gTiles.Add(MapController.Instance.GetGameplayTile(tile.x, tile.z));

            return gTiles;
        }

        /// <summary>
        /// Unites the ranges of every MonorailPylon on the map. useMaxRange picks each pylon's max
        /// range over its resource range.
        /// </summary>
        private HashSet<Tile> GetContextualMonorailHighlightSet(bool useMaxRange)
        {
            HashSet<Tile> contextualMonorailHighlightSet = new HashSet<Tile>();
            foreach (var building in MapController.Instance.MapState.Buildings)
            {
                if (building is MonorailPylon pylon)
                {
                    if (useMaxRange)
                    {
                        contextualMonorailHighlightSet.AddRange(pylon.GetMaxRangeTiles());
                    }
                    else
                    {
                        contextualMonorailHighlightSet.AddRange(pylon.GetResourceRangeTiles());
                    }
                }
            }
            return contextualMonorailHighlightSet;
        }
    }
}
