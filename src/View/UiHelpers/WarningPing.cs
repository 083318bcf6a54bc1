/*
 * Shows a warning marker that plays a shader ripple, then punch-scales a limited number of times
 * until the pointer hovers it. Hovering shows a popup with a localised message. ShowWarningPing
 * resets state and starts the ripple by writing start time and duration to the material. Update
 * turns the ripple off after rippleDuration and pings every pingInterval until pingCount is
 * reached or the marker has been seen. Clicking or StopPing shrinks the marker over half a second
 * and then destroys its object.
 */
using DG.Tweening;
using Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace View.UiHelpers
{
    public class WarningPing : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private float rippleDuration = 2f;
        [SerializeField] private int pingCount = 3;
        [SerializeField] private float pingInterval = 3f;
        [SerializeField] private Image ripple;
        
        private float _ticker;
        private int _pingCounter;
        private bool _stop;
        private float _startTime;
        private string _popupString;
        /// <summary>
        /// Cached IDs of the material's _StartTime and _Duration properties, looked up once for all
        /// instances.
        /// </summary>
        private static readonly int StartTime = Shader.PropertyToID("_StartTime");
        private static readonly int Duration = Shader.PropertyToID("_Duration");
        private bool _seen;

        public void ShowWarningPing(Vector3 position, string hoverMessage)
        {
            _ticker = 0f;
            _stop = false;
            _pingCounter = 0;
            // Time.timeSinceLevelLoad is the clock written to the material, so ripple timing
            // counts from the current scene load.
            _startTime = Time.timeSinceLevelLoad;
            _popupString = hoverMessage;
            _seen = false;

            ripple.enabled = true;
            ripple.material.SetFloat(StartTime, _startTime);
            ripple.material.SetFloat(Duration, rippleDuration);
        }

        public void StopPing()
        {
            _stop = true;
        }

        private void Update()
        {
            if (_stop)
            {
                ripple.enabled = false;
                // _stop is cleared at once, so the shrink tween and destroy start only once per
                // StopPing.
                _stop = false;
                transform.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 0.5f).OnComplete(() =>
                {
                    gameObject.SmartDestroy();
                });
            }
            else if (_pingCounter < pingCount && Time.timeSinceLevelLoad > _startTime + rippleDuration && !_seen)
            {
                ripple.enabled = false;
                _ticker += Time.deltaTime;
                if (_ticker >= pingInterval)
                {
                    transform.DOPunchScale(new Vector3(1.05f, 1.05f, 1.05f), 0.75f, 10, 1f);
				
                    _ticker = 0f;
                    _pingCounter++;
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The popup is placed 30 units right of the marker, and the message is looked up from
            // the key passed to ShowWarningPing.
            MonoSingleton<Handlers.UIHandler>.Instance.hoverPopup.ShowAtPosition(transform.position + Vector3.right * 30f, MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(_popupString, false), null, 0f, 0.5f);
            // Marking the marker as seen stops any further pings.
            _seen = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            MonoSingleton<Handlers.UIHandler>.Instance.hoverPopup.Hide();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            StopPing();
        }
    }
}
