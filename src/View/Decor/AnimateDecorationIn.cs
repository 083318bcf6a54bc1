/*
 * Plays an entrance for a decoration: each configured part is shown, set to its start scale and
 * tweened with DOTween to its end scale, after which the parts are hidden and a final object takes
 * their place. Start finds the latest finish time among the tweens and uses it to schedule
 * EnableFinalForm and, when a renderer is assigned, to drive a shader opacity fade through a
 * MaterialPropertyBlock.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;
using View.Handlers;

namespace View.Decor {
    public class AnimateDecorationIn : MonoBehaviour {
        [SerializeField]
        private DecorationScalingAnim[] inAnims;
        
        [SerializeField]
        private GameObject enableOnComplete;
        
        [SerializeField]
        private Renderer toFadeIn;
        
        [SerializeField]
        private ParticleEffectsHandler.ParticleEffectType particleEffectType;

        private List<Transform> _toDisable;
        private MaterialPropertyBlock _propertyBlock;
        
        
        private static readonly int Opacity = Shader.PropertyToID("_Opacity");

        
        // Start is called before the first frame update
        void Start() {

            float maxDur = 0;

            _toDisable = new List<Transform>();
            
            foreach (DecorationScalingAnim anim in inAnims) {
                anim.target.gameObject.SetActive(true);
                anim.target.localScale = anim.startScale;
                anim.target.DOScale(anim.endScale, anim.duration)
                    .SetEase(anim.ease)
                    .SetDelay(anim.delay);
                // A part finishes after its delay plus its duration; for parts of (delay 0.2,
                // duration 1) and (delay 0, duration 0.8), maxDur is 1.2 seconds.
                float dur = anim.duration + anim.delay;
                if (dur > maxDur) {
                    maxDur = dur;
                }
                _toDisable.Add(anim.target);
            }

            _propertyBlock = new MaterialPropertyBlock();
            if (toFadeIn) {
                StartCoroutine(FadeInShadow(maxDur));
            }
            
            Invoke(nameof(EnableFinalForm), maxDur);

        }

        IEnumerator FadeInShadow(float duration) {
            float dT = 0;
            // The fade waits half of duration and then ramps _Opacity from 0 to 1 over the full
            // duration, so with 1.2 it starts at 0.6 s and ends near 1.8 s, after the swap to the
            // final form; with a duration of 0 the loop never runs.
            yield return new WaitForSeconds(duration / 2);
            while (dT < duration) {
                dT += Time.deltaTime;
                _propertyBlock.SetFloat(Opacity, dT / duration);
                toFadeIn.SetPropertyBlock(_propertyBlock);
                yield return null;
            }
        }

        void EnableFinalForm() {
            MonoSingleton<ParticleEffectsHandler>.Instance.PlayParticleEffectTypePoof(particleEffectType, transform.position, 1);
            foreach (Transform t in _toDisable) {
                t.gameObject.SetActive(false);
            }
            enableOnComplete.SetActive(true);
        }
        
        
        
        [System.Serializable]
        public struct DecorationScalingAnim {
            public float delay;
            public Vector3 startScale;
            public Vector3 endScale;
            public Transform target;
            public float duration;
            public Ease ease;
        }

    }
}
