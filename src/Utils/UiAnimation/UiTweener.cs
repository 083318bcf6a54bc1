using System.Collections;
using UnityEngine;
using Utils.UiAnimation.Animations.OnShow;
using Utils.UiAnimation.Interfaces;

namespace Utils.UiAnimation
{
    /// <summary>
    /// Shows and hides a UI element by running the effect components on its object: the IOnShow
    /// ones on Show, the IOnHide ones on Hide and the IOnTriggerEffect ones on TriggerEffects. It
    /// keeps whether the element is hidden.
    /// </summary>
    public class UiTweener : MonoBehaviour
    {
        /// <summary>
        /// The element is hidden at once when it starts, unless it was shown or hidden before.
        /// </summary>
        public bool startsHidden;

        public bool IsHidden { get; set; }

        private Coroutine _delayedHide;

        private bool _toggled;

        private void Awake()
        {
            if (!_toggled)
            {
                IsHidden = startsHidden;
            }
        }

        private void Start()
        {
            // Done in Start, once the effect components have read their shown state in Awake.
            if (startsHidden && !_toggled)
            {
                Hide(true, true);
            }
        }

        public void Show()
        {
            CancelHide();
            _toggled = true;
            IsHidden = false;
            foreach (var effect in GetComponents<IOnShow>())
            {
                effect.OnShow();
            }
        }

        /// <summary>
        /// With doMove false the slide effects are left out, so the element hides in place; with
        /// instant true every effect jumps to its hidden state.
        /// </summary>
        public void Hide(bool doMove = true, bool instant = false)
        {
            CancelHide();
            _toggled = true;
            IsHidden = true;
            foreach (var effect in GetComponents<IOnHide>())
            {
                if (!doMove && effect is SlideOnShow)
                {
                    continue;
                }
                effect.OnHide(instant);
            }
        }

        /// <summary>
        /// Hides after the given seconds unless Show or CancelHide comes first. An inactive
        /// object cannot wait, so it hides at once.
        /// </summary>
        public void HideDelayed(float seconds)
        {
            CancelHide();
            if (!isActiveAndEnabled)
            {
                Hide();
                return;
            }
            _delayedHide = StartCoroutine(HideAfter(seconds));
        }

        public void CancelHide()
        {
            if (_delayedHide != null)
            {
                StopCoroutine(_delayedHide);
                _delayedHide = null;
            }
        }

        public void TriggerEffects()
        {
            foreach (var effect in GetComponents<IOnTriggerEffect>())
            {
                effect.TriggerEffect();
            }
        }

        private IEnumerator HideAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            _delayedHide = null;
            Hide();
        }
    }
}
