/*
 * While enabled, spins this transform one full turn about z over rotationDuration, waits out the
 * rest of rotationInterval, then repeats forever. Disabling kills the sequence.
 */
using DG.Tweening;
using UnityEngine;

namespace View.UiHelpers
{
    public class RotateTransform360 : MonoBehaviour
    {
        [SerializeField] private float rotationInterval = 2f;
        [SerializeField] private float rotationDuration = 1f;
        
        private Sequence _s;

        private void OnEnable()
        {
            // The rotation is reset and the turn is relative, so every enable starts from upright.
            transform.localRotation = Quaternion.identity;
            _s = DOTween.Sequence();
            _s.Append(transform.DORotate(new Vector3(0f, 0f, 360f), rotationDuration, RotateMode.FastBeyond360).SetRelative(true).SetEase(Ease.Linear));
            // With the defaults of 2 and 1, the pause is 1 second.
            _s.AppendInterval(rotationInterval - rotationDuration);
            _s.SetLoops(-1);
            _s.Play();
        }

        private void OnDisable()
        {
            _s?.Kill();
            _s = null;
        }
    }
}
