using Sirenix.OdinInspector;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// A settings asset with one copy, loaded from Resources on first use. The asset is looked up by
    /// the class name at the top of Resources (e.g. Resources/AudioHolder), else as the first asset
    /// of the type anywhere under Resources.
    /// </summary>
    public abstract class ScriptableObjectSingleton<T> : SerializedScriptableObject where T : ScriptableObjectSingleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<T>(typeof(T).Name);
                    if (_instance == null)
                    {
                        var all = Resources.LoadAll<T>(string.Empty);
                        if (all != null && all.Length > 0)
                        {
                            _instance = all[0];
                        }
                    }
                    if (_instance == null)
                    {
                        Debug.LogError($"No {typeof(T).Name} asset found in Resources.");
                    }
                }
                return _instance;
            }
        }
    }
}
