// Replacement for the BitCode platform library: Singleton<T> (one live instance, set in Awake) and PersistentSingleton<T> (kept across scene loads).
using UnityEngine;

namespace BitCode
{
    /// <summary>
    /// A component of which one instance is live at a time. The first to wake becomes Instance; a later
    /// one is removed. Instance is cleared when the live one is destroyed.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T instance;

        public static T Instance => instance;

        public static bool TryGetInstance(out T result)
        {
            result = instance;
            return result != null;
        }

        protected virtual void Awake()
        {
            if (instance != null && instance != this)
            {
                RemoveDuplicate();
                return;
            }

            instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(instance, this))
            {
                instance = null;
            }
        }

        /// <summary>
        /// A second instance of a plain singleton loses only its component.
        /// </summary>
        protected virtual void RemoveDuplicate()
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// A singleton whose object survives scene loads. A copy that wakes while one is live is destroyed
    /// with its object.
    /// </summary>
    public abstract class PersistentSingleton<T> : Singleton<T> where T : PersistentSingleton<T>
    {
        protected override void Awake()
        {
            base.Awake();

            if (Instance == this)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        protected override void RemoveDuplicate()
        {
            Destroy(gameObject);
        }
    }
}
