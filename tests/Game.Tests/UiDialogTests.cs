using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils.UiAnimation;
using View.Handlers;
using View.UiHelpers.Panels;
using Xunit;

namespace Game.Tests
{
    /// <summary>Dialogs: MessageHandler's confirmation dialog built with FlexibleTextDialog's fluent calls.</summary>
    public class UiDialogTests : ViewTest
    {
        Transform _menu;

        static TextMeshProUGUI Text(Component parent, string name)
        {
            var text = MapScene.Child<TextMeshProUGUI>(parent, name);
            text.gameObject.AddComponent<StringLookup>();
            return text;
        }

        MessageHandler Messages()
        {
            MapScene.Boot();
            BootWiring.Strings("Ui.Basics.Ok\tOk\nUi.Basics.Cancel\tCancel\nUi.Title\tReally?\nUi.Body\tLose {0}?\n");
            MapScene.Add<ColorHandler>();
            var dialog = MapScene.Prefab<FlexibleTextDialog>("Dialog");
            dialog.gameObject.AddComponent<UiTweener>();
            var buttons = new GameObject("Buttons");
            buttons.transform.SetParent(dialog.transform, false);
            MapScene.Set(dialog, "buttonsParent", buttons.transform);
            MapScene.Set(dialog, "closeButton", MapScene.Child<Button>(dialog, "Close"));
            MapScene.Set(dialog, "titleText", Text(dialog, "Title"));
            MapScene.Set(dialog, "messageText", Text(dialog, "Message"));
            var button = MapScene.Prefab<Button>("TextButton");
            button.gameObject.AddComponent<Image>();
            Text(button, "Label");
            MapScene.Set(dialog, "textButtonPrefab", button);
            var blocker = MapScene.Prefab<Image>("Blocker");
            blocker.gameObject.AddComponent<CanvasGroup>();
            MapScene.Set(dialog, "fullscreenRaycastBlockerPrefab", blocker);
            _menu = new GameObject("MenuDialogs").transform;
            return MapScene.Add<MessageHandler>(m =>
            {
                MapScene.Set(m, "dialogPrefab", dialog);
                MapScene.Set(m, "menuDialogParent", _menu);
            });
        }

        static string Label(Button b) => b.GetComponentInChildren<TextMeshProUGUI>().text;

        [Fact]
        public void ConfirmingWaitsOutItsCountdownThenRunsTheActionAndClosesTheModalDialog()
        {
            var messages = Messages();
            int confirmed = 0;

            var dialog = messages.CreateConfirmationDialog("Ui.Title", "Ui.Body", "everything", () => confirmed++, 2f);

            Assert.True(MessageHandler.IsFullscreenBlocked);
            Assert.Equal("Really?", dialog.transform.Find("Title").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Lose everything?", dialog.transform.Find("Message").GetComponent<TextMeshProUGUI>().text);
            var buttons = dialog.transform.Find("Buttons").GetComponentsInChildren<Button>(true);
            Assert.Equal(2, buttons.Length);
            var ok = buttons[0];
            Assert.False(ok.interactable);
            Assert.Equal("Cancel", Label(buttons[1]));
            Assert.Equal(2, _menu.childCount); // the blocker sits behind the dialog
            Assert.NotNull(_menu.GetChild(0).GetComponent<CanvasGroup>());

            Frames(3, 0.5f);
            Assert.False(ok.interactable);
            Assert.Equal("Ok (1)", Label(ok));
            Frames(2, 0.5f);
            Assert.True(ok.interactable);
            Assert.Equal("Ok", Label(ok));

            ok.onClick.Invoke();
            Assert.Equal(1, confirmed);
            Assert.False(MessageHandler.IsFullscreenBlocked);
            Frames(3, 0.5f);
            Assert.False(dialog); // gone a second after closing, its blocker with it
            Assert.Equal(0, _menu.childCount);
        }

        [Fact]
        public void TheBackKeyClosesWithoutConfirming()
        {
            var messages = Messages();
            int confirmed = 0, closed = 0;
            var dialog = messages.CreateConfirmationDialog("Ui.Title", "Ui.Body", "", () => confirmed++).OnClose(_ => closed++);
            Frames(1);

            Keyboard.current.SetKey(Key.Escape, true); // the profile's default back key
            Frames(1);

            Assert.Equal(0, confirmed);
            Assert.Equal(1, closed);
            Assert.False(MessageHandler.IsFullscreenBlocked);
            Frames(3, 0.5f);
            Assert.False(dialog);
        }
    }
}
