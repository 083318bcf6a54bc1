/*
 * Stops the device screen from timing out while the intro cutscene object is enabled. Disable
 * deactivates the object and restores the timeout, using the GameManager that OnEnable cached.
 */
using BitCode;
using Global;
using UnityEngine;
using Utils;

namespace View.Cutscenes
{
    public class IntroCutsceneObject : MonoSingleton<IntroCutsceneObject>
    {
        private GameManager gameManager;
        
        private void OnEnable()
        {
            gameManager = Singleton<GameManager>.Instance;
            gameManager.SuspendSystemScreenTimeout = true;
        }

        public void Disable()
        {
            gameObject.SetActive(false);
            gameManager.SuspendSystemScreenTimeout = false;
        }
    }
}
