using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Framework;
using Model;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;
using Random = UnityEngine.Random;
using Type = Model.Type;

namespace View.Decor
{
    public class GameplayTileDecorator : SerializedMonoBehaviour
    {
        /// <summary>
        /// Tile types that reuse the decoration of the type they replaced, when that earlier type
        /// is recorded.
        /// </summary>
        [SerializeField] private List<Model.Type> overrideWithPreviousDecorType;
        [SerializeField] private List<TypeWithPrefab> propPrefabList;
        [SerializeField] private List<TypeWithPrefabReplacable> idealPrefabList;
        [SerializeField] private List<RegionWithPrefab> regionSpecificGreeneryList;
        [SerializeField] private List<RegionWithPrefab> regionSpecificGreeneryIdealList;

        [Serializable] public struct RegionWithPrefab
        {
            public Region region;
            public GameObject prefab;
        }
        
        [Serializable] public struct TypeWithPrefab
        {
            public Model.Type type;
            public GameObject prefab;
        }

        [Serializable] public struct TypeWithPrefabReplacable
        {
            public Model.Type type;
            public GameObject prefab;
            public bool replaceOriginalVegetation;
        }

        //properties
        public View.Tiles.Gameplay.GameplayTile gameplayTile => _gameplayTile;

        /// <summary>
        /// Shader property ID cached once; CreateLodMesh writes the atlas cell size and tile
        /// coordinates into it.
        /// </summary>
        private static readonly int ScaleOffset = Shader.PropertyToID("_ScaleOffset");
        
        private Dictionary<Model.Type, GameObject> _prefabLookup;
        /// <summary>
        /// Item1 is the replace flag, Item2 the ideal prefab.
        /// </summary>
        private Dictionary<Model.Type, Tuple<bool,GameObject>> _prefabLookupIdeal;
        private Dictionary<Model.Region, GameObject> _regionGreeneryLookup;
        private Dictionary<Model.Region, GameObject> _regionGreeneryLookupIdeal;

        private View.Tiles.Gameplay.GameplayTile _gameplayTile;

        /// <summary>
        /// Pending delayed ideal spawn; stopped when props are rebuilt and cleared when it
        /// finishes.
        /// </summary>
        private IEnumerator _enableIdealCoroutine;

        /// <summary>
        /// Renderers shown at close range; filled by QueueLod and copied into the LOD group by
        /// SetupLodGroup.
        /// </summary>
        public List<Renderer> renderers;
        public LodSprite lodSprite;
        private LODGroup _lodGroup;
        private Model.Type _previousTileType;

