/*
 * Ignores pointer presses until the timer, which counts down only while the component updates, has
 * run for three seconds. After that, any press advances the intro past the handbook.
 */
using UnityEngine;
using Framework;
using UnityEngine.EventSystems;
using Utils;

namespace View.Cutscenes
{
    public class IntroCutsceneBlocker : MonoBehaviour, IPointerDownHandler
    {
        private float _timer = 3f;
        
        private void Update()
        {
            _timer -= Time.deltaTime;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_timer > 0f)
            {
                return;
            }

            CutsceneHandler.Instance.ProgressIntroAfterHandbook();
        }
    }
}
