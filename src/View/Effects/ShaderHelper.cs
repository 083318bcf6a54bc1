/*
 * Sets up and drives shared shader state around the main camera. Awake publishes cloud, wind,
 * outline and ocean values as shader globals and, in play mode only, builds a hidden object camera
 * and the per-tile terrain and water mask textures that the terrain, water, underwater and beach
 * slope materials sample. In play mode, each LateUpdate copies the main camera's projection to the
 * object camera, publishes camera height and a 0–1 zoom progress, and rebuilds the outline
 * textures when the screen size changes. OnRenderImage renders the object camera into a mask, runs
 * the frame through three OutlineMaterial passes and writes the result. Other code paints tiles
 * into the masks through DrawToTerrainMask and DrawToWaterMask, and camera pre/post-render hooks
 * turn shadows off for every camera except the main and perspective ones.
 */
#region

using Config;
using Controller;
using DG.Tweening;
using Framework;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Utils;
using View.Handlers;

#endregion

namespace View.Effects {
    /// <summary>
    /// Awake reads the Camera and CameraController from this same GameObject, so the component must
    /// sit on the main camera object.
    /// </summary>
    public class ShaderHelper : MonoSingleton<ShaderHelper> {
        #region Constants

        // PreRender effect mask
        [SerializeField] private int RTDownSample = 1;
        [SerializeField] private int BlurDownSample = 1;

        // Terrain mask
        [SerializeField] private int TerrainMaskResolution = 4; // in px per tile

        // Water mask
        [SerializeField] private int WaterMaskResolution = 4; // in px per tile

        // Shader property IDs
        private static readonly int BlurBuffer = Shader.PropertyToID("_BlurBuffer");
        private static readonly int CloudStrength = Shader.PropertyToID("_CloudStrength");
        private static readonly int Mask = Shader.PropertyToID("_Mask");
        private static readonly int WaterMask = Shader.PropertyToID("_WaterMask");
        private static readonly int CameraZoomProgress = Shader.PropertyToID("_CameraZoomProgress");
        private static readonly int CameraHeight = Shader.PropertyToID("_CameraHeight");

        /// <summary>
        /// Published once in Awake as _WindTexture, with WindTexture_ST as its tiling/offset
        /// vector; CloudShadow and CloudShadow_ST are handled the same way.
        /// </summary>
        public Texture2D WindTexture;
        public Vector4 WindTexture_ST;
        public Texture2D CloudShadow;
        public Vector4 CloudShadow_ST;

        public bool SaveDebugTextures;

        [System.Serializable]
        public struct ClimateParameterColours {
            public ClimateParameter climateParameter;
            [ColorUsage(true, true)] public Color upColour;
            [ColorUsage(true, true)] public Color downColour;
        }

        [SerializeField] private Shader ObjectShader;
        [SerializeField] private Material OutlineMaterial;
        [SerializeField] private Material TerrainMaterial;
        [SerializeField] private Material WaterMaterial;
        [SerializeField] private Material UnderwaterMaterial;
        [SerializeField] private Material BeachSlopeMaterial;

        /// <summary>
        /// Only Awake pushes these four values to the outline shader globals, so edits after Awake
        /// are not picked up by this class.
        /// </summary>
        [SerializeField] private Color _outlineColour;
        [SerializeField] private float _outlineWidth;
        [SerializeField] private float _minCameraHeight;
        [SerializeField] private float _maxCameraHeight;
        [SerializeField] private Material colorToRTMaterial;
        /// <summary>
        /// When assigned, these prebuilt masks replace the generated ones and the matching mask
        /// RenderTexture field stays null.
        /// </summary>
        [SerializeField] private Texture2D _startingTerrainMask;
        [SerializeField] private Texture2D _startingWaterMask;

        /// <summary>
        /// Holds the folded value written by SetCloudStrength.
        /// </summary>
        private float _cloudStrength;

