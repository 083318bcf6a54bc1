/*
 * Singleton centre popup whose visibility is driven by a UiTweener. Show displays the localized
 * pause text with the exit button. ShowWithKey displays any string under the Ui.CentrePopupText
 * prefix with the exit button hidden. Both hide the restart button. Pressing OK hides the popup
 * and then tells ONPressButton listeners which button was pressed.
 */
using Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Utils.UiAnimation;
using Utils;

namespace View.UiHelpers.Panels
{
    public class CentrePanel :  MonoSingleton<CentrePanel>
    {
        [SerializeField]
        UiTweener panel;

        [SerializeField]
        TextMeshProUGUI panelText;

        [SerializeField]
        private Button okButton;

        [SerializeField]
        private Button restartButton;

        [SerializeField]
        private Button exitButton;

        /// <summary>
        /// True whenever the tweener is not hidden, including while it animates in.
        /// </summary>
        public bool IsShown => !panel.IsHidden;

        public event ButtonPressEvent ONPressButton;
        public delegate void ButtonPressEvent(Button button);

        public void Show()
        {
            panelText.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.CentrePopupText.Paused");
            restartButton.gameObject.SetActive(false);
            exitButton.gameObject.SetActive(true);

            panel.Show();
        }

        public void Hide()
        {
            panel.Hide();
        }

        public void ShowWithKey(string key)
        {
            // A key of "Defeat" looks up "Ui.CentrePopupText.Defeat".
            panelText.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.CentrePopupText." + key);
            restartButton.gameObject.SetActive(false);
            exitButton.gameObject.SetActive(false);
            
            panel.Show();
        }

        public void PressOk()
        {
            Hide();
            // Listeners receive the OK button itself and run after Hide has already been
            // requested.
            ONPressButton?.Invoke(okButton);
        }

        public void PressExit()
        {
            // Loads the main menu scene by name without hiding the popup first.
            SceneManager.LoadScene("MainMenu");
        }
    }
}
