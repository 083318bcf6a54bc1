using UnityEngine;

namespace Framework
{
    /// <summary>
    /// A scene component that registers itself as Instance when it wakes, and clears it when it is
    /// destroyed. HasInstance tells whether one is live.
    /// </summary>
    public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>(true);
                }
                return _instance;
            }
        }

        public static bool HasInstance => Instance != null;

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = (T)this;
            }
            else if (_instance != this)
            {
                Debug.LogWarning($"A second {typeof(T).Name} woke on '{name}'; the first one stays the instance.");
            }
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(_instance, this))
            {
                _instance = null;
            }
        }
    }
}
