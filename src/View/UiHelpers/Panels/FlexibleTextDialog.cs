/*
 * Builds a configurable text dialog through chained calls. Either Init overload must come first:
 * it destroys leftover buttons, resolves the title and message StringLookups and stores the parent
 * that AddFullscreenRaycastBlocker instantiates into. The AddButton variants add localized buttons
 * that can be locked behind a countdown or pressed automatically when one runs out, and each press
 * also raises the static ONPressButton. PressCloseButton is reached from the back key in Update or
 * from a caller. It runs onClose, hides the panel, removes the blocker, clears
 * MessageHandler.IsFullscreenBlocked and destroys the dialog a second later.
 */
using System;
using System.Collections;
using Controller;
using Framework;
using Global;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Handlers;
using Task = System.Threading.Tasks.Task;

namespace View.UiHelpers.Panels
{
    public class FlexibleTextDialog : MonoBehaviour
    {
        public delegate void ButtonPressEvent(Button button);

        /// <summary>
        /// Raised after a button's own action, because that listener is added first, so subscribers
        /// see every press from any dialog.
        /// </summary>
        public static event ButtonPressEvent ONPressButton;

        [SerializeField] private Button textButtonPrefab;

        [SerializeField] private Image fullscreenRaycastBlockerPrefab;

        [SerializeField] private Transform buttonsParent;

        [SerializeField] private Button closeButton;

        [SerializeField] private TextMeshProUGUI titleText;

        [SerializeField] private TextMeshProUGUI messageText;

        private StringLookup titleTextStringLookup;
        private StringLookup messageTextStringLookup;
        
        private FontLookup titleTextFontLookup;
        private FontLookup messageTextFontLookup;

        private Transform _dialogParent;
        private CanvasGroup _fullscreenBlocker;

        /// <summary>
        /// Set by OnClose and called first in PressCloseButton, while the dialog is still intact.
        /// </summary>
        private Action<FlexibleTextDialog> onClose;

        public FlexibleTextDialog Init(string titleKey, string messageKey, Transform dialogParent)
        {
            // Clears buttons already in the container, so only buttons added after this call
            // remain.
            foreach (Transform child in buttonsParent)
            {
                Destroy(child.gameObject);
            }

            titleTextStringLookup = titleText.gameObject.GetComponent<StringLookup>();
            messageTextStringLookup = messageText.gameObject.GetComponent<StringLookup>();
            
            titleTextStringLookup.UpdateKeyAndRefresh(titleKey);
            messageTextStringLookup.UpdateKeyAndRefresh(messageKey);

            // Hidden by default. AddCloseButton is the only method here that shows it, and Update
            // listens for the back key only while it is active.
            closeButton.gameObject.SetActive(false);

            _dialogParent = dialogParent;

            return this;
        }
        
        public FlexibleTextDialog Init(string titleKey, string messageKey, Transform dialogParent, string toInsert)
        {
            Init(titleKey, messageKey, dialogParent);
    
            // Applied after the plain refresh, so the message key is filled with toInsert. A null
            // or empty value leaves the unformatted message.
            if(!toInsert.IsNullOrEmpty()) messageTextStringLookup.UpdateKeyWithFormattedString(messageKey, toInsert);
    
            return this;
        }

        public FlexibleTextDialog AddCloseButton()
        {
            closeButton.gameObject.SetActive(true);
            
            return this;
        }

        public FlexibleTextDialog AddFullscreenRaycastBlocker()
        {
            // SetAsFirstSibling puts the blocker first under the parent, so UGUI draws it beneath
            // later siblings such as the dialog while it catches raycasts meant for anything
            // behind it.
            var image = Instantiate(fullscreenRaycastBlockerPrefab, _dialogParent);
            image.transform.SetAsFirstSibling();
            _fullscreenBlocker = image.GetComponent<CanvasGroup>();

            MessageHandler.IsFullscreenBlocked = true;

            return this;
        }

        /// <summary>
        /// Chosen when the third argument is a bool or is omitted. A positive disableTime keeps the
        /// button non-interactable and shows a countdown until it unlocks. The action receives this
        /// dialog.
        /// </summary>
        public FlexibleTextDialog AddButton(string buttonTextKey, Action<FlexibleTextDialog> onPressAction,
            bool dimColor = false, float disableTime = -1)
        {
            var button = Instantiate(textButtonPrefab, buttonsParent);
            // The resolved text is the base of the countdown label, since CountDownButton
            // overwrites the label with this text plus the remaining seconds.
            var defaultText = MonoSingleton<StringsController>.Instance.GetStringOrDefault(buttonTextKey);

            button.GetComponentInChildren<TextMeshProUGUI>().GetComponent<StringLookup>().UpdateKeyAndRefresh(buttonTextKey);

            button.onClick.AddListener(() => { onPressAction(this); });
            button.onClick.AddListener(() => { ONPressButton?.Invoke(button); });

            if (dimColor)
            {
                button.GetComponent<Image>().color = MonoSingleton<ColorHandler>.Instance.dimButtonColor;
            }

            if (disableTime > 0)
            {
                button.interactable = false;
                StartCoroutine(CountDownButton(button, defaultText, disableTime));
            }

            return this;
        }