        public void EnablePropsForTile(View.Tiles.Gameplay.GameplayTile tile, Model.Region region, bool startingVisuals)
        {
            Model.Type tileType = tile.type;

            // Old LOD data and the pooled quad are released first because the props they were
            // built from are destroyed below.
            ClearLodDecorators();

            if (lodSprite)
            {
                MonoSingleton<LodSpriteAtlas>.Instance.ReturnToPool(lodSprite);
                lodSprite = null;
            }
            if(transform.childCount > 0)
            {
                // Destroy is deferred to the end of the frame, so the props added below sit next
                // to the old ones until then.
                foreach (Transform child in transform)
                {
                    Destroy(child.gameObject);
                }
                // A pending ideal spawn would otherwise add decor over the new props.
                if (_enableIdealCoroutine != null)
                {
                    StopCoroutine(_enableIdealCoroutine);
                }
            }
            
            // Example: a tile in this list whose underlying old type is Greenery shows the
            // Greenery prop; with no recorded old type it keeps its own.
            if(overrideWithPreviousDecorType.Contains(tileType) && tile.UnderlyingTile.oldType != Type.None)
            {
                tileType = tile.UnderlyingTile.oldType;
            }
            // Types with no entry, or with an empty or destroyed prefab reference, get no props at
            // all.
            if (_prefabLookup.ContainsKey(tileType) && _prefabLookup[tileType])
            {
                bool replaceOriginalVegetation = false;
                if (_gameplayTile.UnderlyingTile.isIdeal)
                {
                    //In some instances, we want to add additional decoration when tiles are ideal e.g. shrubbery around hub towers, greenery going brown when over corn.
                    //In doing the below, you end up with a parent GameObject (this) where the original prop is attached, and the additional decoration for your current
                    //    state.
                    //    e.g A Greenery tile may be specifically supposed to be showing "Post-Hub" shrubbery - the original prop will be instantiated here as a 
                    //    child of this object , and the "Post-Hub" shrubbery will be instantiated as a child of *that* object.
                    //    e.g a Greenery tile over ideal Corn will have the "/Greenery_Corn" prefab instantiated as a child of this gameobject and a 
                    //    "/Greenery_Corn_Ideal" object instantiated as the child of that.
                    if(_prefabLookupIdeal.ContainsKey(tileType) && _prefabLookup[tileType])
                    {
                        GameObject propIdealObject = _prefabLookupIdeal[tileType].Item2;
                        replaceOriginalVegetation = _prefabLookupIdeal[tileType].Item1;
                        if (propIdealObject)
                        {
                            // Replacing ideal prefabs are added at once and set the flag that
                            // suppresses the base prop below. Additive ones are delayed 4 to 5.5
                            // seconds, and skipped entirely for starting visuals.
                            if (replaceOriginalVegetation)
                            {
                                Instantiate(propIdealObject, transform).transform.localPosition = Vector3.zero; 
                            }
                            else
                            {
                                if (!startingVisuals)
                                {
                                    // The coroutine later checks against tile.type, not the
                                    // possibly overridden tileType.
                                    _enableIdealCoroutine =SpawnIdealDecor(tile.type, propIdealObject,1.0f*Random.Range(4.0f, 5.5f));
                                    StartCoroutine(_enableIdealCoroutine);   
                                
                                }   
                            }
                        }
                    }
                    // Region-specific ideal greenery is always additive, so the flag is cleared
                    // and the base prop is still created.
                    if (tileType == Type.Greenery && _regionGreeneryLookupIdeal.ContainsKey(region))
                    {
                        GameObject specificRegionVegetation = _regionGreeneryLookupIdeal[region];
                        replaceOriginalVegetation = false;
                        if (!startingVisuals)
                        {
                            _enableIdealCoroutine =SpawnIdealDecor(tile.type, specificRegionVegetation,1.0f*Random.Range(4.0f, 5.5f));
                            StartCoroutine(_enableIdealCoroutine);   
                            
                        }
                    }
                }

                if (!replaceOriginalVegetation)
                {
                    GameObject propObject = _prefabLookup[tileType];
                    
                    // Greenery uses its region's prefab when one is listed, otherwise the generic
                    // Greenery prop.
                    if (tileType == Type.Greenery && _regionGreeneryLookup.ContainsKey(region))
                    {
                        propObject = _regionGreeneryLookup[region];
                    }
                    
                    // Placed at the decorator's origin so every prop shares the same anchor.
                    Instantiate(propObject, transform).transform.localPosition = Vector3.zero;
                }
            }
        }
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each list must name a type or region at most
        /// once.
        /// </summary>
        private void Awake()
        {
            // The owning tile is found on this object or a parent; its state drives every later
            // choice.
            _gameplayTile = GetComponentInParent<View.Tiles.Gameplay.GameplayTile>();
            _prefabLookup = new Dictionary<Model.Type, GameObject>();
            _prefabLookupIdeal = new Dictionary<Model.Type, Tuple<bool,GameObject>>();
            _regionGreeneryLookup = new Dictionary<Region, GameObject>();
            _regionGreeneryLookupIdeal = new Dictionary<Region, GameObject>();
            foreach (TypeWithPrefab tuple in propPrefabList)
            {
                _prefabLookup.Add(tuple.type, tuple.prefab);
            }
            foreach (TypeWithPrefabReplacable tuple in idealPrefabList)
            {
                _prefabLookupIdeal.Add(tuple.type, new Tuple<bool, GameObject>(tuple.replaceOriginalVegetation, tuple.prefab));
            }
            foreach (RegionWithPrefab regionWithPrefab in regionSpecificGreeneryList)
            {
                _regionGreeneryLookup.Add(regionWithPrefab.region, regionWithPrefab.prefab);
            }
            foreach (RegionWithPrefab regionWithPrefab in regionSpecificGreeneryIdealList)
            {
                _regionGreeneryLookupIdeal.Add(regionWithPrefab.region,regionWithPrefab.prefab);
            }

            renderers = new List<Renderer>(2);
            _previousTileType = Type.None;
        }

