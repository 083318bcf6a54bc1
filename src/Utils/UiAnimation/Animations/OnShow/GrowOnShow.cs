using DG.Tweening;
using UnityEngine;
using Utils.UiAnimation.Interfaces;

namespace Utils.UiAnimation.Animations.OnShow
{
    /// <summary>
    /// Grows the element from nothing to targetScale when shown, and shrinks it back to nothing
    /// when hidden, on real time (a menu shown while the game is paused grows too).
    /// </summary>
    public class GrowOnShow : MonoBehaviour, IOnShow, IOnHide
    {
        /// <summary>
        /// The transform that is scaled; this object's own when left empty.
        /// </summary>
        public Transform toAnimate;

        public float targetScale = 1f;

        [SerializeField] private float duration = 0.2f;

        private Transform Target => toAnimate != null ? toAnimate : transform;

        public void OnShow()
        {
            Target.DOKill();
            Target.DOScale(Vector3.one * targetScale, duration).SetEase(Ease.OutBack).SetUpdate(true);
        }

        public void OnHide(bool immediate)
        {
            Target.DOKill();
            if (immediate)
            {
                Target.localScale = Vector3.zero;
                return;
            }
            Target.DOScale(Vector3.zero, duration).SetEase(Ease.InBack).SetUpdate(true);
        }
    }
}
