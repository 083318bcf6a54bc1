/*
 * Builds a texture atlas from tile textures and keeps three map-sized GPU textures that the atlas
 * material samples: an atlas index, a tint and a shadow tint for each map cell. GetAtlasForProfile
 * either loads prebaked data through InitializeAtlasMaterial or assigns every tile type and runs
 * BakeAtlas. Both paths first rebuild the type-to-texture mapping for the region and recreate the
 * GPU textures, then fill _atlasMapping and _indexMap. UpdateTile reads those two maps to write
 * one cell through the compute shader's UpdatePixel kernel, so updates for types other than
 * Wasteland do nothing until one of the two paths has run.
 */
using System.Collections.Generic;
using System.Linq;
using Config;
using Controller;
using Controller.Map;
using Data;
using Extensions;
using Framework;
using Model;
using RenmeVia.Profiles.ProfileSelectors;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Utils;
using View.Tiles.Gameplay;
using Debug = UnityEngine.Debug;

namespace View
{
    public class Atlas : MonoSingleton<Atlas>
    {
        /// <summary>
        /// Border in pixels passed to PadTexture, and also the inset in atlas pixels of each cell's
        /// UV rectangle; divided by the atlas width, it becomes _AtlasPadding.
        /// </summary>
        [SerializeField] private int padding = 8;
        /// <summary>
        /// Side length that every padded texture is resized to, and so the width of one atlas cell.
        /// </summary>
        [SerializeField] private int textureSize = 1024;

        [SerializeField] private AtlasTextureHolder atlasTextureHolder;
        /// <summary>
        /// Tile types that BakeAtlas places in the atlas, filled by AssignTypes, AssignAllTypes or
        /// loaded baked data; it must be set before a bake.
        /// </summary>
        public Type[] supportedTiles;

        [SerializeField] private Texture2D atlasTexture; // CPU side texture assets
        [SerializeField] private Material atlasMaterial; // GPU side atlas splat
        [SerializeField] private ComputeShader atlasCompute; // GPU side update with workaround attempt
        /// <summary>
        /// Read only when InitializeBuffers creates the tint textures, so a change applies from the
        /// next buffer creation on.
        /// </summary>
        public static bool forceLinearRenderTextures = false;

        /// <summary>
        /// Only together with an assigned atlasSelector does this let GetAtlasForProfile use
        /// prebaked data instead of baking at runtime.
        /// </summary>
        [SerializeField] private bool useAtlasSelector;

        [SerializeField] private AtlasSelector atlasSelector;

        private RenderTexture _indexTexture; // Actively edited GPU side index texture export
        private RenderTexture _tintTexture; // Actively edited GPU side tint
        private RenderTexture _shadowTintTexture; // Actively edited GPU side tint

        private Dictionary<Type, int> _indexMap; // Atlas index of Types
        private AtlasTextureUtil atlasTextureUtil;

        private AtlasProfileDataSelector atlasProfileSelector;

        /// <summary>
        /// Rebuilt from scratch for each region by AddTexturesToTypes; all tile types listed in the
        /// same holder element map to one AtlasData.
        /// </summary>
        private Dictionary<Type, AtlasTextureHolder.AtlasData> _atlasMapping; // Type to atlas data

        public RenderTexture IndexTexture => _indexTexture;
        public Dictionary<Type, AtlasTextureHolder.AtlasData> AtlasMapping => _atlasMapping;

        // Atlas internals
        static readonly int AtlasIdx = Shader.PropertyToID("_Atlas");
        static readonly int AtlasPadding = Shader.PropertyToID("_AtlasPadding");
        static readonly int MapSize = Shader.PropertyToID("_MapSize");
        static readonly int AtlasWidth = Shader.PropertyToID("_AtlasWidth");

