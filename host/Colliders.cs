// Colliders a scene's objects carry where the game's code and layers imply them (the physics components of a prefab).
using UnityEngine;

namespace Host
{
    public static class Colliders
    {
        /// <summary>A box on <paramref name="on"/>'s object, in its own space, on the layer (a Layer constant).</summary>
        public static BoxCollider Box(Component on, int layer, Vector3 center, Vector3 size)
        {
            on.gameObject.layer = layer;
            var box = on.gameObject.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            return box;
        }

        /// <summary>A sphere on <paramref name="on"/>'s object, on the layer (a Layer constant).</summary>
        public static SphereCollider Sphere(Component on, int layer, float radius)
        {
            on.gameObject.layer = layer;
            var sphere = on.gameObject.AddComponent<SphereCollider>();
            sphere.radius = radius;
            return sphere;
        }

        /// <summary>A mesh collider (tested as the mesh's bounds) on <paramref name="on"/>'s object, on the layer.</summary>
        public static MeshCollider Mesh(Component on, int layer, Mesh mesh)
        {
            on.gameObject.layer = layer;
            var collider = on.gameObject.AddComponent<MeshCollider>();
            collider.sharedMesh = mesh;
            return collider;
        }
    }
}
