/*
 * Shows a full-white UI image when DoFlash is called, then sets its alpha each frame from
 * Easing.Ease(1, 0, elapsed time). Once the elapsed time passes flashTime, the image is hidden
 * again.
 */
using Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Photography
{
    public class CameraFlash : MonoBehaviour
    {
        private Image flash;
        private bool isFlashed;
        private float ticker;
        [SerializeField] private float flashTime = 0.5f;

        void Awake() {
            flash = gameObject.AddComponent<Image>();
            flash.color = new Color(1, 1, 1, 1);
            flash.enabled = false;
        }

        void Update()
        {
            if (!isFlashed) return;

            if (ticker <= flashTime) {
                ticker += Time.deltaTime;
                float alpha = Easing.Ease(1, 0, ticker);
                flash.color = new Color(1, 1, 1, alpha);
            } else {
                DoFlash(false);
            }
        }

        /// <summary>
        /// Zeroes the timer and sets both the image and the animation flag from the argument.
        /// Update calls it with false to end the flash.
        /// </summary>
        public void DoFlash(bool doFlash = true) {
            ticker = 0;
            flash.enabled = doFlash;
            isFlashed = doFlash;
        }

    }
}
