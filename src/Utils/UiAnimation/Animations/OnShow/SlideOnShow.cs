using DG.Tweening;
using UnityEngine;
using Utils.UiAnimation.Interfaces;

namespace Utils.UiAnimation.Animations.OnShow
{
    /// <summary>
    /// Slides the element in to where it was placed when shown, at targetScale, and out by
    /// hiddenOffset when hidden, on real time.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class SlideOnShow : MonoBehaviour, IOnShow, IOnHide
    {
        public float targetScale = 1f;

        [SerializeField] private Vector2 hiddenOffset = new Vector2(0f, -200f);

        [SerializeField] private float duration = 0.25f;

        private RectTransform _rect;

        private Vector2 _shownPosition;

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// The place the element was put in is its shown position. Also run on first use, in case
        /// an effect is asked for before this component woke.
        /// </summary>
        private void Init()
        {
            if (_rect != null)
            {
                return;
            }
            _rect = (RectTransform)transform;
            _shownPosition = _rect.anchoredPosition;
        }

        public void OnShow()
        {
            Init();
            _rect.DOKill();
            _rect.localScale = Vector3.one * targetScale;
            _rect.DOAnchorPos(_shownPosition, duration).SetEase(Ease.OutCubic).SetUpdate(true);
        }

        public void OnHide(bool immediate)
        {
            Init();
            _rect.DOKill();
            var hiddenPosition = _shownPosition + hiddenOffset;
            if (immediate)
            {
                _rect.anchoredPosition = hiddenPosition;
                return;
            }
            _rect.DOAnchorPos(hiddenPosition, duration).SetEase(Ease.InCubic).SetUpdate(true);
        }
    }
}