        private IEnumerator SpawnIdealDecor(Model.Type idealType, GameObject idealGo, float delay)
        {
            yield return new WaitForSeconds(delay);
            // If the tile changed type during the wait, the ideal decor is dropped.
            if (_gameplayTile.type == idealType)
            {
                Instantiate(idealGo, transform).transform.localPosition = Vector3.zero;   
            }
            // Cleared so a later rebuild does not try to stop a coroutine that has already
            // finished.
            _enableIdealCoroutine = null;
        }

        /// <summary>
        /// Called by LodSpriteAtlas after the tile's decor has been rendered into the atlas; builds
        /// or reuses the quad that stands in for it at distance.
        /// </summary>
        public void CreateLodMesh()
        {
            if (!lodSprite)
            {
                lodSprite = MonoSingleton<LodSpriteAtlas>.Instance.GetSpriteFromPool();
            }

            MaterialPropertyBlock materialPropBlock = new MaterialPropertyBlock();
            float normalise = 1.0f/64.0f;
            // Same 1/64 cell size and tile X/Z as the atlas camera's viewport, e.g. tile (10, 3)
            // gives (0.015625, 0.015625, 10, 3).
            materialPropBlock.SetVector(ScaleOffset, new Vector4(normalise, normalise, _gameplayTile.X, _gameplayTile.Z));
            lodSprite.meshRenderer.sharedMaterial = MonoSingleton<LodSpriteAtlas>.Instance.GetLodMaterial(_gameplayTile.type);
            lodSprite.meshRenderer.SetPropertyBlock(materialPropBlock);
            // Once the quad is parented here, QueueLod has to skip its renderer when collecting
            // props.
            lodSprite.transform.SetParent(transform);

            //Get the camera-relative offset direction
            Vector3 cameraOffsetDirection = -MonoSingleton<CameraController>.Instance.MainCamera.transform.forward;

            // Low vegetation types get a tilted quad from PlaceLodObject, each with its own tilt
            // and extra offsets. Coral, Kelp and all other types get a quad at 45 degrees pushed
            // 0.75 units toward the camera.
            switch (_gameplayTile.type)
            {
                case Type.Greenery:
                    PlaceLodObject(3, 0.25f + Tiles.New.Landscape.TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(_gameplayTile.type, _gameplayTile.UnderlyingTile.oldType), 0, 0);
                    break;
                case Type.Lagoon:
                    PlaceLodObject(3, 0.25f + Tiles.New.Landscape.TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(_gameplayTile.type, _gameplayTile.UnderlyingTile.oldType), 0.6f, 0);
                    break;
                case Type.BeachVegetation:
                    PlaceLodObject(3, 0.25f + Tiles.New.Landscape.TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(_gameplayTile.type, _gameplayTile.UnderlyingTile.oldType), 0.108f, 0.23f);
                    break;
                case Type.Fynbos:
                    PlaceLodObject(20, 0.25f + Tiles.New.Landscape.TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(_gameplayTile.type, _gameplayTile.UnderlyingTile.oldType), 0.1f, 0);
                    break;
                case Type.Coral:
                case Type.Kelp:
                    // Unlike the default case, the tile's surface local position is not added
                    // here.
                    lodSprite.transform.localPosition =  Vector3.up*(0.25f + Tiles.New.Landscape.TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(_gameplayTile.type, _gameplayTile.UnderlyingTile.oldType)) + cameraOffsetDirection*0.75f; ;
                    lodSprite.transform.rotation = Quaternion.Euler(45, 45, 0);
                    lodSprite.transform.localScale = Vector3.one * 2;
                    break;
                default:
                    // Get actual height
                    lodSprite.transform.localPosition = _gameplayTile.GetSurfaceLocalPosition()+ Vector3.up*(0.25f + Tiles.New.Landscape.TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(_gameplayTile.type, _gameplayTile.UnderlyingTile.oldType)) + cameraOffsetDirection*0.75f;
                    lodSprite.transform.rotation = Quaternion.Euler(45, 45, 0);
                    lodSprite.transform.localScale = Vector3.one * 2;
                    break;
            }
            
            SetupLodGroup(lodSprite.meshRenderer);
        }

