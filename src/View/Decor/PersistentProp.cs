/*
 * Fades a greenery blend into a prop's materials through one reused MaterialPropertyBlock.
 * IncreaseGreenery raises a target capped at maxGreeneryBlend. Update then raises the current
 * value toward that target at 0.5 per second and pushes it to every child renderer.
 * SetGreeneryToZero resets both values and applies zero at once, and blendEnum picks which shader
 * properties receive the value.
 */
using UnityEngine;

namespace View.Decor
{
    public class PersistentProp : MonoBehaviour
    {
        private enum BlendEnum
        {
            BlendAmount,
            Blend,
            BlendAndOpacity
        }
        private static readonly int BlendAmount = Shader.PropertyToID("_BlendAmount");
        private static readonly int Blend = Shader.PropertyToID("_Blend");
        private static readonly int Opacity = Shader.PropertyToID("_Opacity");

        [SerializeField, Tooltip("How much the blend goes up with each adjacent greenery tile")] private float greeneryBlendIncrement;
        [SerializeField] private float maxGreeneryBlend;
        [SerializeField] private BlendEnum blendEnum;
        
        private MaterialPropertyBlock _propertyBlock;
        private float _currentGreeneryBlend;
        private float _targetGreeneryBlend;

        private void Awake()
        {
            // SetGreeneryToZero and Update write through this block, so Awake must run before
            // either is called.
            _propertyBlock = new();
            _currentGreeneryBlend = 0;
            _targetGreeneryBlend = 0;
        }

        public void IncreaseGreenery()
        {
            _targetGreeneryBlend += greeneryBlendIncrement;
            // For example, with an increment of 0.3 and a cap of 1, four calls give targets of
            // 0.3, 0.6, 0.9, then 1.
            _targetGreeneryBlend = Mathf.Min(_targetGreeneryBlend, maxGreeneryBlend);
        }

        public void SetGreeneryToZero()
        {
            _targetGreeneryBlend = 0;
            _currentGreeneryBlend = 0;

            foreach (var blend in GetBlend())
                _propertyBlock.SetFloat(blend, _currentGreeneryBlend);

            foreach (var mr in GetComponentsInChildren<Renderer>())
                mr.SetPropertyBlock(_propertyBlock);
        }

        private void Update()
        {
            // The blend only rises here. A lower value takes effect only through
            // SetGreeneryToZero.
            if (_currentGreeneryBlend >= _targetGreeneryBlend) return;
            IncreaseCurrentGreenery();
        }

        private void IncreaseCurrentGreenery()
        {
            // The value is not clamped to the target, so the last step can pass it slightly. For
            // example, target 0.4, current 0.39 and a step of 0.0167 give about 0.407.
            _currentGreeneryBlend += 0.5f  * Time.deltaTime;
            
            foreach (var blend in GetBlend())
                _propertyBlock.SetFloat(blend, _currentGreeneryBlend);

            // Child renderers are looked up again on each step, so renderers added later also
            // receive the block.
            foreach (var mr in GetComponentsInChildren<Renderer>())
                mr.SetPropertyBlock(_propertyBlock);
        }

        /// <summary>
        /// Returns a new array of shader property IDs on each call. The default branch gives
        /// BlendAmount for any value outside the enum.
        /// </summary>
        private int[] GetBlend()
        {
            switch (blendEnum)
            {
                case BlendEnum.Blend:
                    return new[] { Blend };
                case BlendEnum.BlendAmount:
                    return new[] { BlendAmount };
                case BlendEnum.BlendAndOpacity:
                    return new[] { Blend, Opacity };
                default:
                    return new[] { BlendAmount };
            }
        }
    }
}
