using Sirenix.OdinInspector;
using UnityEngine;
using Utils.MonoBehaviourMethodExtensions;

namespace Utils
{
    /// <summary>
    /// A scene component reached through the static Instance. The first copy to wake becomes the
    /// instance; before that, or after it is destroyed, Instance looks the component up in the
    /// loaded scenes and is null when there is none. LateStart runs once, after the Start methods
    /// of the scene.
    /// </summary>
    public class MonoSingleton<T> : SerializedMonoBehaviour, ILateStart where T : MonoSingleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                // The engine's null check also covers an instance that has been destroyed.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>(true);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Same lookup as Instance, for callers that must not go on without one.
        /// </summary>
        public static bool TryGetInstance(out T instance)
        {
            instance = Instance;
            return instance != null;
        }

        public static bool InstanceExists()
        {
            return Instance != null;
        }

        public virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = (T)this;
            }
            else if (_instance != this)
            {
                Debug.LogWarning($"A second {typeof(T).Name} woke on '{name}'; the first one stays the instance.");
            }

            LateStartRunner.Request();
        }

        /// <summary>
        /// Called once after every Start of the scene has run.
        /// </summary>
        public virtual void LateStart()
        {
        }
    }
}