        /// <summary>
        /// Releases the earlier index, tint and shadow tint textures before allocating, so a rebake
        /// through BakeAtlas or InitializeAtlasMaterial does not stack GPU allocations.
        /// </summary>
        private void InitializeBuffers()
        {
            ReleaseBuffers();
            // The float format can hold the -1 index that UpdateTile sends for Wasteland, and
            // enableRandomWrite lets the compute shader write into the texture. Point filtering
            // with no mipmaps keeps a sample from blending two neighbouring indices into a value
            // that names no texture.
            _indexTexture = new RenderTexture(GameConstants.MapSize, GameConstants.MapSize, 0,
                RenderTextureFormat.ARGBFloat) { name = "IndexTexture", enableRandomWrite = true };
            _indexTexture.filterMode = FilterMode.Point;
            _indexTexture.wrapMode = TextureWrapMode.Clamp;
            _indexTexture.useMipMap = false;

            // The tint textures use linear or default read/write depending on
            // forceLinearRenderTextures; like the index texture, they are point sampled and
            // writable by the compute shader.
            _tintTexture = new RenderTexture(GameConstants.MapSize, GameConstants.MapSize, 0,
                RenderTextureFormat.ARGB32,
                forceLinearRenderTextures ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.Default)
                { name = "TintTexture", enableRandomWrite = true };
            _tintTexture.filterMode = FilterMode.Point;
            _tintTexture.wrapMode = TextureWrapMode.Clamp;
            _tintTexture.useMipMap = false;

            _shadowTintTexture = new RenderTexture(GameConstants.MapSize, GameConstants.MapSize, 0,
                RenderTextureFormat.ARGB32,
                forceLinearRenderTextures ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.Default)
                { name = "ShadowTintTexture", enableRandomWrite = true };
            _shadowTintTexture.filterMode = FilterMode.Point;
            _shadowTintTexture.wrapMode = TextureWrapMode.Clamp;
            _shadowTintTexture.useMipMap = false;

            // Init temp variables to white
            RenderTexture.active = _tintTexture;
            GL.Clear(true, true, Color.white);

            RenderTexture.active = _shadowTintTexture;
            GL.Clear(true, true, Color.white);

            RenderTexture.active = null;

            // Initialize the index texture with the backed data
            var kernel = atlasCompute.FindKernel("Initialize");
            atlasCompute.SetTexture(kernel, "_IndexTexture", _indexTexture);
            atlasCompute.SetTexture(kernel, "_TintTexture", _tintTexture);
            atlasCompute.SetTexture(kernel, "_ShadowTintTexture", _shadowTintTexture);
            atlasCompute.Dispatch(kernel, 1, 64, 1);

            // Each call replaces the textures, so the material is rebound every time; otherwise it
            // would keep the released ones.
            atlasMaterial.SetTexture("_IndexTexture", _indexTexture);
            atlasMaterial.SetTexture("_Tint", _tintTexture);
            atlasMaterial.SetTexture("_ShadowTint", _shadowTintTexture);
        }

        /// <summary>
        /// Copies each holder element's texture, tint and shadow colour into a new AtlasData with
        /// zero Coordinates, and maps that data to every tile type in the element.
        /// </summary>
        private void AddTexturesToTypes(Region region)
        {
            _atlasMapping = new();
            foreach (var el in atlasTextureHolder.AtlasElements)
            {
                AtlasTextureHolder.AtlasData atlasData = new AtlasTextureHolder.AtlasData()
                {
                    Texture = el.AtlasData.Texture,
                    Tint = el.AtlasData.Tint,
                    Coordinates = Vector4.zero,
                    ShadowColour = el.AtlasData.ShadowColour
                };

                // An element that contains Greenery takes the region's additional greenery data
                // when the holder has some. Because the whole element's data is replaced, every
                // other tile type listed with Greenery takes it too.
                if (el.TileTypes.Contains(Type.Greenery) && atlasTextureHolder.additionalGreeneryElements.ContainsKey(region))
                {
                    atlasData = new AtlasTextureHolder.AtlasData()
                    {
                        Texture = atlasTextureHolder.additionalGreeneryElements[region].Texture,
                        Tint = atlasTextureHolder.additionalGreeneryElements[region].Tint,
                        Coordinates = Vector4.zero,
                        ShadowColour = atlasTextureHolder.additionalGreeneryElements[region].ShadowColour
                    };
                }

                foreach (var tile in el.TileTypes)
                {
                    // Dictionary.Add throws if a tile type is listed in more than one element.
                    _atlasMapping.Add(tile, atlasData);
                }
            }
        }

        private void OnDestroy()
        {
            ReleaseBuffers();
        }

