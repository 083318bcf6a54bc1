using DG.Tweening;
using UnityEngine;
using Utils.UiAnimation.Interfaces;

namespace Utils.UiAnimation.Animations.Hide
{
    /// <summary>
    /// Fades the element out when hidden, and back in when shown. A hidden element stops taking
    /// clicks.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class FadeOnHide : MonoBehaviour, IOnShow, IOnHide
    {
        [SerializeField] private float duration = 0.2f;

        private CanvasGroup _group;

        private CanvasGroup Group => _group != null ? _group : _group = GetComponent<CanvasGroup>();

        public void OnShow()
        {
            Group.DOKill();
            Group.blocksRaycasts = true;
            Group.DOFade(1f, duration);
        }

        public void OnHide(bool immediate)
        {
            Group.DOKill();
            Group.blocksRaycasts = false;
            if (immediate)
            {
                Group.alpha = 0f;
                return;
            }
            Group.DOFade(0f, duration);
        }
    }
}