        private Camera _mainCamera;
        private Camera _reflectionCamera;
        private Camera _perspectiveCamera;
        /// <summary>
        /// Created disabled in play-mode Awake and rendered by hand in OnRenderImage; it is null in
        /// edit mode, which is why LateUpdate and OnRenderImage return early there.
        /// </summary>
        private Camera _objectCamera;
        private CameraController _cameraController;
        private RenderTexture _objectTexture;
        private RenderTexture _depthTexture;
        private RenderTexture _terrainMaskTexture;
        private RenderTexture _waterMaskTexture;
        private Vector2 _screenSize;
        /// <summary>
        /// Set only by ForceInitOutlineTextures; while true, OnRenderImage sizes its blur buffers
        /// from _screenshotSize instead of the screen.
        /// </summary>
        private bool _isScreenshot;
        private Vector2Int _screenshotSize;

        /// <summary>
        /// Captured in Awake and written back after each camera render by PostRenderShadows.
        /// </summary>
        private ShadowQuality _originalShadowSettings;

        [System.Serializable]
        private struct RegionColourGroup {
            public Color Ocean;
            public Color DeepOcean;

            public Color DirtyAndDry;
            public Color DeepDirtyAndDry;

            public Color Wetland;
            public Color DeepWetland;

            public Color River;
            public Color DeepRiver;

            /// <summary>
            /// Lets values serialized under the old field name load into the renamed field.
            /// </summary>
            [FormerlySerializedAs("MangroveAndKelp")]
            public Color MangroveAndLagoon;
            [FormerlySerializedAs("DeepMangroveAndKelp")]
            public Color DeepMangroveAndLagoon;

            public Color Oil;
        }

        [SerializeField] [Space] private RegionColourGroup TemperateWaterColours;
        [SerializeField] private RegionColourGroup TropicalWaterColours;
        [SerializeField] private RegionColourGroup PolarWaterColours;
        [SerializeField] private RegionColourGroup CityWaterColours;

        /// <summary>
        /// Region used for water colours only when GameController.Instance is null.
        /// </summary>
        [SerializeField] private Model.Region TestRegion;

        #endregion

        public override void Awake() {
            base.Awake();

            //If another instance already exists, destroy this duplicate.
            if (Instance && Instance != this) {
                // Destroy(this) removes only this component, leaving the GameObject and its
                // camera; returning stops the duplicate from overwriting the globals.
                Destroy(this);
                return;
            }

            _mainCamera = GetComponent<Camera>();
            _cameraController = GetComponent<CameraController>();
            // The perspective camera is optional; when none is found, the main camera is the only
            // one that keeps shadows.
            var targetingCamera = FindObjectOfType<UiHelpers.PerspectiveCameraUI>();
            if (targetingCamera) {
                _perspectiveCamera = targetingCamera.GetComponent<Camera>();
            }

            //Setup shader global variables
            Shader.SetGlobalTexture("_CloudShadow", CloudShadow);
            Shader.SetGlobalVector("_CloudShadow_ST", CloudShadow_ST);

            // Without a WeatherHandler, the _CloudStrength global is left at whatever value it
            // already had.
            if (WeatherHandler.Instance != null) {
                SetCloudStrength(WeatherHandler.Instance.CloudStrengthSunny);
            }

            Shader.SetGlobalTexture("_WindTexture", WindTexture);
            Shader.SetGlobalVector("_WindTexture_ST", WindTexture_ST);

            Shader.SetGlobalColor("_OutlineCol", _outlineColour);
            Shader.SetGlobalFloat("_OutlineWidth", _outlineWidth);
            Shader.SetGlobalFloat("_OutlineCamHeightMin", _minCameraHeight);
            Shader.SetGlobalFloat("_OutlineCamHeightMax", _maxCameraHeight);

            Shader.SetGlobalFloat("_OceanHeight", -0.5001f);

            //Setup shadow settings
            _originalShadowSettings = QualitySettings.shadows;

            // The globals above are set in edit mode too; cameras and render textures are created
            // only while playing.
            if (!Application.isPlaying) return;

            // InitializeOutlineAndHighlights must run first in play mode, because it creates
            // _objectCamera, which later per-frame code depends on.
            InitializeOutlineAndHighlights();
            InitializeTerrainMask();
            InitializeWaterMask();

            //Set cached values
            _screenSize = new Vector2(Screen.width, Screen.height);
        }

