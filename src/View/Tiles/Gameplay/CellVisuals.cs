/*
 * Keeps a gameplay tile's decorative props, persistent props, radiation cloud, pipe and
 * cloud-forest mesh membership in step with the tile's state. SetStartingVisuals and UpdateVisuals
 * run the same sequence, but they pass a different flag to the decorator and use the starting or
 * the update persistent-props call; UpdateVisuals also refreshes props when the tile reports
 * ideal-dirty. ShowUndergroundStrata borrows a pooled bounce tile, moves the decorator under it
 * and picks its ground and side materials. HideUndergroundStrata undoes that and returns the tile
 * to the pool, so calls should come in pairs. Awake caches the components that every other method
 * uses, so it must run first.
 */
using System;
using Config;
using Controller;
using Data;
using View.Buildings;
using View.Decor;
using Framework;
using Model;
using UnityEngine;
using View.Buildings.Tier1;
using View.Effects;
using View.Tiles.New.Landscape;
using View.Handlers;
using Utils;
using Type = Model.Type;


namespace View.Tiles.Gameplay
{
	public class CellVisuals : MonoBehaviour
    {
        [SerializeField] private GameObject bounceTilePrefab;
        [SerializeField] private GameObject radiationCloudPrefab;
        [SerializeField] private GameObject pipePrefab;

        GameplayTileDecorator _gameplayTileDecorator;
        PersistentPropsHelper _persistentPropsHelper;
        GameplayTile _gameplayTile;
        
        /// <summary>
        /// Non-null only between ShowUndergroundStrata and HideUndergroundStrata, so read the
        /// BounceTile property only in that window.
        /// </summary>
        BounceTile _bounceTile;
        /// <summary>
        /// Created lazily and destroyed when its condition clears; null means no instance exists.
        /// </summary>
        GameObject _radiationCloud;
        GameObject _reversionEffect;
        ViewPipe _pipe;

        /// <summary>
        /// Shader property IDs are looked up once and reused by the SetTexture and SetColor calls
        /// below instead of passing strings.
        /// </summary>
        static readonly int MainTex = Shader.PropertyToID("_MainTex");
        static readonly int Color = Shader.PropertyToID("_Color");
        public GameplayTileDecorator TileDecorator => _gameplayTileDecorator;
        public Transform BounceTile => _bounceTile.transform;

        void Awake()
        {
            _gameplayTileDecorator = GetComponentInChildren<GameplayTileDecorator>();
            _persistentPropsHelper = new PersistentPropsHelper();
            _gameplayTile = GetComponent<GameplayTile>();
        }

        public void SetStartingVisuals(Region region=Region.None)
        {
            // Region.None means fall back to the game's current region.
            if (region == Region.None)
                region = MonoSingleton<GameController>.Instance.Region;
            
            _gameplayTileDecorator.EnablePropsForTile(_gameplayTile,region, true);
            _persistentPropsHelper.SetStartingPersistentPropsForTile(_gameplayTile);
            UpdateRadiationCloud();
            // Passes false, so a pipe created here never plays its water effect.
            UpdatePipe(false);
            UpdateCloudForest();
        }

        public void UpdateVisuals(Region region=Region.None)
        {
            if (region == Region.None)
                region = MonoSingleton<GameController>.Instance.Region;
            
            _gameplayTileDecorator.EnablePropsForTile(_gameplayTile,region, false);
            _persistentPropsHelper.UpdatePersistentPropsForTile(_gameplayTile);
            UpdateRadiationCloud();
            UpdatePipe(false);
            UpdateCloudForest();

            // Runs after the region-based refresh, so a pending ideal-dirty flag costs a second
            // prop pass in the same call.
            SyncIdealVisuals();
        }

        public void SyncIdealVisuals()
        {
            // The flag is cleared before refreshing, so repeated calls refresh once per change.
            // This always uses the game's region, not a region passed to UpdateVisuals.
            if (_gameplayTile.UnderlyingTile.IsIdealDirty)
            {
                _gameplayTile.UnderlyingTile.ClearIdealDirty();
                _gameplayTileDecorator.EnablePropsForTile(_gameplayTile, MonoSingleton<GameController>.Instance.Region, false);
            }
        }

