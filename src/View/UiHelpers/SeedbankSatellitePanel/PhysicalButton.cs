/*
 * Turns a 3D object into a clickable button. Each frame it casts a ray from the camera through the
 * mouse position, up to 100 units against the Default layer. When the placement button goes down
 * and the first collider hit belongs to this component, MouseDown runs. When that button goes up
 * anywhere, MouseUp runs. Single mode dips the button and springs it back. Hold mode keeps it down
 * until release.
 */
using DG.Tweening;
using Framework;
using SoundManager;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using View.Handlers;

namespace View.UiHelpers.SeedbankSatellitePanel
{
    public class PhysicalButton : MonoBehaviour
    {
        /// <summary>
        /// Single fires onPress on every click and keeps no pressed state. Hold never invokes
        /// onPress and reports its state only through ButtonPressed.
        /// </summary>
        public enum PressMode
        {
            Single,
            Hold
        }
        public Camera cam;
        public UnityEvent onPress;
        public Vector3 pressedOffset;
        public PressMode pressMode;
        
        /// <summary>
        /// This is the rest position, captured once in Awake. Every tween moves to it or to it plus
        /// pressedOffset, so overlapping presses cannot make the button drift.
        /// </summary>
        private Vector3 _startPos;
        private bool _buttonPressed;
        public bool ButtonPressed => _buttonPressed;

        private void Awake()
        {
            _startPos = transform.localPosition;
        }

        private void Update()
        {
            var ray = cam.ScreenPointToRay(ControlsHandler.Instance.GetMousePosition());

            if (Physics.Raycast(ray, out var hit, 100, (int)LayerMasks.Default))
            {
                // GetComponent is called on the hit collider's GameObject, so a click on a child
                // collider that has no PhysicalButton of its own does not count.
                if (hit.collider.GetComponent<PhysicalButton>() == this)
                {
                    if (ControlsHandler.Instance.PlaceBuildingButtonDown())
                    {
                        MouseDown();
                    }
                }
            }
            
            // This check sits outside the raycast test, so a held button is released even after
            // the pointer has left it.
            if (ControlsHandler.Instance.PlaceBuildingButtonUp())
            {
                MouseUp(); 
            }
        }

        private void MouseDown()
        {
            switch (pressMode)
            {
                case PressMode.Single:
                    PressOnce();
                    break;
                case PressMode.Hold:
                    // The flag stops a repeated down event from replaying the tween and sound
                    // while the button is already held.
                    if (_buttonPressed == false)
                    {
                        _buttonPressed = true;
                        Press();
                    }
                    break;
            }
        }
        
        private void MouseUp()
        {
            if (pressMode == PressMode.Hold)
            {
                if (_buttonPressed == true)
                {
                    _buttonPressed = false;
                    Release();
                }
            }
        }

        private void PressOnce()
        {
            var seq = DOTween.Sequence();
            seq.Append(transform.DOLocalMove(_startPos + pressedOffset, .25f).SetEase(Ease.OutExpo));
            // The callback runs after the 0.25 s inward move, so onPress and the sound come at the
            // bottom of the press. The whole press takes 0.5 s.
            seq.AppendCallback(() =>
            {
                onPress.Invoke();
                ScriptableObjectSingleton<Data.AudioHolder>.Instance.navButtonDown.Play();
            });
            seq.Append(transform.DOLocalMove(_startPos, .25f).SetEase(Ease.OutExpo));
            seq.Play();
        }

        private void Press()
        {
            var seq = DOTween.Sequence();
            seq.Append(transform.DOLocalMove(_startPos + pressedOffset, .25f).SetEase(Ease.OutExpo));
            seq.Play();
            ScriptableObjectSingleton<Data.AudioHolder>.Instance.navButtonDown.Play();
        }
        
        private void Release()
        {
            var seq = DOTween.Sequence();
            seq.Append(transform.DOLocalMove(_startPos, .25f).SetEase(Ease.OutExpo));
            seq.Play();
            ScriptableObjectSingleton<Data.AudioHolder>.Instance.navButtonUp.Play();
        }
    }
}