        #region Monobehavior Callbacks

        private void Start() {
            // Runs in Start, which Unity calls after every Awake in the scene, so GameController's
            // region is readable by then.
            UpdateWaterColours();
        }

        private void LateUpdate() {
            if (!Application.isPlaying) {
                return;
            }

            // Forwards the main camera's live projection values each frame.
            UpdateScreenSizes(_mainCamera.orthographicSize, _mainCamera.fieldOfView);
        }

        /// <summary>
        /// Also called by UpdateCameraForPhoto with explicit values instead of the main camera's.
        /// </summary>
        private void UpdateScreenSizes(float orthographicSize, float fieldOfView) {
            _objectCamera.fieldOfView = fieldOfView;
            _objectCamera.orthographicSize = orthographicSize;

            //Set Camera Height
            Shader.SetGlobalFloat(CameraHeight, transform.position.y);

            //Set Zoom Progress
            var cameraZoomProgress = 1f - Mathf.Clamp01((orthographicSize - _cameraController.minOrthoSize) /
                (_cameraController.maxOrthoSize - _cameraController.minOrthoSize));
            // Zoom progress is 1 at minOrthoSize and 0 at maxOrthoSize, clamped outside that
            // range; with min 5, max 25 and size 10 it is 1 - 5/20 = 0.75.
            Shader.SetGlobalFloat(CameraZoomProgress, cameraZoomProgress);

            // A resize rebuilds the outline textures at the new size before the cache is updated,
            // so the rebuild happens once per change.
            if (Screen.width != _screenSize.x || Screen.height != _screenSize.y)
            {
                OnScreenChange();
                _screenSize = new Vector2(Screen.width, Screen.height);
            }
        }

        protected void OnEnable() {
            // Camera.onPreRender and onPostRender fire for every camera, so the shadow toggling
            // follows this component's enabled state.
            Camera.onPreRender += PreRenderShadows;
            Camera.onPostRender += PostRenderShadows;
        }

        private void OnDisable() {
            Camera.onPreRender -= PreRenderShadows;
            Camera.onPostRender -= PostRenderShadows;
        }

        /// <summary>
        /// Frees the GPU memory of any render textures this instance created; the mask textures are
        /// null when starting masks were used.
        /// </summary>
        private void OnDestroy() {
            if (_objectTexture != null) {
                _objectTexture.Release();
            }

            if (_depthTexture != null) {
                _depthTexture.Release();
            }

            if (_terrainMaskTexture != null) {
                _terrainMaskTexture.Release();
            }

            if (_waterMaskTexture != null) {
                _waterMaskTexture.Release();
            }
        }

