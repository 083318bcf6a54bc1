/*
 * In the Main scene, hides this UiTweener-driven element whenever it is visible outside screenshot
 * mode. A primary pointer press shows it and starts a countdown of closeDelay seconds. Each
 * further press restarts the countdown, and the element hides when it runs out. ShowUI switches to
 * the default interaction mode and turns on the pause menu's extra elements.
 */
using Controller;
using DG.Tweening;
using Menus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Utils;
using Utils.UiAnimation;
using View.Handlers;

namespace View.UiHelpers
{
    public class ShowUiButton : MonoBehaviour
    {
        [SerializeField] private float closeDelay = 3f;

        private UiTweener _uiTweener;
        private float _ticker;

        private void Start()
        {
            _uiTweener = GetComponent<UiTweener>();
        }

        private void Update()
        {
            // Other scenes are skipped entirely, so GameController and ControlsHandler are not
            // touched there.
            if (!SceneManager.GetActiveScene().name.Equals("Main"))
            {
                return;
            }
            if (!_uiTweener.IsHidden && !(MonoSingleton<GameController>.Instance.CurrentInteractionMode is Lib.InteractionModes.ScreenshotModeInteractionMode))
            {
                _uiTweener.Hide(false, false);
            }

            if (_uiTweener.IsHidden && MonoSingleton<ControlsHandler>.Instance.PrimaryPointerWasPressedThisFrame())
            {
                _uiTweener.Show();
                // With the default of 3, the element stays visible for 3 seconds after the last
                // press.
                _ticker = closeDelay;
            }
            else if (!_uiTweener.IsHidden)
            {
                if (MonoSingleton<ControlsHandler>.Instance.PrimaryPointerWasPressedThisFrame())
                {
                    _ticker = closeDelay;
                }

                _ticker -= Time.deltaTime;
                if (_ticker < 0f)
                {
                    _uiTweener.Hide(false, false);
                }
            }
        }

        public void ShowUI()
        {
            MonoSingleton<PauseMenu>.Instance.ToggleExtraStuff(true);
            MonoSingleton<GameController>.Instance.ChangeInteractionMode<Lib.InteractionModes.DefaultInteractionMode>(true);
        }
    }
}
