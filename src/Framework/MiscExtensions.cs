using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Framework
{
    public static class MiscExtensions
    {
        /// <summary>
        /// Destroy while the game runs, DestroyImmediate in the editor outside play mode (where
        /// Destroy is not allowed).
        /// </summary>
        public static void SmartDestroy(this Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (Application.isPlaying)
            {
                Object.Destroy(obj);
            }
            else
            {
                Object.DestroyImmediate(obj);
            }
        }

        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            return gameObject.TryGetComponent(out T component) ? component : gameObject.AddComponent<T>();
        }

        /// <summary>
        /// The mask with the given layer added.
        /// </summary>
        public static LayerMask With(this LayerMask mask, int layer)
        {
            return mask.value | (1 << layer);
        }

        /// <summary>
        /// Runs the action after the given seconds, on this behaviour's coroutines.
        /// </summary>
        public static Coroutine InvokeDelayed(this MonoBehaviour behaviour, float seconds, Action action)
        {
            return behaviour.StartCoroutine(CoroutineUtils.AfterSeconds(seconds, action));
        }

        public static void DisableEmission(this ParticleSystem particles)
        {
            var emission = particles.emission;
            emission.enabled = false;
        }
    }
}
