using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Utils
{
    /// <summary>
    /// A scene picked in the inspector, kept as the path of the scene file.
    /// </summary>
    [Serializable]
    public class SceneReference
    {
        [SerializeField] private string scenePath;

        /// <summary>
        /// The scene's name: its file name without folder or extension.
        /// </summary>
        public string SceneName => Path.GetFileNameWithoutExtension(scenePath ?? string.Empty);

        public void Load(LoadSceneMode mode = LoadSceneMode.Single)
        {
            SceneManager.LoadScene(SceneName, mode);
        }
    }
}