        /// <summary>
        /// The null checks let this run before the first InitializeBuffers. Release frees GPU
        /// memory, while the RenderTexture objects stay referenced until InitializeBuffers replaces
        /// them.
        /// </summary>
        private void ReleaseBuffers()
        {
            if (_indexTexture != null)
            {
                _indexTexture.Release();
            }

            if (_tintTexture != null)
            {
                _tintTexture.Release();
            }

            if (_shadowTintTexture != null)
            {
                _shadowTintTexture.Release();
            }
        }

        /// <summary>
        /// Prebaked data is used only when the selector is enabled, assigned and returns data for
        /// the region. In every other case, all holder types are assigned and the atlas is baked at
        /// runtime, and the returned asset is discarded.
        /// </summary>
        public void GetAtlasForProfile(Region region)
        {
            if (useAtlasSelector && atlasSelector)
            {
                BakedAtlasData bakedAtlasData = atlasSelector.GetAtlasDataForRegion(region);
                if (bakedAtlasData)
                {
                    InitializeAtlasMaterial(bakedAtlasData);
                    return;
                }
            }

            AssignAllTypes();
            BakeAtlas(region);
        }

        /// <summary>
        /// Expands each requested type to all types of every holder element that lists it, since
        /// those types share one texture: if an element lists A and B, AssignTypes(A) yields both.
        /// Types listed in no element are dropped.
        /// </summary>
        public void AssignTypes(params Type[] types)
        {
            HashSet<Type> supportedTypes = new HashSet<Type>();

            foreach (var type in types)
            {
                foreach (var el in atlasTextureHolder.AtlasElements)
                {
                    if (el.TileTypes.Contains(type))
                    {
                        supportedTypes.AddRange(el.TileTypes);
                    }
                }
            }

            supportedTiles = supportedTypes.ToArray();
        }

        /// <summary>
        /// The array order comes from the HashSet and decides the order in which textures enter the
        /// atlas in BakeAtlas.
        /// </summary>
        public void AssignAllTypes()
        {
            HashSet<Type> supportedTypes = new HashSet<Type>();
            foreach (var el in atlasTextureHolder.AtlasElements)
            {
                supportedTypes.AddRange(el.TileTypes);
            }

            supportedTiles = supportedTypes.ToArray();
        }

        /// <summary>
        /// Bakes and assigns an atlas on the views side with optional return of SO object
        /// </summary>
        /// <param name="createReturnObject"></param>
        /// <returns></returns>
        public BakedAtlasData BakeAtlas(Region region, bool createReturnObject = false)
        {
            // The mapping must be rebuilt for the region before the loop below reads
            // _atlasMapping, and the GPU textures are reset to the state the Initialize kernel
            // leaves.
            AddTexturesToTypes(region);
            InitializeBuffers();
            if (atlasTextureUtil == null)
            {
                atlasTextureUtil = new AtlasTextureUtil();
            }
            // Mapper for atlas and material
            _indexMap = new Dictionary<Type, int>();
            _indexMap.Add(Type.Wasteland, -1); // -1 is a no-op for the compute shader
            List<Texture2D> uniqueTextures = new List<Texture2D>();
            foreach (var type in supportedTiles)
            {
                if (_atlasMapping.ContainsKey(type))
                {
                    var tex = _atlasMapping[type].Texture;
                    if (!uniqueTextures.Contains(tex))
                    {
                        uniqueTextures.Add(tex);
                    }

                    // Add throws on a repeated key, which happens if Wasteland, already entered
                    // above, is in supportedTiles with a mapping.
                    _indexMap.Add(type, uniqueTextures.IndexOf(tex));
                }
            }

            // Main Atlas
            int texPerRow = Mathf.CeilToInt(Mathf.Sqrt(uniqueTextures.Count));
            int width = texPerRow * textureSize;
            atlasMaterial.SetInt(AtlasWidth, texPerRow);
            atlasTexture = new Texture2D(width, width, DefaultFormat.LDR, TextureCreationFlags.None);
            atlasTexture.name = "Main Atlas";
            int index = 0;
            foreach (var tex in uniqueTextures)
            {
                Texture2D paddedTex = atlasTextureUtil.PadTexture(tex, padding);
                paddedTex = atlasTextureUtil.ResizeTexture(paddedTex, textureSize, textureSize, FilterMode.Bilinear);
                Color[] colors = paddedTex.GetPixels();
                // Cells fill row by row from Unity's bottom-left texture origin; with 3 per row,
                // index 4 lands at x 1, y 1.
                int x = index % texPerRow;
                int y = Mathf.FloorToInt(index / (float)texPerRow);
                atlasTexture.SetPixels(x * paddedTex.width, y * paddedTex.width, paddedTex.width, paddedTex.height,
                    colors);
                // UV rectangle of the cell, inset by padding on every side and normalised to 0–1.
                // For x 1, textureSize 1024, padding 8 and width 3072, u runs from 1032/3072 ≈
                // 0.336 to 2040/3072 ≈ 0.664.
                atlasTextureHolder.GetAtlasDataFromTexture(tex).Coordinates = new Vector4(
                    (x * paddedTex.width + padding) / (float)width,
                    (y * paddedTex.width + padding) / (float)width,
                    ((x + 1) * paddedTex.width - padding) / (float)width,
                    ((y + 1) * paddedTex.width - padding) / (float)width);
                index++;
                paddedTex.SmartDestroy();
                atlasTextureUtil.CleanUpTextures();
            }

            // Apply uploads the SetPixels writes to the GPU before the material is given the
            // texture.
            atlasTexture.Apply();
            atlasMaterial.SetTexture(AtlasIdx, atlasTexture);
            atlasMaterial.SetFloat(AtlasPadding, padding / (float)width);
            atlasMaterial.SetFloat(MapSize, GameConstants.MapSize);
            if (!createReturnObject)
            {
                return null;
            }
            // CPU atlas for serialization
            var atlasData = ScriptableObject.CreateInstance<BakedAtlasData>();
            atlasData.texture2D = atlasTexture;
            atlasData.region = region;
            atlasData.padding = padding / (float)width;
            atlasData.texPerRow = texPerRow;
            atlasData.supportedTypes = supportedTiles;
            atlasData.SaveIndexMap(_indexMap);
            return atlasData;
        }