        /// <summary>
        /// Same as the overload above, but for actions that don't need the dialog.
        /// </summary>
        public FlexibleTextDialog AddButton(string buttonTextKey, Action onPressAction,
            bool dimColor = false, float disableTime = -1)
        {
            var button = Instantiate(textButtonPrefab, buttonsParent);
            var defaultText = MonoSingleton<StringsController>.Instance.GetStringOrDefault(buttonTextKey);

            button.GetComponentInChildren<TextMeshProUGUI>().GetComponent<StringLookup>().UpdateKeyAndRefresh(buttonTextKey);

            button.onClick.AddListener(() => { onPressAction(); });
            button.onClick.AddListener(() => { ONPressButton?.Invoke(button); });

            if (dimColor)
            {
                button.GetComponent<Image>().color = MonoSingleton<ColorHandler>.Instance.dimButtonColor;
            }

            if (disableTime > 0)
            {
                button.interactable = false;
                StartCoroutine(CountDownButton(button, defaultText, disableTime));
            }

            return this;
        }

        /// <summary>
        /// Chosen when a float follows the action, e.g. AddButton(key, d =&gt; ..., 5f). The button
        /// stays clickable, and when the countdown runs out it is pressed automatically, which
        /// fires both the action and ONPressButton.
        /// </summary>
        public FlexibleTextDialog AddButton(string buttonTextKey, Action<FlexibleTextDialog> onPressAction,
            float countDownTime, bool dimColor = false)
        {
            Debug.Log("start of adding countdown button".Yellow());
            var button = Instantiate(textButtonPrefab, buttonsParent);
            var defaultText = MonoSingleton<StringsController>.Instance.GetStringOrDefault(buttonTextKey);

            button.GetComponentInChildren<TextMeshProUGUI>().GetComponent<StringLookup>().UpdateKeyAndRefresh(buttonTextKey);

            button.onClick.AddListener(() => { onPressAction(this); });
            button.onClick.AddListener(() => { ONPressButton?.Invoke(button); });

            if (dimColor)
            {
                button.GetComponent<Image>().color = MonoSingleton<ColorHandler>.Instance.dimButtonColor;
            }

            if (countDownTime > 0)
            {
                StartCoroutine(CountDownPress(button, defaultText, countDownTime));
            }

            Debug.Log("Added countdown button".Yellow());
            return this;
        }

        public FlexibleTextDialog MoveTo(Vector2 newPosition)
        {
            transform.position = newPosition;

            return this;
        }

        public FlexibleTextDialog RemoveAfter(float time)
        {
            CoroutineUtils.AfterSecondsRoutine(time, PressCloseButton);

            return this;
        }

        /// <summary>
        /// Counts down in unscaled time, so it keeps running when Time.timeScale is zero. Each
        /// frame the label shows the seconds rounded up, so 2.3 left shows "(3)". At the end
        /// onClick is invoked as if the player had pressed the button.
        /// </summary>
        private IEnumerator CountDownPress(Button button, string buttonText, float countDownTime)
        {
            Debug.Log("Started countdown coroutine".Yellow());
            var timeLeft = countDownTime;
            var textMeshPro = button.GetComponentInChildren<TextMeshProUGUI>();

            while (timeLeft > 0)
            {
                timeLeft -= Time.unscaledDeltaTime;

                if (textMeshPro)
                {
                    textMeshPro.text = $"{buttonText} ({Mathf.CeilToInt(timeLeft)})";
                }
                else
                {
                    Debug.LogError("Text component not found".Red());
                }

                yield return null;
            }

            button.onClick.Invoke();
        }

        /// <summary>
        /// Shows the same countdown, then restores the plain label and makes the button
        /// interactable. With disableTime 1.5 the label reads "(2)", then "(1)", and on the frame
        /// the timer passes zero "(0)", until the next frame restores the label.
        /// </summary>
        private IEnumerator CountDownButton(Button button, string text, float disableTime)
        {
            var timer = disableTime;

            while (timer > 0)
            {
                timer -= Time.unscaledDeltaTime;

                button.GetComponentInChildren<TextMeshProUGUI>().text = text + $" ({Mathf.CeilToInt(timer)})";
                yield return null;
            }

            button.GetComponentInChildren<TextMeshProUGUI>().text = text;
            button.interactable = true;
        }

        public FlexibleTextDialog OnClose(Action<FlexibleTextDialog> onClose)
        {
            this.onClose = onClose;

            return this;
        }

        /// <summary>
        /// Lets the configured back key act like the close button while that button is shown.
        /// </summary>
        private void Update()
        {
            if (closeButton.gameObject.activeInHierarchy)
            {
                // Skipped while a control is being remapped, so the key pressed to bind it doesn't
                // also close the dialog. It is also skipped when there is no profile to read the
                // binding from or the back action is unbound.
                if (ControlsHandler.IsRemappingControl) return;
                if (!CampaignStateManager.Instance.HasPlayerProfileState()) return;

                Key key = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyBack");
                if (key == Key.None) return;

                if (Keyboard.current[key].wasPressedThisFrame)
                {
                    PressCloseButton();
                }
            }
        }

        /// <summary>
        /// Unity's bool check on gameObject skips everything once the dialog has been destroyed.
        /// Any exception is logged as a warning instead of reaching the caller, and every step
        /// after the failing one is skipped, including removing the blocker and clearing the flag.
        /// </summary>
        public void PressCloseButton()
        {
            try
            {
                if (this.gameObject)
                {
                    this.onClose?.Invoke(this);

                    this.GetComponent<UiTweener>().Hide();

                    if (_fullscreenBlocker)
                    {
                        Destroy(_fullscreenBlocker.gameObject);
                    }

                    MessageHandler.IsFullscreenBlocked = false;
                    // The one-second delay leaves time for UiTweener.Hide to play before the
                    // object is removed.
                    Destroy(this.gameObject, 1);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }
    }
}
