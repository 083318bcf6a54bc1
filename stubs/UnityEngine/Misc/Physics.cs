// Stand-in for the engine's physics queries and colliders: rays and sphere casts hit the box, sphere and mesh-bounds colliders of active objects in world space (position, rotation and scale), by layer mask and distance.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        /// <summary>For a sphere: its longitude (x) and latitude (y) of the hit, each 0..1, as on an equirectangular texture.</summary>
        public Vector2 textureCoord { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static readonly List<Collider> s_Colliders = new List<Collider>();

        public static bool Raycast(Ray ray) => Raycast(ray, out _);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Nearest(Cast(ray, 0f, maxDistance, layerMask), out hitInfo);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        /// <summary>Every collider the ray hits, in no set order (as the engine's).</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => Cast(ray, 0f, maxDistance, layerMask).ToArray();

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            var hits = Cast(ray, 0f, maxDistance, layerMask);
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask) => Nearest(Cast(ray, radius, maxDistance, layerMask), out _);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Nearest(Cast(new Ray(origin, direction), radius, maxDistance, layerMask), out hitInfo);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask) => Cast(ray, radius, maxDistance, layerMask).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius) => new Collider[0];

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            for (int i = 0; i < hits.Count; i++)
                if (i == 0 || hits[i].distance < hitInfo.distance) hitInfo = hits[i];
            return hits.Count > 0;
        }

        /// <summary>A sphere of <paramref name="radius"/> (0: a ray) swept along the ray: the first contact with each enabled
        /// collider of an active object on the mask within the distance. A collider around the start is not hit.</summary>
        static List<RaycastHit> Cast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            var parents = new Dictionary<Transform, RaySpace>();
            for (int i = 0; i < s_Colliders.Count; i++)
            {
                var c = s_Colliders[i];
                if (c.m_Destroyed) { s_Colliders.RemoveAt(i--); continue; }
                var go = c.gameObject;
                if (go == null || !c.enabled || (layerMask & (1 << go.layer)) == 0 || !c.MayHit(ray, radius, maxDistance)) continue;
                var space = RaySpace.In(c.transform, ray, parents, 0);
                if (space.active && c.Hit(ray, radius, space, out var hit) && hit.distance <= maxDistance)
                {
                    hit.collider = c;
                    hits.Add(hit);
                }
            }
            return hits;
        }
    }

    /// <summary>The ray in a transform's own space (its parameter stays the world distance), with the transform's world
    /// rotation and scale and whether it is active; worked out once per grandparent during a query.</summary>
    internal struct RaySpace
    {
        public Vector3 origin, direction, scale;
        public Quaternion rotation;
        public bool active;

        public static RaySpace In(Transform t, Ray ray, Dictionary<Transform, RaySpace> parents, int level)
        {
            if ((object)t == null) return new RaySpace { origin = ray.origin, direction = ray.direction, scale = Vector3.one, rotation = Quaternion.identity, active = true };
            bool keep = level > 1; // grandparents are shared by many colliders
            if (keep && parents.TryGetValue(t, out var s)) return s;
            var p = In(t.parent, ray, parents, level + 1);
            var inverse = Quaternion.Inverse(t.localRotation);
            var ls = t.localScale;
            s = new RaySpace
            {
                origin = Div(inverse * (p.origin - t.localPosition), ls),
                direction = Div(inverse * p.direction, ls),
                scale = Vector3.Scale(p.scale, ls),
                rotation = p.rotation * t.localRotation,
                active = p.active && t.gameObject.activeSelf,
            };
            if (keep) parents[t] = s;
            return s;
        }

        static Vector3 Div(Vector3 v, Vector3 s) => new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);

        /// <summary>A point of this space in the world.</summary>
        public Vector3 World(Ray ray, Vector3 local) => ray.origin + rotation * Vector3.Scale(scale, local - origin);
    }

    public class Collider : Component
    {
        public Collider() { Physics.s_Colliders.Add(this); }

        public bool enabled { get; set; } = true;

        // The world box around the collider, kept while its shape and the transforms from it up (each with its change
        // count) stay the same, checked only when something in its tree changed: a quick test before the exact one. A clone
        // shares the original's until it makes its own.
        sealed class WorldBox
        {
            public Collider owner;
            public Transform[] chain;
            public int[] versions;
            public int treeChanges;
            public Bounds shape;
            public Vector3 min, max;

            public bool Current(Collider c)
            {
                if (!ReferenceEquals(owner, c)) return false;
                var root = chain[chain.Length - 1];
                if (treeChanges == root.m_TreeChanges) return true; // nothing in its tree changed since
                int i = 0;
                for (var t = c.transform; (object)t != null; t = t.m_Parent, i++)
                    if (i >= chain.Length || !ReferenceEquals(chain[i], t) || versions[i] != t.m_Version) return false;
                if (i != chain.Length || shape != c.Shape) return false;
                treeChanges = root.m_TreeChanges;
                return true;
            }
        }

        WorldBox m_Box;

        /// <summary>A new shape: the world box is made again (as when the transform changes).</summary>
        protected void ShapeChanged() => m_Box = null;

        /// <summary>The collider's own box (a sphere: its centre and diameter), in its own space.</summary>
        internal virtual Bounds Shape => default;

        /// <summary>Whether the ray (a swept sphere of <paramref name="radius"/>) comes near the world box within the distance.</summary>
        internal bool MayHit(Ray ray, float radius, float maxDistance)
        {
            var box = m_Box;
            if (box == null || !box.Current(this))
            {
                var chain = new List<Transform>();
                for (var t = transform; (object)t != null; t = t.m_Parent) chain.Add(t);
                box = m_Box = new WorldBox { owner = this, chain = chain.ToArray(), versions = chain.ConvertAll(t => t.m_Version).ToArray(), treeChanges = chain[chain.Count - 1].m_TreeChanges, shape = Shape };
                var world = WorldBounds(transform, box.shape);
                box.min = world.min;
                box.max = world.max;
            }
            float near = 0f, far = maxDistance;
            Vector3 o = ray.origin, d = ray.direction;
            return Slab(o.x, d.x, box.min.x - radius, box.max.x + radius, ref near, ref far)
                && Slab(o.y, d.y, box.min.y - radius, box.max.y + radius, ref near, ref far)
                && Slab(o.z, d.z, box.min.z - radius, box.max.z + radius, ref near, ref far);
        }

        static bool Slab(float o, float d, float lo, float hi, ref float near, ref float far)
        {
            if (d > -1e-9f && d < 1e-9f) return o >= lo && o <= hi;
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > near) near = t1;
            if (t2 < far) far = t2;
            return near <= far;
        }

        internal virtual Bounds WorldBounds(Transform t, Bounds shape)
        {
            var world = new Bounds(t.TransformPoint(shape.min), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
                world.Encapsulate(t.TransformPoint(new Vector3((corner & 1) != 0 ? shape.max.x : shape.min.x, (corner & 2) != 0 ? shape.max.y : shape.min.y, (corner & 4) != 0 ? shape.max.z : shape.min.z)));
            return world;
        }

        /// <summary>The ray's first contact with this collider, with a sphere of <paramref name="radius"/> swept along it.</summary>
        internal virtual bool Hit(Ray ray, float radius, RaySpace space, out RaycastHit hit)
        {
            hit = default;
            return false;
        }

        /// <summary>The first contact with a box (in the collider's own space).</summary>
        internal static bool BoxHit(Bounds box, Ray ray, float radius, RaySpace space, out RaycastHit hit)
        {
            hit = default;
            // In the collider's space the box is axis-aligned.
            Vector3 o = space.origin, d = space.direction, s = space.scale;
            Vector3 min = box.min, max = box.max;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            for (int k = 0; k < 3; k++)
            {
                float grow = radius / Mathf.Max(Mathf.Abs(s[k]), 1e-6f);
                float lo = min[k] - grow, hi = max[k] + grow;
                if (Mathf.Abs(d[k]) < 1e-9f)
                {
                    if (o[k] < lo || o[k] > hi) return false;
                    continue;
                }
                float t1 = (lo - o[k]) / d[k], t2 = (hi - o[k]) / d[k];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = k; }
                far = Mathf.Min(far, t2);
            }
            if (near > far || near < 0f) return false;
            var n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            n[axis] /= s[axis];
            hit.normal = (space.rotation * n).normalized;
            hit.distance = near;
            hit.point = ray.origin + ray.direction * near - hit.normal * radius;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center, m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set { m_Center = value; ShapeChanged(); } }
        public Vector3 size { get => m_Size; set { m_Size = value; ShapeChanged(); } }

        internal override Bounds Shape => new Bounds(center, size);
        internal override bool Hit(Ray ray, float radius, RaySpace space, out RaycastHit hit) => BoxHit(Shape, ray, radius, space, out hit);
    }

    /// <summary>Tested as its mesh's bounds; no mesh, no hits.</summary>
    public class MeshCollider : Collider
    {
        Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; ShapeChanged(); } }

        internal override Bounds Shape => sharedMesh != null ? sharedMesh.bounds : default;

        internal override bool Hit(Ray ray, float radius, RaySpace space, out RaycastHit hit)
        {
            hit = default;
            return sharedMesh != null && BoxHit(sharedMesh.bounds, ray, radius, space, out hit);
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set { m_Center = value; ShapeChanged(); } }
        public float radius { get => m_Radius; set { m_Radius = value; ShapeChanged(); } }

        internal override Bounds Shape => new Bounds(center, Vector3.one * (2f * radius));

        internal override Bounds WorldBounds(Transform t, Bounds shape)
        {
            var s = t.lossyScale;
            return new Bounds(t.TransformPoint(shape.center), shape.size * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        internal override bool Hit(Ray ray, float castRadius, RaySpace space, out RaycastHit hit)
        {
            hit = default;
            var s = space.scale;
            var c = space.World(ray, center);
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)), reach = r + castRadius;
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - reach * reach;
            if (q < 0f || b > 0f) return false; // starts inside, or moving away
            float disc = b * b - q;
            if (disc < 0f) return false;
            float dist = -b - Mathf.Sqrt(disc);
            var normal = (ray.origin + ray.direction * dist - c).normalized;
            hit.distance = dist;
            hit.normal = normal;
            hit.point = c + normal * r;
            var local = Quaternion.Inverse(space.rotation) * normal;
            hit.textureCoord = new Vector2(0.5f + Mathf.Atan2(local.z, local.x) / (2f * Mathf.PI), 0.5f + (float)Math.Asin(Mathf.Clamp(local.y, -1f, 1f)) / Mathf.PI);
            return true;
        }
    }
}