        /// <summary>
        /// Repeats the material setup of BakeAtlas from stored values without rebuilding the atlas.
        /// The stored region still drives AddTexturesToTypes, so tints and greenery data come from
        /// the current holder.
        /// </summary>
        private void InitializeAtlasMaterial(BakedAtlasData atlasData)
        {
            AddTexturesToTypes(atlasData.region);
            InitializeBuffers();
            supportedTiles = atlasData.supportedTypes;
            supportedTiles = atlasData.supportedTypes;
            _indexMap = atlasData.LoadIndexMap();
            atlasMaterial.SetInt(AtlasWidth, atlasData.texPerRow);
            atlasMaterial.SetFloat(AtlasPadding, atlasData.padding);
            atlasMaterial.SetFloat(MapSize, GameConstants.MapSize);
            atlasMaterial.SetTexture(AtlasIdx, atlasData.texture2D);
        }

        public void BakeAndSaveAtlasTexture(Region region)
        {
        }

        /// <summary>
        /// Writes one map cell through UpdatePixel, with z used as the texture's y coordinate.
        /// Wasteland is handled first and needs neither map: it writes index -1 with a white tint
        /// and a black shadow tint.
        /// </summary>
        public void UpdateTile(int x, int z, Type tileType)
        {
            if (tileType == Type.Wasteland)
            {
                var i = atlasCompute.FindKernel("UpdatePixel");
                atlasCompute.SetTexture(i, "_IndexTexture", _indexTexture);
                atlasCompute.SetTexture(i, "_TintTexture", _tintTexture);
                atlasCompute.SetTexture(i, "_ShadowTintTexture", _shadowTintTexture);
                atlasCompute.SetInt("_XCoord", x);
                atlasCompute.SetInt("_YCoord", z);
                atlasCompute.SetInt("_NewIndex", -1);
                atlasCompute.SetVector("_Tint", new Vector4(1, 1, 1, 1));
                atlasCompute.SetVector("_ShadowTint", new Vector4(0, 0, 0, 1));
                atlasCompute.Dispatch(i, 1, 1, 1);
                return;
            }

            // Other types need both maps; a call before any bake or load, or a type missing from
            // either map, leaves the cell unchanged.
            if (_indexMap == null) return;

            if (!_indexMap.ContainsKey(tileType))
            {
                return;
            }

            if (!_atlasMapping.ContainsKey(tileType))
            {
                return;
            }

            var kernel = atlasCompute.FindKernel("UpdatePixel");
            atlasCompute.SetTexture(kernel, "_IndexTexture", _indexTexture);
            atlasCompute.SetTexture(kernel, "_TintTexture", _tintTexture);
            atlasCompute.SetTexture(kernel, "_ShadowTintTexture", _shadowTintTexture);
            atlasCompute.SetInt("_XCoord", x);
            atlasCompute.SetInt("_YCoord", z);
            // A mission override swaps only the atlas index, while the tint and shadow colour
            // below still come from the original tileType. An override whose target has no index
            // leaves the cell unchanged.
            Dictionary<Type, Type> tileTypeOverrides =
                GameController.Instance.GameState.MissionData.tileTypeOverride;
            if (tileTypeOverrides != null && tileTypeOverrides.ContainsKey(tileType))
            {
                Type overrideType = tileTypeOverrides[tileType];
                if (!_indexMap.ContainsKey(overrideType))
                {
                    return;
                }
                atlasCompute.SetInt("_NewIndex", _indexMap[overrideType]); // Force swap tile here
            }
            else
            {
                atlasCompute.SetInt("_NewIndex", _indexMap[tileType]); // Regular path here
            }
            var tint = _atlasMapping[tileType].Tint;
            var shadowTint = _atlasMapping[tileType].ShadowColour;
            atlasCompute.SetVector("_Tint", new Vector4(tint.r, tint.g, tint.b, 1));
            atlasCompute.SetVector("_ShadowTint", new Vector4(shadowTint.r, shadowTint.g, shadowTint.b, 1));
            atlasCompute.Dispatch(kernel, 1, 1, 1);
        }