        public void ShowUndergroundStrata()
        {
            _bounceTile = MonoSingleton<BounceTilePoolHandler>.Instance.GetTileFromPool(transform);

            // Missions can map a tile type to another type for the atlas lookup; the map may be
            // null, in which case the tile's own type is used.
            var overrides = MonoSingleton<GameController>.Instance.GameState.MissionData.tileTypeOverride;
            AtlasTextureHolder.AtlasData atlasData;
            if (overrides != null && overrides.ContainsKey(_gameplayTile.type))
            {
                atlasData = MonoSingleton<Atlas>.Instance.GetAtlasDataForType(overrides[_gameplayTile.type]);
            }
            else
            {
                atlasData = MonoSingleton<Atlas>.Instance.GetAtlasDataForType(_gameplayTile.type);
            }
            
            Material transitionMaterial = ScriptableObjectSingleton<TileMaterialHelper>.Instance.GetTransitionMaterialForType(_gameplayTile);

            // The decorator is reparented under the bounce tile so its props move with the bounce
            // tile; HideUndergroundStrata restores it.
            _gameplayTileDecorator.transform.parent = _bounceTile.transform;
            _bounceTile.WaterRenderer.enabled = _gameplayTile.type.HasWater();
            
            // Precedence: atlas data wins. The transition material is consulted only when no atlas
            // data exists. If both are null, the renderers keep whatever materials the pooled tile
            // already had.
            if (atlasData != null)
            {
                // Renderer.material yields this renderer's own material instance, so setting the
                // texture and tint does not change a shared material.
                _bounceTile.GroundRenderer.material.SetTexture(MainTex, atlasData.Texture);
                _bounceTile.GroundRenderer.material.SetColor(Color, atlasData.Tint);
            }
            else if(transitionMaterial != null)
            {
                if (Model.TypeExtensions.IsConcrete(_gameplayTile.type))
                {
                    _bounceTile.GroundRenderer.material = ScriptableObjectSingleton<TileMaterialHelper>.Instance.concreteMaterial;
                    _bounceTile.SideRenderer.material = ScriptableObjectSingleton<TileMaterialHelper>.Instance.concreteMaterial;
                }
                else if(_gameplayTile.type == Type.Ice)
                {
                    _bounceTile.GroundRenderer.material = ScriptableObjectSingleton<TileMaterialHelper>.Instance.iceMaterial;
                    _bounceTile.SideRenderer.material = ScriptableObjectSingleton<TileMaterialHelper>.Instance.iceMaterial;
                }
                else if (_gameplayTile.type.IsWaterTextureType())
                {
                    var data = ScriptableObjectSingleton<WaterTextureHolder>.Instance.GetWaterDataForType(_gameplayTile);
                    _bounceTile.GroundRenderer.material.SetTexture(MainTex, data.TextureFloor);
                    _bounceTile.SideRenderer.material = ScriptableObjectSingleton<TileMaterialHelper>.Instance.groundCutawayMaterial;
                }
                else
                {
                    // A transition material with no main texture falls back on the tile's previous
                    // type: snow, dirty snow, and otherwise the wasteland transition material.
                    if (transitionMaterial.mainTexture == null)
                    {
                        if (_gameplayTile.UnderlyingTile.oldType == Type.Snow)
                        {
                            _bounceTile.GroundRenderer.material = ScriptableObjectSingleton<TileMaterialHelper>.Instance.snowMaterial;
                        }
                        else if(_gameplayTile.UnderlyingTile.oldType == Type.DirtySnow)
                        {
                            _bounceTile.GroundRenderer.material = ScriptableObjectSingleton<TileMaterialHelper>.Instance.dirtySnowMaterial;
                        }
                        else
                        {
                            _bounceTile.GroundRenderer.material = ScriptableObjectSingleton<TileMaterialHelper>.Instance.wastelandTransitionMaterial;
                        }
                    }
                    else
                    {
                        _bounceTile.GroundRenderer.material.SetTexture(MainTex, transitionMaterial.mainTexture);
                    }
                    _bounceTile.SideRenderer.material = ScriptableObjectSingleton<TileMaterialHelper>.Instance.groundCutawayMaterial;
                }
            }
            // Resets the local position after setup so the bounce tile sits at this tile's origin.
            _bounceTile.transform.localPosition = Vector3.zero;
        }

        public void HideUndergroundStrata()
        {
            // The decorator is moved back before the null check, so it is restored even when no
            // bounce tile is held.
            _gameplayTileDecorator.transform.parent = _gameplayTile.transform;
            _gameplayTileDecorator.transform.localPosition = Vector3.zero;

            // Unity's boolean check also treats a destroyed bounce tile as absent.
            if (!_bounceTile) return;
            
            MonoSingleton<BounceTilePoolHandler>.Instance.ReturnTileToPool(_bounceTile);
            _bounceTile = null;
        }

        void UpdateCloudForest()
        {
            // Only tropical forest in the TropicalCaldera mission joins the cloud mesh; every
            // other case asks the spawner to remove the tile.
            if (_gameplayTile.type == Type.TropicalForest && MonoSingleton<GameController>.Instance.Mission == Mission.TropicalCaldera)
            {
                CloudSpawner.Instance.AddToMesh(_gameplayTile);
            }
            else
            {
                CloudSpawner.Instance.RemoveFromMesh(_gameplayTile);
            }
        }


        void UpdateRadiationCloud()
        {
            // The cloud is spawned 0.33 above the surface and parented to this object, so
            // destroying this object destroys the cloud too.
            if (_gameplayTile.radioactivity > 0)
            {
                if (_radiationCloud == null)
                {
                    _radiationCloud = Instantiate(radiationCloudPrefab,
                        _gameplayTile.GetSurfacePosition().PlusY(0.33f),
                        Quaternion.identity,
                        transform);
                }
            }
            else if (_radiationCloud)
            {
                UnityEngine.Object.Destroy(_radiationCloud);
                _radiationCloud = null;
            }
        }

        public void UpdatePipe(bool playWater)
        {
            // Any positive pipe value means a pipe exists. Its parity sets the direction: 2 gives
            // true and 1 gives false. A pipe that already exists is not re-oriented if the value
            // changes but stays positive.
            if (_gameplayTile.pipe > 0)
            {
                if (_pipe == null)
                {
                    _pipe = Instantiate(pipePrefab, _gameplayTile.GetSurfacePosition(), Quaternion.identity, transform).GetComponent<ViewPipe>();
                    _pipe.SetPipeDirection(_gameplayTile.pipe % 2 == 0);

                    if (playWater)
                    {
                        // The water effect plays only when the pipe is first created with
                        // playWater set.
                        _pipe.GetComponentInChildren<BuildingEffect>().PlayEffect();
                    }
                }
            }
            else if (_pipe)
            {
                Destroy(_pipe.gameObject);
                _pipe = null;
            }
        }
    }
}