        /// <summary>
        /// Pulls the quad back along the view direction by an amount set by its height and tilt,
        /// plus 0.05. Example: with tilt 3 and offset 0.25, 0.25 / sin 45 = 0.354, and 0.354 / tan
        /// 48 = 0.318, so the result is -0.268.
        /// </summary>
        private float GetCameraOffset(float tiltAngle, float verticalOffset)
        {
            return -(verticalOffset / Mathf.Sin(45 * Mathf.Deg2Rad) / Mathf.Tan((45 + tiltAngle) * Mathf.Deg2Rad)) +
                   0.05f;
        }

        /// <summary>
        /// Rotates the quad to 90 minus tilt about X and 45 about Y, and stretches it in Y by 1 /
        /// cos(45 - tilt). For Greenery, tilt 3 gives rotation (87, 45, 0) and scale (2, 2.69, 2).
        /// </summary>
        private void PlaceLodObject(float tiltAngle, float verticalOffset, float cameraOffset, float xzOffset)
        {
            Vector3 cameraOffsetDirection = -MonoSingleton<CameraController>.Instance.MainCamera.transform.forward;
            
            float actualVerticalOffset = verticalOffset;
            float actualCameraOffset = GetCameraOffset(tiltAngle, verticalOffset) + cameraOffset;
            // Diagonal unit direction, about (0.707, 0, 0.707), for the extra sideways shift some
            // types need.
            Vector3 xzOffsetDirection = new Vector3( 1, 0, 1).normalized;
            lodSprite.transform.localPosition = _gameplayTile.GetSurfaceLocalPosition() + Vector3.up * actualVerticalOffset + cameraOffsetDirection*actualCameraOffset + xzOffsetDirection*xzOffset;
            lodSprite.transform.rotation = Quaternion.Euler(90 - tiltAngle, 45, 0);
            lodSprite.transform.localScale = new Vector3(1, 1/Mathf.Cos((45-tiltAngle) * Mathf.Deg2Rad), 1) * 2;
        }

        /// <summary>
        /// The LODGroup component is added only once and reused on later rebuilds.
        /// </summary>
        private void SetupLodGroup(Renderer lodRenderer)
        {
            if (!_lodGroup)
            {
                _lodGroup = gameObject.AddComponent<LODGroup>();
                _lodGroup.animateCrossFading = true;
                _lodGroup.fadeMode = LODFadeMode.CrossFade;
            }
            LOD[] lods = new LOD[2];
            // Real props show above the atlas's transition height (0.4 of screen height by
            // default), the quad down to 0.002, and nothing below that.
            lods[0] = new LOD(MonoSingleton<LodSpriteAtlas>.Instance.lodScreenRelativeTransitionHeight,
                renderers.ToArray());
            lods[1] = new LOD(0.002f, new[] {lodRenderer});
            _lodGroup.SetLODs(lods);
            _lodGroup.RecalculateBounds();
        }

        /// <summary>
        /// Must run after the props exist, since it gathers their renderers; the atlas handles this
        /// decorator later in its Update.
        /// </summary>
        public void QueueLod()
        {
            renderers.Clear();
            // Includes renderers on this object and on its active descendants.
            MeshRenderer[] childMeshRenderers = GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer renderer in childMeshRenderers)
            {
                if (renderer != null)
                {
                    // The quad is a child after CreateLodMesh and must not end up in its own
                    // close-range LOD.
                    if (lodSprite == null || renderer.gameObject != lodSprite.gameObject)
                    {
                        renderers.Add(renderer);
                    }
                }
            }
            MonoSingleton<LodSpriteAtlas>.Instance.QueueLodSprite(this);
        }

        /// <summary>
        /// Empties the close-range renderer list and the LOD group's levels before props are
        /// rebuilt.
        /// </summary>
        public void ClearLodDecorators()
        {
            renderers.Clear();
            if (_lodGroup)
            {
                _lodGroup.SetLODs(null);
            }
        }
    }
}