        private void OnRenderImage(RenderTexture src, RenderTexture dest) {
            // In edit mode, or while the ending video plays, the frame is copied through
            // unchanged; this line requires EndingScreenHandler.Instance to exist.
            if (!Application.isPlaying || EndingScreenHandler.Instance.IsPlayingVideo) {
                Graphics.Blit(src, dest);
                return;
            }

            // Fills _objectTexture with Highlight-layer objects before the outline passes sample
            // it through _ObjectTexture.
            _objectCamera.Render(); //Masking

            // Blurs _mainCamera
            var downSample = RTDownSample * 2;
            var rtW = (_isScreenshot ? _screenshotSize.x : Screen.width) / downSample;
            var rtH = (_isScreenshot ? _screenshotSize.y : Screen.height) / downSample;
            var blur = RenderTexture.GetTemporary(rtW, rtH, 0, RenderTextureFormat.ARGB32);
            var blur2 = RenderTexture.GetTemporary(rtW, rtH, 0, RenderTextureFormat.ARGB32); //RenderTextureFormat.ARGBFloat doesn't work

            // Passes 0 and 1 chain the source through two temporary buffers; blur2 is then bound
            // as _BlurBuffer so pass 2 can read it while drawing the source into dest.
            Graphics.Blit(src, blur, OutlineMaterial, 0);
            Graphics.Blit(blur, blur2, OutlineMaterial, 1);

            OutlineMaterial.SetTexture(BlurBuffer, blur2);

            Graphics.Blit(src, dest, OutlineMaterial, 2);

            // Temporaries go back to Unity's pool every frame, after pass 2 has read blur2.
            RenderTexture.ReleaseTemporary(blur);
            RenderTexture.ReleaseTemporary(blur2);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clamps to 0..1, then folds values above 0.5 back down so the result peaks at 0.5: 0.3
        /// stays 0.3, 0.8 becomes 0.2, 1.0 and -2 both become 0.
        /// </summary>
        public void SetCloudStrength(float newStrength) {
            var convertedStrength = Mathf.Clamp01(newStrength);
            if (convertedStrength > 0.5f) {
                convertedStrength = 1.0f - convertedStrength;
            }

            _cloudStrength = convertedStrength;
            Shader.SetGlobalFloat(CloudStrength, _cloudStrength);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// One tile maps to 1/MapSize of the mask's UV range, offset by half a tile; with MapSize
        /// 100 the scale is 0.01 and the offset 0.005.
        /// </summary>
        private void InitializeTerrainMask() {
            if (_startingTerrainMask != null) {
                //Initialize with an existing mask
                float mapScale = 1.0f / GameConstants.MapSize;
                float mapOffset = mapScale / 2.0f;

                TerrainMaterial.SetTexture(Mask, _startingTerrainMask);
                TerrainMaterial.SetTextureScale(Mask, new Vector2(mapScale, mapScale));
                TerrainMaterial.SetTextureOffset(Mask, new Vector2(mapOffset, mapOffset));
                return;
            }

            //Initialize terrain mask
            var maskW = GameConstants.MapSize * TerrainMaskResolution;
            _terrainMaskTexture = new RenderTexture(maskW, maskW, 0, RenderTextureFormat.ARGB32);
            _terrainMaskTexture.name = "TerrainMask";
            // The terrain mask repeats at its edges, while the water mask set up below clamps.
            _terrainMaskTexture.wrapMode = TextureWrapMode.Repeat;
            // Clearing needs the mask to be the active target; the previous target is restored so
            // other rendering this frame is unaffected.
            var oldRt = RenderTexture.active;
            RenderTexture.active = _terrainMaskTexture;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, maskW, 0, maskW);
            // Clears to (0,0,0,0), the same colour DrawToTerrainMask writes for Wasteland.
            GL.Clear(false, true, new Color(0f, 0f, 0f, 0f));
            GL.PopMatrix();
            RenderTexture.active = oldRt;

            float scale = 1.0f / GameConstants.MapSize;
            float offset = scale / 2.0f;

            TerrainMaterial.SetTexture(Mask, _terrainMaskTexture);
            TerrainMaterial.SetTextureScale(Mask, new Vector2(scale, scale));
            TerrainMaterial.SetTextureOffset(Mask, new Vector2(offset, offset));
        }

        /// <summary>
        /// Binds one mask to the water, underwater and beach slope materials with the same scale
        /// and offset, so all three read the same pixel for a tile.
        /// </summary>
        private void InitializeWaterMask() {
            if (_startingWaterMask != null) {
                //Initialize with an existing mask
                float mapScale = 1.0f / GameConstants.MapSize;
                float mapOffset = mapScale / 2.0f;

                WaterMaterial.SetTexture(WaterMask, _startingWaterMask);
                WaterMaterial.SetTextureScale(WaterMask, new Vector2(mapScale, mapScale));
                WaterMaterial.SetTextureOffset(WaterMask, new Vector2(mapOffset, mapOffset));

                UnderwaterMaterial.SetTexture(WaterMask, _startingWaterMask);
                UnderwaterMaterial.SetTextureScale(WaterMask, new Vector2(mapScale, mapScale));
                UnderwaterMaterial.SetTextureOffset(WaterMask, new Vector2(mapOffset, mapOffset));

                BeachSlopeMaterial.SetTexture(WaterMask, _startingWaterMask);
                BeachSlopeMaterial.SetTextureScale(WaterMask, new Vector2(mapScale, mapScale));
                BeachSlopeMaterial.SetTextureOffset(WaterMask, new Vector2(mapOffset, mapOffset));
                return;
            }

            // Initialize water mask
            var maskW = GameConstants.MapSize * WaterMaskResolution;
            _waterMaskTexture = new RenderTexture(maskW, maskW, 0, RenderTextureFormat.ARGB32);
            _waterMaskTexture.name = "WaterMask";
            _waterMaskTexture.wrapMode = TextureWrapMode.Clamp;
            var oldRt = RenderTexture.active;
            RenderTexture.active = _waterMaskTexture;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, maskW, 0, maskW);
            GL.Clear(false, true, new Color(0f, 0f, 0f, 0f));
            GL.PopMatrix();
            RenderTexture.active = oldRt;

            float scale = 1.0f / GameConstants.MapSize;
            float offset = scale / 2.0f;

            Debug.Log("initialized water mask texture");
            WaterMaterial.SetTexture(WaterMask, _waterMaskTexture);
            WaterMaterial.SetTextureScale(WaterMask, new Vector2(scale, scale));
            WaterMaterial.SetTextureOffset(WaterMask, new Vector2(offset, offset));


            UnderwaterMaterial.SetTexture(WaterMask, _waterMaskTexture);
            UnderwaterMaterial.SetTextureScale(WaterMask, new Vector2(scale, scale));
            UnderwaterMaterial.SetTextureOffset(WaterMask, new Vector2(offset, offset));

            BeachSlopeMaterial.SetTexture(WaterMask, _waterMaskTexture);
            BeachSlopeMaterial.SetTextureScale(WaterMask, new Vector2(scale, scale));
            BeachSlopeMaterial.SetTextureOffset(WaterMask, new Vector2(offset, offset));
        }

