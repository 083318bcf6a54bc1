/*
 * Flashes a white Image at a random brightness from flashBrightness, then fades its alpha down at
 * fadeMultiplier per second and disables the Image at zero. No flash happens while a
 * SettingsHandler exists and reports thunder muted.
 */
using BitCode;
using Framework;
using UnityEngine;
using UnityEngine.UI;

namespace View.Effects
{
    public class LightningFlash : MonoBehaviour
    {
        [SerializeField] private float fadeMultiplier = 4;
        [SerializeField] private FloatRange flashBrightness;
        
        private Image _image;
        private float _brightness;

        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        private void Update()
        {
            if (_brightness < 0)
                return;
            
            // For example, brightness 0.8 with a multiplier of 4 fades out in 0.2 seconds.
            _brightness -= Time.deltaTime * fadeMultiplier;
            _image.color = Color.white.WithAlpha(_brightness);

            if (_brightness <= 0)
                _image.enabled = false;
        }

        public void Flash()
        {
            if (Singleton<SettingsHandler>.Instance && Singleton<SettingsHandler>.Instance.IsThunderMuted())
                return;
            
            _brightness = flashBrightness.ChooseRandom();
            _image.enabled = true;
            _image.color = Color.white.WithAlpha(_brightness);
        }
    }
}