        public static void ForceLinearRenderTextures(bool isForcedLinear)
        {
            Debug.Log($"ForceLinearRenderTextures set to {isForcedLinear}".Yellow());
            forceLinearRenderTextures = isForcedLinear;
        }

        /// <summary>
        /// New buffers start from the Initialize kernel's state, so the current type of every
        /// gameplay tile is replayed through UpdateTile to restore the map.
        /// </summary>
        private void RecreateTextures()
        {
            InitializeBuffers();

            GameplayTile[] gameplayTiles = MapController.Instance.GetAllGameplayTiles();
            foreach (var tile in gameplayTiles)
            {
                UpdateTile(tile.X, tile.Z, tile.type);
            }
        }

        // Debug Stuff
        [SerializeField] private int testSquareWidth = 8;

        [SerializeField] private MeshRenderer testTile;
        private Type[,] testTypes;

        /// <summary>
        /// Fills a testSquareWidth-square grid with random supported types, spawns a testTile child
        /// one unit apart for each cell and writes cell (i, j). supportedTiles must not be empty,
        /// or picking a type throws.
        /// </summary>
        public void SpawnTestTiles()
        {
            transform.DestroyChildren();
            testTypes = new Type[testSquareWidth, testSquareWidth];
            for (int i = 0; i < testSquareWidth; i++)
            {
                for (int j = 0; j < testSquareWidth; j++)
                {
                    testTypes[i, j] = supportedTiles[Random.Range(0, supportedTiles.Length)];
                }
            }

            var kernel = atlasCompute.FindKernel("UpdatePixel");
            atlasCompute.SetTexture(kernel, "_IndexTexture", _indexTexture);
            atlasCompute.SetTexture(kernel, "_TintTexture", _tintTexture);
            atlasCompute.SetTexture(kernel, "_ShadowTintTexture", _shadowTintTexture);

            for (int i = 0; i < testSquareWidth; i++)
            {
                for (int j = 0; j < testSquareWidth; j++)
                {
                    Instantiate(testTile, transform.position + new Vector3(i, 0, j), Quaternion.identity,
                        transform);
                    UpdateTile(i, j, testTypes[i, j]);
                }
            }
        }

        /// <summary>
        /// Rock borrows Greenery's data from progression tier 2 upward and gets null below it. If
        /// that lookup throws, the exception is logged and Rock falls through to the plain lookup,
        /// which returns the mapping or null.
        /// </summary>
        public AtlasTextureHolder.AtlasData GetAtlasDataForType(Type type)
        {
            try
            {
                if (type == Type.Rock)
                {
                    return GameController.Instance.GameState.progressionState.ProgressionTier >= 2 ? _atlasMapping[Type.Greenery] : null;
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }


            return _atlasMapping.ContainsKey(type) ? _atlasMapping[type] : null;
        }
    }
}