        /// <summary>
        /// The object camera is parented to this transform so it follows the main camera. CopyFrom
        /// copies settings only at this moment, and LateUpdate keeps its field of view and
        /// orthographic size in step afterwards.
        /// </summary>
        private void InitializeOutlineAndHighlights() {
            var objectCameraGo = new GameObject("ObjectCamera");
            objectCameraGo.transform.parent = transform;

            _objectCamera = objectCameraGo.AddComponent<Camera>();
            _objectCamera.CopyFrom(_mainCamera);
            // Must run after _objectCamera is assigned, because InitializeOutlineTextures sets
            // that camera's target buffers.
            InitializeOutlineTextures(Screen.width, Screen.height);

            _objectCamera.clearFlags = CameraClearFlags.SolidColor;
            // Uses the main camera's culling mask with the Highlight layer added through the With
            // extension.
            _objectCamera.cullingMask = ((LayerMask)_mainCamera.cullingMask).With(LayerMask.NameToLayer("Highlight"));
            _objectCamera.backgroundColor = new Color(0, 0, 0, 0);
            _objectCamera.SetTargetBuffers(_objectTexture.colorBuffer, _depthTexture.depthBuffer);
            // Each object is drawn with the ObjectShader subshader whose RenderType tag matches
            // its own; objects with no match are not drawn into the mask.
            _objectCamera.SetReplacementShader(ObjectShader, "RenderType");
            _objectCamera.enabled = false;
        }

        /// <summary>
        /// Called by UpdateScreenSizes when the screen size changes; rebuilds the outline textures
        /// at the current screen size.
        /// </summary>
        public void OnScreenChange() {
            InitializeOutlineTextures(Screen.width, Screen.height);
        }

        /// <summary>
        /// This should only really be used when we're taking a screenshot (camera transform at the time matters)
        /// </summary>
        public void ForceInitOutlineTextures(int width, int height, bool isScreenshot) {
            // The flag stays set until this is called again with false, and it changes how
            // OnRenderImage sizes its blur buffers.
            _isScreenshot = isScreenshot;
            _screenshotSize = new Vector2Int(width, height);
            InitializeOutlineTextures(width, height);
        }

