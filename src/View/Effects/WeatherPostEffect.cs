using UnityEngine;

namespace View.Effects
{
    /// <summary>
    /// Full-screen rain or snow drawn over the camera image, at a strength from 0 (off) to 1.
    /// </summary>
    public class WeatherPostEffect : MonoBehaviour
    {
        /// <summary>
        /// The weather's shader material; RefreshMaterialCopy must run after it changes.
        /// </summary>
        public Material weatherMaterial;

        private Material _weatherCopy;
        private float _strength;

        private static readonly int Strength = Shader.PropertyToID("_Strength");

        public bool IsPlaying => _strength > 0f;

        /// <summary>
        /// Works on a copy so setting the strength leaves the shared material asset unchanged.
        /// </summary>
        public void RefreshMaterialCopy()
        {
            _weatherCopy = weatherMaterial ? new Material(weatherMaterial) : null;
            if (_weatherCopy)
                _weatherCopy.SetFloat(Strength, _strength);
        }

        public void SetStrength(float strength)
        {
            _strength = Mathf.Clamp01(strength);
            if (_weatherCopy)
                _weatherCopy.SetFloat(Strength, _strength);
        }

        private void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            // Without weather the image passes through unchanged.
            if (_weatherCopy && IsPlaying)
                Graphics.Blit(src, dest, _weatherCopy);
            else
                Graphics.Blit(src, dest);
        }
    }
}
