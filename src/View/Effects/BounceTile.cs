/*
 * Poolable holder for a tile's ground, water and side mesh renderers, along with the pool that
 * owns it.
 */
using BitCode.Pooling;
using UnityEngine;

namespace View.Effects
{
    public class BounceTile : MonoBehaviour, IPoolable
    {
        public MeshRenderer GroundRenderer;
        public MeshRenderer WaterRenderer;
        public MeshRenderer SideRenderer;
        public IPool Owner { get; set; }
    }
}