        /// <summary>
        /// Syncs the object camera to the given projection, which can also trigger OnScreenChange,
        /// then rebuilds the textures at the photo size; it does not touch _isScreenshot.
        /// </summary>
        public void UpdateCameraForPhoto(int width, int height, float orthographicSize, float fieldOfView) {
            UpdateScreenSizes(orthographicSize, fieldOfView);
            InitializeOutlineTextures(width, height);
        }

        /// <summary>
        /// Releases the previous pair first, then allocates a single-channel R8 mask divided by
        /// RTDownSample and a full-size 24-bit depth texture. It then rebinds the camera targets
        /// and the _ObjectTexture and _ObjectDepth properties to the new pair, so none of them
        /// points at released textures.
        /// </summary>
        private void InitializeOutlineTextures(int width, int height) {
            if (_objectTexture != null) {
                _objectTexture.Release();
            }

            if (_depthTexture != null) {
                _depthTexture.Release();
            }

            _objectTexture =
                new RenderTexture(width / RTDownSample, height / RTDownSample, 0, RenderTextureFormat.R8);
            _objectTexture.name = "Object Mask RenderTexture";

            _depthTexture = new RenderTexture(width, height, 24, RenderTextureFormat.Depth);
            _depthTexture.name = "Depth RenderTexture";

            _objectCamera.SetTargetBuffers(_objectTexture.colorBuffer, _depthTexture.depthBuffer);

            OutlineMaterial.SetTexture("_ObjectTexture", _objectTexture);
            OutlineMaterial.SetTexture("_ObjectDepth", _depthTexture);
        }
        
        /// <summary>
        /// Performs the same steps as InitializeOutlineTextures.
        /// </summary>
        private void InitializeOutlineTexturesWH(int width, int height) {
            if (_objectTexture != null) {
                _objectTexture.Release();
            }

            if (_depthTexture != null) {
                _depthTexture.Release();
            }

            _objectTexture =
                new RenderTexture(width / RTDownSample, height / RTDownSample, 0, RenderTextureFormat.R8);
            _objectTexture.name = "Object Mask RenderTexture";

            _depthTexture = new RenderTexture(width, height, 24, RenderTextureFormat.Depth);
            _depthTexture.name = "Depth RenderTexture";

            _objectCamera.SetTargetBuffers(_objectTexture.colorBuffer, _depthTexture.depthBuffer);
            OutlineMaterial.SetTexture("_ObjectTexture", _objectTexture);
            OutlineMaterial.SetTexture("_ObjectDepth", _depthTexture);
        }

        /// <summary>
        /// Creates a camera that renders only the Reflection layer into a quarter-size texture;
        /// 1920x1080 gives 480x270.
        /// </summary>
        private void InitializeReflection() {
            // Setup reflection camera
            var reflectionCameraGo = new GameObject("ReflectionCamera");
            _reflectionCamera = reflectionCameraGo.AddComponent<Camera>();

            const int SIZE = 4;
            var reflectionTexture = new RenderTexture(Screen.width / SIZE, Screen.height / SIZE, 0,
                RenderTextureFormat.Default);
            reflectionTexture.name = "Reflection RenderTexture";

            _reflectionCamera.CopyFrom(_mainCamera);
            _reflectionCamera.backgroundColor = new Color(0, 0, 0, 0);
            _reflectionCamera.cullingMask =
                LayerMask.GetMask("Reflection");
            _reflectionCamera.targetTexture = reflectionTexture;
        }

        /// <summary>
        /// Mirrors the main camera across the horizontal plane at reflectionPlaneHeight: y' = 2h -
        /// y, so with h 0 a camera at y 10 moves to -10. Pitch is negated and roll turned 180
        /// degrees so the view looks back up at the plane.
        /// </summary>
        private void UpdateReflectionCameraTransform(Camera camera, float reflectionPlaneHeight) {
            // Code is formed from https://docs.unity3d.com/ScriptReference/RenderTexture.html
            Transform origin = _mainCamera.transform;

            // Get the new position based upon the height difference
            var newPosition = origin.position;
            newPosition.y = 2.0f * reflectionPlaneHeight - origin.position.y;

            // Now handle rotation
            var newRotation = origin.rotation.eulerAngles;
            newRotation.z += 180.0f;

            // Now set to camera sizes            
            newRotation.x *= -1;
            Transform newTransform = camera.transform;
            camera.fieldOfView = _mainCamera.fieldOfView;
            camera.orthographicSize = _mainCamera.orthographicSize;
            newTransform.position = newPosition;
            newTransform.rotation = Quaternion.Euler(newRotation);
        }

