// Stand-in for the engine's meshes, renderers, LOD groups, compute shaders and drawing calls: values kept, nothing drawn (but the world map's AssignRegions kernel, run on the CPU); bounds computed from the mesh.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Bounds bounds { get; set; }

        // Assigning vertices recomputes the bounds, as the engine does.
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set => m_Triangles = value != null ? (int[])value.Clone() : new int[0];
        }

        public int vertexCount => m_Vertices.Length;

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// The submesh argument is ignored and only one index list is kept, so each call replaces
        /// the whole triangle list, while the engine keeps a separate list for each submesh.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        // UV channels as set, by channel index.
        internal readonly Dictionary<int, System.Array> m_Uvs = new Dictionary<int, System.Array>();
        public void SetUVs(int channel, List<Vector3> uvs) => m_Uvs[channel] = uvs.ToArray();
        public Vector2[] uv
        {
            get => m_Uvs.TryGetValue(0, out System.Array a) && a is Vector2[] v ? (Vector2[])v.Clone() : new Vector2[0];
            set => m_Uvs[0] = value != null ? (Vector2[])value.Clone() : new Vector2[0];
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            m_Uvs.Clear();
            colors = new Color[0];
            colors32 = new Color32[0];
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted vertex normals from the triangles.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        /// <summary>
        /// Both overloads leave this mesh unchanged, where the engine builds it from the combined
        /// meshes.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine) { }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData) { }
        public void Optimize() { }
        /// <summary>
        /// After UploadMeshData(true) the engine no longer lets the mesh data be read, but here the
        /// vertices, triangles and other arrays stay readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Reading mesh gives this filter its own copy of the shared mesh (a new empty mesh when it has none).
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) { sharedMesh = new Mesh(); m_Owned = true; }
                if (!m_Owned)
                {
                    // The copy keeps no index format set by hand: it takes the UInt16 default and
                    // bounds recomputed from its vertices, while the engine's copy keeps the
                    // shared mesh's values.
                    var copy = new Mesh { name = sharedMesh.name + " Instance" };
                    copy.vertices = sharedMesh.vertices;
                    copy.triangles = sharedMesh.triangles;
                    copy.normals = sharedMesh.normals;
                    copy.tangents = sharedMesh.tangents;
                    foreach (var kv in sharedMesh.m_Uvs) copy.m_Uvs[kv.Key] = (System.Array)kv.Value.Clone();
                    copy.colors = sharedMesh.colors;
                    copy.colors32 = sharedMesh.colors32;
                    sharedMesh = copy;
                    m_Owned = true;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; m_Owned = true; }
        }

        bool m_Owned;
    }

    public class Renderer : Component
    {
        Material[] m_Shared = new Material[0];
        bool m_Instanced;
        MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        /// <summary>
        /// This is true whenever the renderer is enabled and its object is active; the engine
        /// reports it true only while some camera actually renders the object.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_Shared.Length > 0 ? m_Shared[0] : null;
            set
            {
                if (m_Shared.Length == 0) m_Shared = new Material[1];
                m_Shared[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Shared.Clone();
            set => m_Shared = value != null ? (Material[])value.Clone() : new Material[0];
        }

        // Reading material gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; m_Instanced = true; }
        }

        void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            for (int i = 0; i < m_Shared.Length; i++)
                if (m_Shared[i] != null)
                    m_Shared[i] = new Material(m_Shared[i]) { name = m_Shared[i].name + " (Instance)" };
        }

        public bool HasPropertyBlock() => m_Block != null && m_Block.m_Props.Count > 0;
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            m_Block.m_Props.CopyFrom(properties.m_Props);
        }

        // Local bounds of what is drawn; the world box encloses them after the transform.
        internal virtual Bounds LocalBounds => default;

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Transform t = transform;
                Vector3 c = local.center, e = local.extents;
                Bounds world = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    world.Encapsulate(t.TransformPoint(c + corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? mesh.bounds : default;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override Bounds LocalBounds => sprite != null ? sprite.bounds : default;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, value);
        }

        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions)
        {
            int n = System.Math.Min(positions.Length, m_Positions.Length);
            System.Array.Copy(positions, m_Positions, n);
        }
    }

    public enum LODFadeMode { None = 0, CrossFade = 1, SpeedTree = 2 }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    // Keeps its levels; nothing switches between them.
    public class LODGroup : Component
    {
        LOD[] m_Lods = new LOD[0];

        public bool animateCrossFading { get; set; }
        public LODFadeMode fadeMode { get; set; }

        public void SetLODs(LOD[] lods) => m_Lods = lods != null ? (LOD[])lods.Clone() : new LOD[0];
        public void RecalculateBounds() { }
        // Index of the level forced on, -1 for none; nothing renders either way.
        public void ForceLOD(int index) => m_ForcedLod = index;
        int m_ForcedLod = -1;
    }

    public static class Graphics
    {
        /// <summary>
        /// This is fixed at Tier3 unless it is set; the engine picks the tier from the hardware.
        /// </summary>
        public static GraphicsTier activeTier { get; set; } = GraphicsTier.Tier3;

        /// <summary>
        /// None of the Blit overloads touches dest, while the engine copies the source into it.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color, Material mat) { }
    }

    public static class GL
    {
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public sealed class GraphicsBuffer : System.IDisposable
    {
        public void Dispose() { }
    }

    public enum ComputeBufferType { Default = 0, Structured = 16 }

    // Holds the data set into it; no GPU.
    public sealed class ComputeBuffer : System.IDisposable
    {
        System.Array m_Data;
        internal System.Array Data => m_Data;

        public int count { get; }
        public int stride { get; }

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }
        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            this.count = count;
            this.stride = stride;
        }

        public void SetData(System.Array data) => m_Data = (System.Array)data.Clone();
        public void SetData<T>(List<T> data) where T : struct => m_Data = data.ToArray();
        public void Release() => m_Data = null;
        public void Dispose() => Release();
    }

    // Dispatch does nothing, but for the world map's AssignRegions kernel, which runs on the CPU; values set are kept.
    public sealed class ComputeShader : Object
    {
        readonly PropertyStore m_Props = new PropertyStore();
        readonly List<string> m_Kernels = new List<string>();

        /// <summary>
        /// Any name gets an index here, added on its first lookup and reused after that; the engine
        /// throws for a kernel the shader does not contain.
        /// </summary>
        public int FindKernel(string name)
        {
            if (!m_Kernels.Contains(name)) m_Kernels.Add(name);
            return m_Kernels.IndexOf(name);
        }
        public void SetInt(string name, int val) => m_Props.Set(Shader.PropertyToID(name), val);
        public void SetInt(int nameID, int val) => m_Props.Set(nameID, val);
        public void SetFloat(string name, float val) => m_Props.Set(Shader.PropertyToID(name), val);
        public void SetFloat(int nameID, float val) => m_Props.Set(nameID, val);
        public void SetBool(string name, bool val) => m_Props.Set(Shader.PropertyToID(name), val ? 1 : 0);
        public void SetBool(int nameID, bool val) => m_Props.Set(nameID, val ? 1 : 0);
        public void SetVector(string name, Vector4 val) => m_Props.Set(Shader.PropertyToID(name), val);
        public void SetVector(int nameID, Vector4 val) => m_Props.Set(nameID, val);
        public void SetTexture(int kernelIndex, string name, Texture texture) => m_Props.Set(Shader.PropertyToID(name), texture);
        public void SetTexture(int kernelIndex, int nameID, Texture texture) => m_Props.Set(nameID, texture);
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => m_Props.Set(Shader.PropertyToID(name), buffer);
        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) => m_Props.Set(nameID, buffer);
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            if (kernelIndex >= 0 && kernelIndex < m_Kernels.Count && m_Kernels[kernelIndex] == "AssignRegions") AssignRegions();
        }

        // The index map: each texel takes the map index (splat.w, stored as index/255) of the nearest splat whose radius
        // (splat.z texels) covers it, 0 where none does; x wraps round the planet. Height and climate stay blank.
        void AssignRegions()
        {
            int width = (int)m_Props.GetFloat(Shader.PropertyToID("width")), height = (int)m_Props.GetFloat(Shader.PropertyToID("height"));
            var target = m_Props.Get<RenderTexture>(Shader.PropertyToID("IndexTexture"));
            if (target == null || !(m_Props.Get<ComputeBuffer>(Shader.PropertyToID("splatBuffer"))?.Data is Vector4[] splats)) return;
            var pixels = target.pixels = new Color[width * height];
            var nearest = new float[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) { pixels[i] = Color.black; nearest[i] = float.MaxValue; }
            foreach (var splat in splats)
            {
                int r = Mathf.CeilToInt(splat.z), cx = (int)splat.x, cy = (int)splat.y;
                for (int y = Mathf.Max(0, cy - r); y <= Mathf.Min(height - 1, cy + r); y++)
                    for (int dx = -r; dx <= r; dx++)
                    {
                        float d = dx * dx + (y - cy) * (y - cy);
                        int i = y * width + ((cx + dx) % width + width) % width;
                        if (d > splat.z * splat.z || d >= nearest[i]) continue;
                        nearest[i] = d;
                        pixels[i] = new Color(splat.w / 255f, 0f, 0f, 1f);
                    }
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum GraphicsTier { Tier1 = 0, Tier2 = 1, Tier3 = 2 }

    /// <summary>A list of rendering commands; nothing is drawn, so it only keeps its name.</summary>
    public class CommandBuffer
    {
        public string name { get; set; }
        public void BeginSample(string name) { }
        public void EndSample(string name) { }
    }

    /// <summary>Names a render target (a texture); plain.</summary>
    public struct RenderTargetIdentifier
    {
        readonly Texture m_Texture;
        public RenderTargetIdentifier(Texture texture) { m_Texture = texture; }
        public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier(texture);
    }
}
