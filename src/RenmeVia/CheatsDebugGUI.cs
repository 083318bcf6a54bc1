/*
 * Declares a MonoBehaviour for a cheats debug panel that holds two scene-name constants and
 * private references assigned through the Unity inspector.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace RenmeVia
{
    public class CheatsDebugGUI : MonoBehaviour
    {
        private const string MainMenuScene = "MainMenu";
        private const string WorldMapScene = "WorldMap";

        /// <summary>
        /// SerializeField lets the Unity inspector assign these private references on the scene
        /// object or prefab without making them public.
        /// </summary>
        [SerializeField]
        private GameObject buttonContainer;

        [SerializeField]
        private GameObject languageButtonContainer;

        [SerializeField]
        private GameObject buttonPrefab;

        [SerializeField]
        private Button enableCheatsButton;

        [SerializeField]
        private GameObject qualityStateDebug;

        [SerializeField]
        private GameObject touchInputDebug;

        [SerializeField]
        private GameObject performanceMonitorPrefab;
    }
}
