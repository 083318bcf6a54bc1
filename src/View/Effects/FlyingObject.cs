/*
 * Poolable flying effect that caches its transform and, if none is assigned, finds a
 * ParticleSystem on the same object in Awake.
 */
using BitCode.Pooling;
using UnityEngine;

namespace View.Effects
{
    public class FlyingObject : MonoBehaviour, IPoolable
    {
        [SerializeField] public ParticleSystem particles;
        
        public Transform transformCache;
        public IPool Owner { get; set; }

        void Awake()
        {
            transformCache = transform;
            if (particles == null) particles = GetComponent<ParticleSystem>();
        }
    }
}