        /// <summary>
        /// The pixel matrix makes one unit one mask pixel, so each tile is drawn as a square that
        /// is TerrainMaskResolution wide, at tile coordinates times that resolution.
        /// </summary>
        public void DrawToTerrainMask(int tileX, int tileY, TerrainLayer layer) {
            var maskW = GameConstants.MapSize * TerrainMaskResolution;

            var oldRt = RenderTexture.active;
            RenderTexture.active = _terrainMaskTexture;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, maskW, 0, maskW);
            // Each layer writes its own colour through colorToRTMaterial: Wasteland transparent,
            // Soil black, Burnt blue, Grass green, Forest red; any other value draws nothing.
            switch (layer) {
                case TerrainLayer.Wasteland:
                    Graphics.DrawTexture(
                        new Rect(tileX * TerrainMaskResolution, tileY * TerrainMaskResolution,
                            TerrainMaskResolution, TerrainMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, Color.clear, colorToRTMaterial);
                    break;
                case TerrainLayer.Soil:
                    Graphics.DrawTexture(
                        new Rect(tileX * TerrainMaskResolution, tileY * TerrainMaskResolution,
                            TerrainMaskResolution, TerrainMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, Color.black, colorToRTMaterial);
                    break;
                case TerrainLayer.Burnt:
                    Graphics.DrawTexture(
                        new Rect(tileX * TerrainMaskResolution, tileY * TerrainMaskResolution,
                            TerrainMaskResolution, TerrainMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, Color.blue, colorToRTMaterial);
                    break;
                case TerrainLayer.Grass:
                    Graphics.DrawTexture(
                        new Rect(tileX * TerrainMaskResolution, tileY * TerrainMaskResolution,
                            TerrainMaskResolution, TerrainMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, Color.green, colorToRTMaterial);
                    break;
                case TerrainLayer.Forest:
                    Graphics.DrawTexture(
                        new Rect(tileX * TerrainMaskResolution, tileY * TerrainMaskResolution,
                            TerrainMaskResolution, TerrainMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, Color.red, colorToRTMaterial);
                    break;
            }

            // The matrix and the active target are restored, so later drawing in the frame goes
            // back to its previous target.
            GL.PopMatrix();
            RenderTexture.active = oldRt;
        }

        /// <summary>
        /// Works like DrawToTerrainMask, but with water layer colours. DirtyAndDry writes clear,
        /// which matches the initial state. When _startingWaterMask is used, _waterMaskTexture is
        /// null, so nothing is drawn.
        /// </summary>
        public void DrawToWaterMask(int tileX, int tileY, WaterLayer layer) {
            if (_waterMaskTexture == null) return;
            var maskW = GameConstants.MapSize * WaterMaskResolution;

            var oldRt = RenderTexture.active;
            RenderTexture.active = _waterMaskTexture;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, maskW, 0, maskW);
            // Water layers use channel combinations: Ocean red only, MangroveAndLagoon red and
            // green, Wetland red, green and blue, River red plus alpha.
            switch (layer) {
                case WaterLayer.DirtyAndDry:
                    Graphics.DrawTexture(
                        new Rect(tileX * WaterMaskResolution, tileY * WaterMaskResolution,
                            WaterMaskResolution, WaterMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, Color.clear, colorToRTMaterial);
                    break;
                case WaterLayer.Ocean:
                    Graphics.DrawTexture(
                        new Rect(tileX * WaterMaskResolution, tileY * WaterMaskResolution,
                            WaterMaskResolution, WaterMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, new Color(1, 0, 0, 0), colorToRTMaterial);
                    break;
                case WaterLayer.MangroveAndLagoon:
                    Graphics.DrawTexture(
                        new Rect(tileX * WaterMaskResolution, tileY * WaterMaskResolution,
                            WaterMaskResolution, WaterMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, new Color(1, 1, 0, 0), colorToRTMaterial);
                    break;
                case WaterLayer.Wetland:
                    Graphics.DrawTexture(
                        new Rect(tileX * WaterMaskResolution, tileY * WaterMaskResolution,
                            WaterMaskResolution, WaterMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, new Color(1, 1, 1, 0), colorToRTMaterial);
                    break;
                case WaterLayer.River:
                    Graphics.DrawTexture(
                        new Rect(tileX * WaterMaskResolution, tileY * WaterMaskResolution,
                            WaterMaskResolution, WaterMaskResolution), Texture2D.whiteTexture,
                        new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, new Color(1, 0, 0, 1), colorToRTMaterial);
                    break;
            }

            GL.PopMatrix();
            RenderTexture.active = oldRt;
        }

        /// <summary>
        /// Only the main and perspective cameras render with the captured shadow setting; every
        /// other camera, such as the object camera, renders with shadows disabled.
        /// </summary>
        private void PreRenderShadows(Camera cam) {
            QualitySettings.shadows = cam == _mainCamera || cam == _perspectiveCamera
                ? _originalShadowSettings
                : ShadowQuality.Disable;
        }

        /// <summary>
        /// Restores the captured setting after each camera so the global quality value is correct
        /// between renders.
        /// </summary>
        private void PostRenderShadows(Camera cam) {
            QualitySettings.shadows = _originalShadowSettings;
        }

        /// <summary>
        /// Copies each shallow colour and its Deep counterpart, plus the oil colour, into the
        /// matching named WaterMaterial properties.
        /// </summary>
        private void SetWaterColours(RegionColourGroup colourGroup) {
            WaterMaterial.SetColor("_Colour", colourGroup.Ocean);
            WaterMaterial.SetColor("_ColourDirty", colourGroup.DirtyAndDry);
            WaterMaterial.SetColor("_ColourMangrove", colourGroup.MangroveAndLagoon);
            WaterMaterial.SetColor("_ColourRiver", colourGroup.River);
            WaterMaterial.SetColor("_ColourWetland", colourGroup.Wetland);

            WaterMaterial.SetColor("_DeepColour", colourGroup.DeepOcean);
            WaterMaterial.SetColor("_DeepColourDirty", colourGroup.DeepDirtyAndDry);
            WaterMaterial.SetColor("_DeepColourMangrove", colourGroup.DeepMangroveAndLagoon);
            WaterMaterial.SetColor("_DeepColourRiver", colourGroup.DeepRiver);
            WaterMaterial.SetColor("_DeepColourWetland", colourGroup.DeepWetland);

            WaterMaterial.SetColor("_OilColour", colourGroup.Oil);
        }

        private void UpdateWaterColours() {
            // Need separate region in editing scenes
            Model.Region region = GameController.Instance == null
                ? TestRegion
                : GameController.Instance.Region;

            // Temperate, and any region not listed, falls through to the temperate colours.
            switch (region) {
                case Model.Region.Tropical:
                    SetWaterColours(TropicalWaterColours);
                    break;
                case Model.Region.Polar:
                    SetWaterColours(PolarWaterColours);
                    break;
                case Model.Region.City:
                    SetWaterColours(CityWaterColours);
                    break;
                default:
                    SetWaterColours(TemperateWaterColours);
                    break;
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Each value selects one mask colour in DrawToTerrainMask.
        /// </summary>
        public enum TerrainLayer {
            Wasteland,
            Soil,
            Burnt,
            Grass,
            Forest
        }

        /// <summary>
        /// Each value selects one mask colour in DrawToWaterMask.
        /// </summary>
        public enum WaterLayer {
            DirtyAndDry,
            Ocean,
            MangroveAndLagoon,
            Wetland,
            River,
        }

        #endregion
    }
}
