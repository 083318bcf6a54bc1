/*
 * Turns tile decorations into flat distant-view images. Decorators enqueue themselves, and each
 * frame Update drains the queue within a time budget. For each decorator, UpdateLodSprite moves
 * its renderers onto a private layer and has a disabled camera render them into that tile's cell
 * of one shared render texture. It then calls back CreateLodMesh and restores the renderers. The
 * quads that show those cells come from a capped pool, and GetLodMaterial picks cutout or
 * transparent shading by tile type.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Framework;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;
using Debug = UnityEngine.Debug;
using Type = Model.Type;

namespace View.Decor
{
    public class LodSpriteAtlas : MonoSingleton<LodSpriteAtlas>
    {
        /// <summary>
        /// Enum order sets the size: side = 2^(10 + index), e.g. Square1024 gives 1024 and
        /// Square8192 gives 8192.
        /// </summary>
        private enum TextureWidth
        {
            Square1024,
            Square2048,
            Square4096,
            Square8192
        }
        
        [SerializeField] private TextureWidth textureWidth;
        /// <summary>
        /// RenderToAtlas initializes on demand if this is still false.
        /// </summary>
        private bool _isInitialized = false;
        private RenderTexture _spriteAtlas;
        private Camera _lodCamera;
        private Material _lodMaterialCutout;
        private Material _lodMaterialTransparent;
        public Mesh lodMesh;
        public Type[] excludedLodTypes;
        public Type[] cutoutLodTypes;

        public float lodScreenRelativeTransitionHeight = 0.4f;
        /// <summary>
        /// Returned quads beyond this count are destroyed instead of kept.
        /// </summary>
        private int _maxPoolItems = 128;
        
        private float _switchTime;
        private bool _isShowingLod;

        private Queue<GameplayTileDecorator> _lodQueue;
        private Stopwatch _frameTimer;
        private Stack<LodSprite> _lodMeshPool;
        private Transform _lodPoolParent;

        public override void Awake()
        {
            base.Awake();
            Initialize();
        }

        private void Initialize()
        {
            int textureDimension = Mathf.RoundToInt(Mathf.Pow(2, 10+(int) textureWidth));
            // Has a 24-bit depth buffer, so overlapping props in a cell are depth-tested when
            // rendered.
            _spriteAtlas = new RenderTexture(textureDimension, textureDimension, 24, RenderTextureFormat.Default);
            _isInitialized = true;
            GameObject camObject = new GameObject("LodCamera");
            _lodCamera = camObject.AddComponent<Camera>();
            // Starts from the main camera's settings, then is limited to the LodObjects layer and
            // writes only into the atlas.
            _lodCamera.CopyFrom(Camera.main);
            _lodCamera.cullingMask = LayerMask.GetMask("LodObjects");
            _lodCamera.targetTexture = _spriteAtlas;
            float sizeCap = 0.9f;
            // Gives a view height of 1.8 units, matching the quad built below (0.9 wide, then
            // scaled by 2 in CreateLodMesh).
            _lodCamera.orthographicSize = sizeCap;
            // Disabled so it draws only when Render is called explicitly.
            _lodCamera.enabled = false;
            _lodCamera.nearClipPlane = 0.01f;
            _lodCamera.farClipPlane = 12;
            _lodCamera.clearFlags = CameraClearFlags.SolidColor;
            // A clear background keeps the area around the props transparent.
            _lodCamera.backgroundColor = Color.clear;

            _lodMaterialCutout = new Material(Shader.Find("LodSprite"));
            _lodMaterialCutout.mainTexture = _spriteAtlas;
            _lodMaterialCutout.enableInstancing = true;
            // Set on the quad materials; the source materials have this keyword switched off only
            // while they are rendered into the atlas.
            _lodMaterialCutout.EnableKeyword("_SHADOWS_ON");
            
            _lodMaterialTransparent = new Material(Shader.Find("LodSpriteTransparent"));
            _lodMaterialTransparent.mainTexture = _spriteAtlas;
            _lodMaterialTransparent.enableInstancing = true;
            _lodMaterialTransparent.EnableKeyword("_SHADOWS_ON");
            
            // Quad sized by sizeCap so it frames the same area as the camera. Its UVs span the
            // whole texture; the _ScaleOffset values set per quad match the tile's cell.
            lodMesh = new Mesh()
            {
                name = "LodQuad",
                vertices = new[]
                {
                    new Vector3(-0.5f, 0.5f, 0) * sizeCap,
                    new Vector3(0.5f, 0.5f, 0) * sizeCap,
                    new Vector3(0.5f, -0.5f, 0) * sizeCap,
                    new Vector3(-0.5f, -0.5f, 0) * sizeCap
                },
                triangles = new[]
                {
                    0, 1, 2, 2, 3, 0
                },
                uv = new[]
                {
                    new Vector2(0, 1),
                    new Vector2(1, 1),
                    new Vector2(1, 0),
                    new Vector2(0, 0)
                }
            };
            _lodQueue = new Queue<GameplayTileDecorator>(128);
            _lodMeshPool = new Stack<LodSprite>(_maxPoolItems);
            // Holds inactive pooled quads, and new ones until they are parented to a tile.
            GameObject poolObject = new GameObject("LODPoolHolder");
            _lodPoolParent = poolObject.transform;
        }

        public void RenderToAtlas(GameplayTileDecorator tileDecorator)
        {
            if (!_isInitialized)
            {
                Initialize();
            }
            
            View.Tiles.Gameplay.GameplayTile tile = tileDecorator.gameplayTile;
            
            //Get the camera-relative offset direction
            Vector3 cameraOffsetDirection = -MonoSingleton<CameraController>.Instance.MainCamera.transform.forward;

            // The camera stands 5 units back along the view direction from a point 0.25 units,
            // plus the type's ground offset, above the tile surface.
            float cameraHeight = 0.25f;
            _lodCamera.transform.position = tile.GetSurfacePosition() + Vector3.up*(cameraHeight+Tiles.New.Landscape.TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(tile.type, tile.UnderlyingTile.oldType)) + cameraOffsetDirection * 5;
            
            float normalise = 1.0f/64.0f;
            // The atlas is a 64 by 64 grid of cells addressed by tile X and Z; tile (10, 3)
            // renders into the viewport rect starting at (0.15625, 0.046875) with side 0.015625.
            _lodCamera.rect = new Rect(normalise*tile.X, normalise * tile.Z, normalise, normalise);
            
            // Render then draws only this viewport of the shared atlas.
            _lodCamera.SetTargetBuffers(_spriteAtlas.colorBuffer, _spriteAtlas.depthBuffer);
            _lodCamera.Render();
        }

        public Material GetLodMaterial(Type tileType)
        {
            // Listed cutout types get the cutout shader; every other type gets the transparent
            // one.
            if (cutoutLodTypes.Contains(tileType))
            {
                return _lodMaterialCutout;
            }

            return _lodMaterialTransparent;
        }

        private void Update()
        {
            CheckQueueForLods();
        }

        private void CheckQueueForLods()
        {
            // The loop runs while fewer than 10 decorators have been handled or less than 5 ms has
            // passed. So it handles at least 10 per frame and keeps going until 5 ms, stopping
            // early only when the queue empties.
            int minFramesToProcess = 10;
            float maxFrameTimeMs = 5f;
            
            if(_lodQueue.Count<1)
                return;
            
            //Start timer
            if (_frameTimer == null)
                _frameTimer = Stopwatch.StartNew();
            else
                _frameTimer.Restart();
             
            //Process any queued sprites up to a maximum of x ms per frame or until queue of sprites
            for (int i = 0; i < minFramesToProcess || _frameTimer.ElapsedMilliseconds < maxFrameTimeMs; i++)
            {
                if (_lodQueue.Count < 1)
                {
                    // The timer is reset on an empty queue; the next frame with work restarts it.
                    _frameTimer.Reset();
                    return;
                }
                
                GameplayTileDecorator tileDecorator = _lodQueue.Dequeue();
                UpdateLodSprite(tileDecorator);
            }
        }

        /// <summary>
        /// A decorator queued twice is processed twice.
        /// </summary>
        public void QueueLodSprite(GameplayTileDecorator gameplayTileDecorator)
        {
            _lodQueue.Enqueue(gameplayTileDecorator);
        }

        public LodSprite GetSpriteFromPool()
        {
            // Reused quads are reactivated; they stay under the pool holder until CreateLodMesh
            // reparents them.
            if (_lodMeshPool.Count > 0)
            {
                LodSprite returnSprite = _lodMeshPool.Pop();
                returnSprite.gameObject.SetActive(true);
                return returnSprite;
            }
            
            GameObject lodSpriteMesh = new GameObject("LodObject")
            {
                transform =
                {
                    parent = _lodPoolParent
                }
            };
            MeshFilter lodMeshFilter = lodSpriteMesh.AddComponent<MeshFilter>();
            MeshRenderer lodRenderer = lodSpriteMesh.AddComponent<MeshRenderer>();
            LodSprite sprite = lodSpriteMesh.AddComponent<LodSprite>();
            lodMeshFilter.sharedMesh = lodMesh;
            sprite.meshRenderer = lodRenderer;
            // The flat image neither casts nor receives shadows.
            lodRenderer.shadowCastingMode = ShadowCastingMode.Off;
            lodRenderer.receiveShadows = false;
            return sprite;
        }

        public void ReturnToPool(LodSprite sprite)
        {
            // Keeps at most _maxPoolItems inactive quads; extra ones are destroyed.
            if (_lodMeshPool.Count < _maxPoolItems)
            {
                _lodMeshPool.Push(sprite);   
                sprite.transform.parent = _lodPoolParent;
                sprite.gameObject.SetActive(false);
            }
            else
            {
                Destroy(sprite.gameObject);
            }
        }

        /// <summary>
        /// Sets the renderers for that gameplay tile decorator to the lod layer and renders it in a to single lod atlas.
        /// </summary>
        private void UpdateLodSprite(GameplayTileDecorator gameplayTileDecorator)
        {
            // Excluded types never get atlas images or quads.
            if(Instance.excludedLodTypes.Contains(gameplayTileDecorator.gameplayTile.type))
                return;

            // Layers and positions are saved per index so they can be restored after rendering;
            // null renderers are skipped and keep default entries.
            int[] originalLayers = new int[gameplayTileDecorator.renderers.Count];
            Vector3[] originalPositions = new Vector3[gameplayTileDecorator.renderers.Count];

            for (int i = 0; i < originalLayers.Length; i++)
            {
                if(gameplayTileDecorator.renderers[i] == null)
                    continue;
                Renderer curRenderer = gameplayTileDecorator.renderers[i];
                originalLayers[i] = curRenderer.gameObject.layer;
                // Moving to LodObjects makes the renderer visible to the atlas camera, whose
                // culling mask holds only that layer.
                curRenderer.gameObject.layer = LayerMask.NameToLayer("LodObjects");
                originalPositions[i] = curRenderer.transform.position;
                // Each renderer is moved to the tile's surface point, the point the atlas camera
                // is placed from.
                curRenderer.transform.position = gameplayTileDecorator.gameplayTile.GetSurfacePosition();
            }

            foreach (Renderer curRenderer in gameplayTileDecorator.renderers)
            {
                if(curRenderer == null)
                    continue;
                foreach (Material material in curRenderer.sharedMaterials)
                {
                    // Materials are shared, so this affects every object using them until the
                    // keyword is enabled again below, after rendering.
                    material.DisableKeyword("_SHADOWS_ON");
                }
            }

            Instance.RenderToAtlas(gameplayTileDecorator);
            
            foreach (Renderer curRenderer in gameplayTileDecorator.renderers)
            {
                if(curRenderer == null)
                    continue;
                foreach (Material material in curRenderer.sharedMaterials)
                {
                    material.EnableKeyword("_SHADOWS_ON");
                }
            }
            
            // The quad is built while the renderers are still moved; CreateLodMesh reads tile data
            // and the camera, not their positions.
            gameplayTileDecorator.CreateLodMesh();
            
            for (int i = 0; i < originalLayers.Length; i++)
            {
                if(gameplayTileDecorator.renderers[i] == null)
                    continue;
                // Restored in the same call, so the moves never reach a frame drawn by the main
                // camera.
                gameplayTileDecorator.renderers[i].gameObject.layer = originalLayers[i];
                gameplayTileDecorator.renderers[i].transform.position = originalPositions[i];
            }
        }
    }
}
