/*
 * Singleton component holding inspector references to a camera, a TextMeshPro label and a slider,
 * plus an AsyncOperation field; its Start and Update callbacks contain no code.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Utils;
using Random = UnityEngine.Random;

namespace View.Handlers
{
    public class OLDLoadingSceneHandler : MonoSingleton<OLDLoadingSceneHandler>
    {
        [SerializeField] new private Camera camera;
        [SerializeField] private TextMeshProUGUI loadingText;
        [SerializeField] private Slider loadingBar;

        private AsyncOperation _asyncOperation;

        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
