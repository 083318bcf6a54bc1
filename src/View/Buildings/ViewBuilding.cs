/*
 * Links a building's scene object to its model `Building` and runs the visual side of placing,
 * moving, hiding and removing it. If no model was assigned, one is created lazily from the
 * serialized `type` and the rounded world position. `Place` drives placement: it starts idle
 * clips, optionally plays tile waves, particles and a squash-scale tween, syncs footprint tiles,
 * notifies every `ICallOnPlace` sibling, links a power cable to the supplying building and picks
 * the next music track. Each cable is listed both on this building and on its power source, so
 * either end can refresh or destroy it. Height changes, hiding, removal and destruction tidy up
 * the cables and the idle sound.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using DG.Tweening;
using Framework;
using Model;
using Model.Buildings;
using Model.Buildings.Nature;
using Model.Buildings.Tier1;
using Model.Buildings.Tier2;
using UnityEngine;
using Utils;
using View.Audio;
using View.Buildings.Tier3;
using View.Decor;
using View.Effects;
using View.Effects.TileAnims;
using View.Handlers;
using View.Tiles;
using View.Tiles.Gameplay;
using View.Tiles.New;
using View.Tiles.New.Landscape;
using View.UiHelpers;
using View.UiHelpers.BuildingIndicators;
using Type = Model.Type;

namespace View.Buildings {
    public class ViewBuilding : MonoBehaviour
    {
        /// <summary>
        /// Read by `CreateBuilding` when no model was assigned, and by the switches that choose
        /// placement animations and music.
        /// </summary>
        public Type type;

        /// <summary>
        /// Delay passed to the outward and inward circle waves, and to the climate animation when
        /// the building has a climate range.
        /// </summary>
        [SerializeField] private float circleTweenAnimDelay = 1;
        [SerializeField] private bool playCircleTweenAnim;
        [SerializeField] private bool bounceTileDuringAnim = true;

        /// <summary>
        /// Stays null until `SetUnderlyingBuilding` runs or the first read of `UnderlyingBuilding`
        /// creates it.
        /// </summary>
        private Building _building;
        public GameObject buildingModel;

        /// <summary>
        /// Played by `StartIdleAnimations` on every placement, including loads from a save; a null
        /// array is skipped.
        /// </summary>
        [SerializeField] private Animation[] animatedObjects;

        [SerializeField] private PowerCable powerCablePrefab;
        public Transform powerCablePoint;
        public Transform recyclingArrowPoint;
        public Transform abilityAnchor;

        [HideInInspector] public PowerCable powerCable;
        [HideInInspector] public SoundManager.EffectSoundInstance idleSound;
        [HideInInspector] public AlertArrow recyclingArrow;
        [HideInInspector] public BaseBuildingIndicator buildingStatusIndicator;
        [HideInInspector] public Color savedRendererColor;

        /// <summary>
        /// Holds cables where this building is either the consumer or the power source.
        /// </summary>
        private List<PowerCable> _powerCables;
        private ViewBuilding powerSource;

        /// <summary>
        /// Each entry receives `_buildingPropertyBlock` in `RefreshPropertyBlock`; null entries are
        /// skipped with a warning.
        /// </summary>
        [SerializeField] private List<Renderer> highlightRenderers;
        private MaterialPropertyBlock _buildingPropertyBlock;

        /// <summary>
        /// Set by `OnApplicationQuit` so that `OnDestroy` skips cleanup while the application shuts
        /// down.
        /// </summary>
        private bool _isExiting = false;
        
        /// <summary>
        /// A `WaterPump` is never rotatable here, whatever interfaces its model implements.
        /// </summary>
        public bool Rotatable => _building is Model.Buildings.Interfaces.IRotatable && _building.Type != Type.WaterPump;

        /// <summary>
        /// Reading this can create the model as a side effect, through `LocalBuilding`.
        /// </summary>
        public Building UnderlyingBuilding => LocalBuilding();

        /// <summary>
        /// `X` and `Z` also go through `UnderlyingBuilding`, so they can trigger creation of the
        /// model too.
        /// </summary>
        public int X => UnderlyingBuilding.x;
        public int Z => UnderlyingBuilding.z;

        /// <summary>
        /// Assigning the model before anything reads `UnderlyingBuilding` prevents `CreateBuilding`
        /// from making a separate one.
        /// </summary>
        public void SetUnderlyingBuilding(Building building)
        {
            _building = building;
        }

        public bool ShowConnectivityLimits
        {
            get
            {
                if (UnderlyingBuilding is Model.Buildings.Interfaces.IHasHasConnectivityLimit)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Looks up the tile at the building's origin corner (`X`, `Z`) on every access.
        /// </summary>
        public GameplayTile GetRootTile => MonoSingleton<MapController>.Instance.GetGameplayTile(X, Z);
        
        public MaterialPropertyBlock BuildingPropertyBlock => _buildingPropertyBlock;

        private void Awake()
        {
            _powerCables = new List<PowerCable>();
            _buildingPropertyBlock = new MaterialPropertyBlock();
        }

        private void CreateBuilding()
        {
            // World x and z are rounded to the nearest tile. For example, position (3.6, 0, -1.2)
            // gives tile (4, -1).
            _building = BuildingFactory.CreateBuilding(
                type,
                Mathf.RoundToInt(transform.position.x),
                Mathf.RoundToInt(transform.position.z),
                0
            );
        }

        private Building LocalBuilding()
        {
            if (_building == null) CreateBuilding();
            return _building;
        }

        /// <summary>
        /// The vector's `y` component is used as the model's `z`.
        /// </summary>
        private void UpdateBuildingLocation(Vector2Int location)
        {
            UnderlyingBuilding.x = location.x;
            UnderlyingBuilding.z = location.y;
        }

        public void UpdateBuildingLocation(int x, int z)
        {
            UnderlyingBuilding.x = x;
            UnderlyingBuilding.z = z;
        }

        /// <summary>
        /// This moves the model to the tested location as a side effect, so the building stays
        /// there whether or not placement is allowed.
        /// </summary>
        public bool IsBuildingAllowedAtLocation(Vector2Int location)
        {
            UpdateBuildingLocation(location);
            return MonoSingleton<MapController>.Instance.CanPlaceBuildingAtLocation(_building, location);
        }

        /// <summary>
        /// Non-rotatable buildings ignore the call. After the model turns, every `ITrackRotation`
        /// sibling receives the updated model so the visuals follow.
        /// </summary>
        public void Rotate(bool backwards = false)
        {
            if (Rotatable)
            {
                ((Model.Buildings.Interfaces.IRotatable)_building).Rotate(backwards);
                foreach (var trackRotation in GetComponents<ITrackRotation>())
                {
                    trackRotation.TrackRotation((Model.Buildings.Interfaces.IRotatable)_building);
                }
            }
        }

        /// <summary>
        /// Same flow as `Rotate`, but it sets an absolute rotation instead of stepping.
        /// </summary>
        public void SetRotation(int newRotation)
        {
            if (Rotatable)
            {
                ((Model.Buildings.Interfaces.IRotatable)_building).SetRotation(newRotation);
                foreach (var trackRotation in GetComponents<ITrackRotation>())
                {
                    trackRotation.TrackRotation((Model.Buildings.Interfaces.IRotatable)_building);
                }
            }
        }

        /// <summary>
        /// Offsets the transform by half of (footprint − 1) on each axis. For example, a 3×2
        /// footprint at (10, 0, 4) centres at (11, 0, 4.5).
        /// </summary>
        public Vector3 GetCentre()
        {
            return transform.position + 
                new Vector3((UnderlyingBuilding.Footprint.x - 1) / 2.0f, 0, (UnderlyingBuilding.Footprint.y - 1) / 2.0f);
        }

        /// <summary>
        /// Order matters here. Idle clips always start, but animations and effects run only when
        /// requested. Tile syncing comes before the `ICallOnPlace` callbacks. The cable and music
        /// come last.
        /// </summary>
        public void Place(bool playPlacementEffects, bool isLoadingFromSave)
        {
            StartIdleAnimations();

            if (playPlacementEffects)
            {
                PlayBuildingAnimations();
                PlayPlacementEffects();
            }

            // Every footprint tile is synced straight away when the building data asks for it.
            // `false` is passed for each tile.
            if (UnderlyingBuilding.BuildingData.immediatelySyncBuildingTiles)
            {
                for (int x = 0; x < UnderlyingBuilding.Footprint.x; x++)
                {
                    for (int z = 0; z < UnderlyingBuilding.Footprint.y; z++)
                    {
                        Vector2Int location = new Vector2Int(UnderlyingBuilding.x + x, UnderlyingBuilding.z + z);

                        MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(location, false);
                    }
                }
            }
            
            // Each `ICallOnPlace` sibling receives the load flag, so it can defer work while a
            // save is loading (as `ViewShadePillar` does).
            foreach (ICallOnPlace callOnPlace in GetComponents<ICallOnPlace>())
            {
                callOnPlace.PlaceBuilding(isLoadingFromSave);
            }

            // Only power consumers try to link a cable; `CreatePowerCable` does nothing if no
            // providing building or view is found.
            if (UnderlyingBuilding.RequiresResource(Resource.Power))
            {
                CreatePowerCable();
            }

            if (playPlacementEffects)
            {
                // Burnt buildings and the Heliocage leave the music unchanged. The Arboretum
                // switches to the forest track. Every other type advances to the next track.
                switch (type)
                {
                    case Type.BurntBuilding:
                    case Type.Heliocage:
                        break;
                    case Type.Arboretum:
                        MonoSingleton<MusicController>.Instance.PlayForestTrack();
                        break;
                    default:
                        MonoSingleton<MusicController>.Instance.PlayNext();
                        break;
                }
            }
        }

        private void StartIdleAnimations()
        {
            if (animatedObjects != null)
            {
                foreach (Animation animatedObject in animatedObjects)
                {
                    animatedObject.Play();
                }
            }
        }
        
        /// <summary>
        /// Only the first matching branch runs, checked in this order: Excavator, fluid source,
        /// shade pillar with triangles, cone filter, then the generic circle wave when
        /// `playCircleTweenAnim` is set.
        /// </summary>
        private void PlayBuildingAnimations()
        {
            if (type == Type.Excavator)
            {
                // The excavator's own sequence returns the delay used for the wave. The wave size
                // is capped at `negativeEffectSize + 1`, so a size of 2 gives a maximum of 3.
                var totalProductionDelay = GetComponent<ViewExcavator>().PlayPlacementSequence();
                var excavator = ((Excavator)UnderlyingBuilding);
                PlayCircleTweenAnim(excavator.GetCenter(),
                    totalProductionDelay, excavator.negativeEffectSize + 1);
                return;
            }
            
            // Flood-fills outwards from the origin tile. A `LavaSource` passes 2 and `Ash`; every
            // other fluid source passes 0 and `Soil`.
            if (UnderlyingBuilding is Model.Buildings.Interfaces.IFluidSource source)
            {
                TileAnimFloodFill.FillOutwards(
                    new Vector2Int(UnderlyingBuilding.x, UnderlyingBuilding.z),
                    source.TileIntervals(), 
                    (UnderlyingBuilding is LavaSource) ? 2 : 0,
                    source, (UnderlyingBuilding is LavaSource) ? Type.Ash : Type.Soil
                );
            }
            else if (type == Type.ShadePillar && ((ShadePillar)UnderlyingBuilding).shadeTriangles.Count > 0)
            {
                // The wave moves inward toward the centre of the pillar's shade triangles, with a
                // 0.5 delay. The climate handler then plays the pillar's own animations with 3 as
                // its argument.
                TileAnimTweenInwards.CreateTileWaveInwards(((ShadePillar)UnderlyingBuilding).GetCenterOfShadeTriangles(),
                    new HashSet<Vector2Int>(UnderlyingBuilding.CoordsToAnimateAndUnlock), 
                    0.5f);
                MonoSingleton<ClimateEffectsAndThresholdsHandler>.Instance.PlayShadePillarClimateAnims(this, 3f);
            }
            else if (type == Type.ConeFilter)
            {
                // The cone filter reverses the usual wave, moving tiles in toward its origin.
                PlayReverseCircleTweenAnim(new Vector2Int(UnderlyingBuilding.x, UnderlyingBuilding.z),
                    this.circleTweenAnimDelay);
            }
            else if (playCircleTweenAnim)
            {
                PlayCircleTweenAnim(new Vector2Int(UnderlyingBuilding.x, UnderlyingBuilding.z), 
                    this.circleTweenAnimDelay);
                // The climate animation is added only for buildings that expose a climate
                // effectiveness range.
                if (UnderlyingBuilding is Model.Buildings.Interfaces.IHasClimateEffectivenessRange) MonoSingleton<ClimateEffectsAndThresholdsHandler>.Instance.PlayClimateAnimForBuilding(this, this.circleTweenAnimDelay);
            }
        }

        /// <summary>
        /// Each call copies `CoordsToAnimateAndUnlock` into a new set. The default `maxSize` of 0
        /// is passed through unchanged.
        /// </summary>
        private void PlayCircleTweenAnim(Vector2Int origin, float delay = 1, int maxSize = 0)
        {
            TileAnimCircleTween.CreateTileWaveOutwards(origin, new HashSet<Vector2Int>(UnderlyingBuilding.CoordsToAnimateAndUnlock), 
                    delay, maxSize, bounceTile:this.bounceTileDuringAnim);
        }

        private void PlayReverseCircleTweenAnim(Vector2Int origin, float delay = 1, int maxSize = 0)
        {
            TileAnimCircleTween.CreateTileWaveInwards(origin, new HashSet<Vector2Int>(UnderlyingBuilding.CoordsToAnimateAndUnlock), 
                delay, maxSize, bounceTile:this.bounceTileDuringAnim);
        }

        /// <summary>
        /// The poof is sized by footprint width, and the distortion plays at the footprint centre.
        /// Child `BuildingEffect`s play only when active in the hierarchy.
        /// </summary>
        private void PlayPlacementEffects()
        {
            MonoSingleton<ParticleEffectsHandler>.Instance.PlayTypePoof(UnderlyingBuilding.Type,
                GetCentre(), UnderlyingBuilding.Footprint.x);
            MonoSingleton<ParticleEffectsHandler>.Instance.PlayDistortion(GetCentre());

            foreach (BuildingEffect buildingEffect in GetComponentsInChildren<BuildingEffect>())
            {
                if (buildingEffect.gameObject.activeInHierarchy)
                {
                    buildingEffect.PlayEffect();
                }
            }
            
            // Buildings flagged `willDestroySelf` skip the scale tween.
            if(UnderlyingBuilding.BuildingData.willDestroySelf) return;
            
            // Starts the model squashed (wider, half height) and tweens it elastically to unit
            // scale over 0.5, so it always ends at `Vector3.one`.
            buildingModel.transform.localScale = new Vector3(1.414f, 0.5f, 1.414f);
            Sequence sequence = DOTween.Sequence();
            sequence.Append(buildingModel.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutElastic));
            sequence.Play();
        }

        private void CreatePowerCable()
        {
            // Cleared first, so a missing provider leaves no old source behind.
            powerSource = null;
            
            Building powerBuilding = null;
            if (UnderlyingBuilding.buildingsProvidingResource.ContainsKey(Resource.Power))
            {
                powerBuilding = UnderlyingBuilding.buildingsProvidingResource[Resource.Power];
            }

            if (powerBuilding != null)
            {
                powerSource = MonoSingleton<MapController>.Instance.GetViewBuilding(powerBuilding);
            }

            if (powerSource != null)
            {
                // The cable spawns at the source's cable point and faces this building's cable
                // point before its points are drawn between the two.
                powerCable = Instantiate(powerCablePrefab, powerSource.powerCablePoint.position, Quaternion.identity);
                powerCable.transform.LookAt(powerCablePoint.position);

                powerCable.DrawPoints(powerSource, this);
                _powerCables.Add(powerCable);
                // Registering the cable on the source as well lets the source's
                // `RefreshPowerCables` and `OnDestroy` reach it.
                powerSource._powerCables.Add(powerCable);
            }
        }

        public void UpdatePowerPoint(Vector3 newPosition)
        {
            powerCablePoint.position = newPosition;
        }

        /// <summary>
        /// Refresh all of the power cable positions with latest target position
        /// Used when targeted connected building has worldspace position changes and refresh is needed
        /// </summary>
        public void RefreshPowerCables()
        {
            // Errors are logged instead of thrown, so a failing cable cannot break the height
            // update that calls this. Destroyed cables fail Unity's bool check and are skipped.
            try
            {
                if (_powerCables == null) return;
                foreach (var cable in _powerCables)
                {
                    if(cable) cable.RefreshPoints();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public void UpdateInWorldHeight()
        {
            var rootTile = GetRootTile;
            // Tile surface height plus a per-building offset. Rubble, skyscrapers and
            // `CoralLabWater` instead use the raw tile height with no offset.
            var positionY = rootTile.GetSurfacePosition().y + TypeGroundHeightOffsetConfig.GetOffsetForBuilding(this);
            if (type.IsRubble() || type.IsSkyscraper() || type == Type.CoralLabWater)
            {
                positionY = rootTile.height;
            }
            SetInWorldHeight(positionY);
        }

        private void SetInWorldHeight(float height)
        {
            var delta = Mathf.Abs(transform.position.y - height);
            // For example, moving from 2.0 to 2.05 does nothing.
            if (delta < 0.1f) return; //skip if height is negligible
            transform.SetY(height);
            
            //Tiny detail for bigger height changes
            if (delta >= 1f)
            {
                RefreshPowerCables(); //refresh if this building has height changes
                foreach (var caller in GetComponents<Interfaces.ICallOnHeightChange>())
                {
                    caller.RefreshHeight(height);
                }
            }
        }
        
        private void OnApplicationQuit() => _isExiting = true;

        /// <summary>
        /// Destroys every listed cable, including those where this building is the source, then
        /// fades the idle sound.
        /// </summary>
        private void OnDestroy()
        {
            if (_isExiting)
                return;

            if (_powerCables != null)
            {
                foreach (PowerCable cable in _powerCables)
                {
                    if(cable && cable.gameObject) Destroy(cable.gameObject);
                }
            }

            RemoveSounds();
        }

        /// <summary>
        /// Notifies `ICallOnRemove` siblings and stops the sound. The GameObject and its cables are
        /// left in place.
        /// </summary>
        public void Remove()
        {
            foreach (ICallOnRemove callOnRemove in GetComponents<ICallOnRemove>())
            {
                callOnRemove.RemoveBuilding();
            }

            RemoveSounds();
        }

        private void RemoveSounds()
        {
            // Fades only a playing sound, but the reference is cleared in every case.
            if (idleSound != null && idleSound.IsPlaying)
                idleSound.FadeOutAndDestroy(1);
            idleSound = null;
        }

        /// <summary>
        /// Cables are deactivated rather than destroyed, then the building itself is deactivated.
        /// </summary>
        public void Hide()
        {
            if (_powerCables != null)
            {
                foreach (PowerCable cable in _powerCables)
                {
                    if (cable && cable.gameObject)
                    {
                        cable.gameObject.SetActive(false);
                    }
                }
            }

            RemoveSounds();
            
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Callers fill the block through `BuildingPropertyBlock` first; this pushes it to every
        /// highlight renderer.
        /// </summary>
        public void RefreshPropertyBlock()
        {
            foreach (var highlightRenderer in highlightRenderers)
            {
                if (highlightRenderer == null)
                {
                    Debug.LogWarning($"{highlightRenderer} highlight renderer is null");
                    continue;
                }

                highlightRenderer.SetPropertyBlock(_buildingPropertyBlock);
            }
        }

        /// <summary>
        /// Returns true when an `AbilityBuilding` sibling exists, using Unity's implicit
        /// object-to-bool check.
        /// </summary>
        public bool IsAbilityBuilding(out AbilityBuilding abilityBuilding)
        {
            abilityBuilding = GetComponent<AbilityBuilding>();
                
            return abilityBuilding;
        }
    }
}
