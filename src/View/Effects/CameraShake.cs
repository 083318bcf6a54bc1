/*
 * Shakes a camera transform around the local position it had when the shake started, either as a
 * decaying one-shot or as a sustained shake. PlayOneShot and StartSustained record the rest
 * position again and set the duration, amplitude and decay. Update then offsets the position each
 * frame while the duration is above zero. A sustained shake sets timeMultiplier to 0, so the
 * duration never runs down until StopSustained gives it a finite length and restores the
 * multiplier. Every entry point except StopSustained does nothing while
 * CameraController.allowScreenShake is false.
 */
using UnityEngine;
using Utils;

namespace View.Effects
{
    public class CameraShake : MonoSingleton<CameraShake>
    {
        public Transform camTransform;
        // How long the object should shake for.
        public float shakeDuration = 0f;
 
        // Amplitude of the shake. A larger value shakes the camera harder.
        public float shakeAmount = 0.7f;
        /// <summary>
        /// This is applied once per frame, not per second.
        /// </summary>
        public float decreaseFactor = 1;
        /// <summary>
        /// Scales how fast shakeDuration counts down, and 0 freezes it.
        /// </summary>
        public float timeMultiplier = 1;
        
        /// <summary>
        /// This is the live amplitude that Update decays, while shakeAmount holds the target value.
        /// </summary>
        private float _shakeAmount;
        private Vector3 _originalPos;
        private float _rampUpTime = 0f;

        public override void Awake()
        {
            base.Awake();
            if (camTransform == null)
                camTransform = GetComponent(typeof(Transform)) as Transform;
        }
 
        void OnEnable()
        {
            _originalPos = camTransform.localPosition;
        }

        public void PlayOneShot(float shakeDuration, float shakeAmount = 15f, float decreaseFactor = 0.97f)
        {
            if (!CameraController.allowScreenShake)
                return;
            // Recording the rest position again centres the shake on where the camera is now.
            OnEnable();
            
            this.shakeDuration = shakeDuration;
            this.shakeAmount = shakeAmount;
            _shakeAmount = shakeAmount;
            this.decreaseFactor = decreaseFactor;
        }

        public void StartSustained(float shakeAmount = 35f)
        {
            if (!CameraController.allowScreenShake)
                return;
            OnEnable();
            
            this.shakeAmount = shakeAmount;
            _shakeAmount = 0;
            shakeDuration = 1;
            decreaseFactor = 1;
            timeMultiplier = 0;
            _rampUpTime = 0;
            InvokeRepeating(nameof(RampUpShakeAmount), 0, 0.0001f);
        }

        private void RampUpShakeAmount()
        {
            _rampUpTime += Time.deltaTime;
            _shakeAmount = Mathf.Lerp(0, shakeAmount, _rampUpTime);
            
            if (_rampUpTime > 0.0f)
            {
                _shakeAmount = shakeAmount;
                if (IsInvoking(nameof(RampUpShakeAmount)))
                    CancelInvoke(nameof(RampUpShakeAmount));
            }
        }

        public void StopSustained(float stopDuration = 3, float decreaseFactor = 0.98f)
        {
            shakeDuration = stopDuration;
            this.decreaseFactor = decreaseFactor;
            timeMultiplier = 1;
        }
 
        void Update()
        {
            if (!CameraController.allowScreenShake)
                return;
            
            if (shakeDuration > 0)
            {
                // The decay compounds per frame. For example, 15 with a factor of 0.97 falls to
                // about 2.4 after 60 frames.
                _shakeAmount *= decreaseFactor;
                // The offset is a random point in the unit sphere scaled by amplitude and
                // deltaTime, so it stays small at high frame rates.
                camTransform.localPosition = _originalPos + Random.insideUnitSphere * _shakeAmount * Time.deltaTime;
                shakeDuration -= Time.deltaTime * timeMultiplier;
            }
        }
    }
}
