/*
 * Full-screen post effect that, after PlayGlitch, draws the camera image through a private copy of
 * a material whose glitch strength fades from 1 toward 0 over about a third of a second. It then
 * disables itself, so the image is no longer processed.
 */
using Framework;
using UnityEngine;
using UnityEngine.Rendering;

namespace View.Effects
{
    public class Rewind : MonoBehaviour
    {
        [SerializeField] private Material rewindMaterial;
        private float _ticker;
        Material _rewindCopy;

        private static readonly int GlitchStrength = Shader.PropertyToID("_GlitchStrength");


        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            // Until PlayGlitch creates the copy no material is set and the image passes through.
            if (_rewindCopy)
            {
                Graphics.Blit(src, dest, _rewindCopy);
            }
            else
            {
                Graphics.Blit(src, dest);
            }
        }

        public void PlayGlitch()
        {
            // Created once and reused on later calls; values set on it do not change the shared
            // rewindMaterial asset.
            if (!_rewindCopy)
                _rewindCopy = new Material(rewindMaterial);

            enabled = true;
            
            _ticker = 0;
            
            _rewindCopy.SetFloat(GlitchStrength, 1);
        }

        private void Update()
        {
            if (_ticker <= 1)
            {
                // Advances 3 per second, so the fade from 1 to 0 takes about 0.33 s before the
                // else branch disables the component.
                _ticker += Time.deltaTime * 3;

                if (_rewindCopy)
                    _rewindCopy.SetFloat(GlitchStrength, 1 - _ticker);
            }
            else
            {
                enabled = false;
            }
        }

        private void OnDestroy()
        {
            if (_rewindCopy != null)
                _rewindCopy.SmartDestroy();
        }
    }
}
