using UnityEngine.SceneManagement;

namespace Utils
{
    /// <summary>
    /// Answers which of the game's scenes is the active one, by the names in SceneNames.
    /// </summary>
    public class SceneReferences : MonoSingleton<SceneReferences>
    {
        public bool IsCurrentSceneMain => IsCurrentScene(SceneNames.Main);

        public bool IsCurrentSceneMainMenu => IsCurrentScene(SceneNames.MainMenu);

        public bool IsCurrentSceneWorldMap => IsCurrentScene(SceneNames.WorldMap);

        private static bool IsCurrentScene(string sceneName)
        {
            return SceneManager.GetActiveScene().name == sceneName;
        }
    }
}
