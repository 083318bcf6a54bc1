/*
 * Singleton defeat popup driven by a UiTweener. It shows the localized defeat text and offers
 * undo, loading a save or returning to the main menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Utils.UiAnimation;
using Utils;

namespace View.UiHelpers.Panels
{
    public class DefeatPanel : MonoSingleton<DefeatPanel>
    {
        [SerializeField]
        UiTweener panel;

        [SerializeField]
        TextMeshProUGUI panelText;

        [SerializeField]
        private Button undoButton;

        [SerializeField]
        private Button loadButton;

        [SerializeField]
        private Button mainMenuButton;

        public bool IsShown => !panel.IsHidden;

        public void Show()
        {
            panelText.text = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault("Ui.CentrePopupText.Defeat");
            panel.Show();
        }

        public void Hide()
        {
            panel.Hide();
        }

        public void PressUndo()
        {
            // The previous move is undone before the popup hides.
            MonoSingleton<Controller.GameController>.Instance.UndoPreviousMove();
            Hide();
        }

        public void PressLoad()
        {
            // Opens the load menu and leaves this popup shown.
            MonoSingleton<Menus.LoadMenu>.Instance.Show();
        }

        public void PressMainMenu()
        {
            // Loads the main menu scene by name.
            SceneManager.LoadScene("MainMenu");
        }
    }
}
