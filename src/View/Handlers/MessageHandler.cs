/*
 * Creates in-game and menu dialogs by cloning one FlexibleTextDialog prefab under one of two
 * parents, then configuring it through chained calls that add buttons, a close button, a screen
 * position or a fullscreen raycast blocker. ShowMessage and ShowMenuMessage differ only in the
 * parent they use, and the non-blocking, tier, defeat, confirmation and resolution dialogs are
 * built on top of them. Which defeat buttons appear depends on whether the undo button is showing
 * and on whether the player profile lists any completed missions. Confirmation and resolution
 * dialogs always go under the menu parent.
 */
using System;
using Controller;
using Global;
using Lib.InteractionModes;
using Menus;
using Menus.MenuElements;
using UnityEngine;
using Utils;
using View.UiHelpers.Panels;

/// <summary>
/// Instantiation class for the dialog prefab that can be used to show in-game dialog messages
/// </summary>
namespace View.Handlers
{
    public class MessageHandler : MonoSingleton<MessageHandler>
    {
        [SerializeField] private Transform dialogParent;
        [SerializeField] private FlexibleTextDialog dialogPrefab;
        [SerializeField] private Transform menuDialogParent;
        [SerializeField] private ConfirmationDialog confirmationDialogPrefab;

        public static bool IsFullscreenBlocked;

        /// <summary>
        /// Each call clones a new dialog; the parent is passed to Init as well as to Instantiate.
        /// </summary>
        public FlexibleTextDialog ShowMessage(string titleKey, string messageKey)
        {
            var dialog = Instantiate(dialogPrefab, dialogParent);
            return dialog.Init(titleKey, messageKey, dialogParent);
        }

        /// <summary>
        /// toInsert is handed to Init along with the keys; how it is merged into the text is
        /// decided by Init.
        /// </summary>
        public FlexibleTextDialog ShowMessage(string titleKey, string messageKey, string toInsert)
        {
            var dialog = Instantiate(dialogPrefab, dialogParent);
            return dialog.Init(titleKey, messageKey, dialogParent, toInsert);
        }

        //Menu messages happen outside of the typical game context (I.E. In the menu) and are always modal. Needs to be 
        //higher in the hierarchy than the pause menu.
        public FlexibleTextDialog ShowMenuMessage(string titleKey, string messageKey)
        {
            var dialog = Instantiate(dialogPrefab, menuDialogParent);
            return dialog.Init(titleKey, messageKey, menuDialogParent);
        }

        public FlexibleTextDialog ShowMenuMessage(string titleKey, string messageKey, string toInsert)
        {
            var dialog = Instantiate(dialogPrefab, menuDialogParent);
            return dialog.Init(titleKey, messageKey, menuDialogParent, toInsert);
        }


        //Needs to be instantiated in the UI overlay canvas (if we want it to show over items in the camera space)
        public FlexibleTextDialog ShowMessageNonBlocking(string titleKey, string messageKey)
        {
            // Places the dialog at 20% of screen width and 80% of screen height, e.g. (384, 864)
            // on a 1920x1080 screen, and gives it a close button. Unlike the tier and defeat
            // dialogs, it adds no fullscreen raycast blocker.
            var message = ShowMessage(titleKey, messageKey).MoveTo(new Vector2(Screen.width * 0.2f, Screen.height * 0.8f))
                        .AddCloseButton();
            return message;
        }

        public FlexibleTextDialog ShowMessageNonBlocking(string titleKey, string messageKey, string toInsert)
        {
            return ShowMessage(titleKey, messageKey, toInsert).MoveTo(new Vector2(Screen.width * 0.2f, Screen.height * 0.8f)).AddCloseButton();
        }

        /// <summary>
        /// The title key is Mission.&lt;key&gt;.Name, and the body key joins the tier number and
        /// the mission key, e.g. tier 2 with mission key Foo gives Ui.DialogContent.Tier2Foo. The
        /// OK button closes the dialog before calling onPressOk, which may be null.
        /// </summary>
        public void ShowMessageForTier(int tier, Action onPressOk = null)
        {
            ShowMessage("Mission." + CampaignStateManager.Instance.GameState.missionKey.ToString() + ".Name",
                    "Ui.DialogContent.Tier" + tier + CampaignStateManager.Instance.GameState.missionKey).AddFullscreenRaycastBlocker()
                .AddButton("Ui.Basics.Ok", dialog =>
                {
                    dialog.PressCloseButton();
                    onPressOk?.Invoke();
                });
        }

        /// <summary>
        /// Adds buttons in this order: undo when the undo button is showing, restart always, then
        /// either return to world map or return to menu.
        /// </summary>
        public void ShowDefeatMessage()
        {
            var message = ShowMessage("Ui.DialogContent.DefeatTitle", "Ui.DialogContent.DefeatMessage").AddFullscreenRaycastBlocker();

            //Can undo
            if (UIHandler.Instance.undoButton.gameObject.activeInHierarchy)
            {
                // Undoes the move, hides the undo button, returns input to the default interaction
                // mode and closes the dialog, so play can continue.
                message.AddButton("Ui.DefeatDialog.UndoLastMove",(flexibleTextDialog => {
                    GameController.Instance.UndoPreviousMove();
                    UIHandler.Instance.undoButton.Hide(false, false);
                    GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>(true);
                    flexibleTextDialog.PressCloseButton();
                }));
            }

            // Restart does not close the dialog itself; it only calls PauseMenu's restart.
            message.AddButton("Ui.DefeatDialog.RestartMap",() =>
            {
                PauseMenu.Instance.PressRestartMap();
            });
            
            //Completed at least one mission
            if (CampaignStateManager.Instance.PlayerProfileState.metaProgressState.completedMissions.Count > 0)
            {
                // Leaving goes through a second confirmation dialog; on OK it loads the world map
                // with the current profile, marks the level as not finished and passes no game
                // state.
                message.AddButton("Ui.DefeatDialog.ReturnToWorldMap", () =>
                {
                    CreateConfirmationDialog("Ui.Basics.Confirmation", "Ui.DefeatDialog.ReturnToWorldMap", "",
                        () =>
                        {
                            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData()
                            {
                                LoadOperation = LoadingScreenManager.LoadOperation.LoadWorldMap,
                                PlayerProfileState = CampaignStateManager.Instance.PlayerProfileState,
                                FinishedLevel = false,
                                GameState = null
                            });
                        });
                });
            }
            else //First time loss
            {
                // With no completed missions, the only exit is the main menu, again behind a
                // confirmation, and the load asks for the game state to be cleared.
                message.AddButton("Ui.DefeatDialog.ReturnToMenu", () =>
                {
                    CreateConfirmationDialog("Ui.Basics.Confirmation", "Ui.DefeatDialog.ReturnToMenu", "",
                        () =>
                        {
                            LoadingScreenManager.Instance.LoadCampaignState(new LoadingScreenManager.LoadOperationData()
                            {
                                LoadOperation = LoadingScreenManager.LoadOperation.LoadMainMenu,
                                PlayerProfileState = CampaignStateManager.Instance.PlayerProfileState,
                                ClearGameState = true,
                            });
                        });
                });
            }
        }

        #region Confirmation Dialogs

        /// <summary>
        /// Creates a Dialog with standard Ok & Cancel options
        /// </summary>
        public FlexibleTextDialog CreateConfirmationDialog(string titleKey, string messageKey, string toInsert = "",
            Action onConfirm = null, float secondsBeforeCanConfirm = -1f)
        {
            // Built as a menu message, so it sits under the menu parent. secondsBeforeCanConfirm
            // is forwarded to the OK button, and its default of -1 is passed through unchanged.
            var dialog = ShowMenuMessage(titleKey, messageKey, toInsert);
            dialog.AddCloseButton().AddFullscreenRaycastBlocker();
            
            // OK closes the dialog first and then runs onConfirm; Cancel only closes it.
            dialog.AddButton("Ui.Basics.Ok", dialog =>
            {
                dialog.PressCloseButton();
                onConfirm?.Invoke();
            }, false, secondsBeforeCanConfirm);
            dialog.AddButton("Ui.Basics.Cancel", dialog =>
            {
                dialog.PressCloseButton();
            },true);
            
            return dialog;
        }

        /// <summary>
        /// Same layout as the overload above, but with a cancel callback that runs after the dialog
        /// closes, and no confirm delay.
        /// </summary>
        public FlexibleTextDialog CreateConfirmationDialog(string titleKey, string messageKey, string toInsert, Action onConfirm, Action onCancel)
        {
            var dialog = ShowMenuMessage(titleKey, messageKey, toInsert);
            dialog.AddCloseButton().AddFullscreenRaycastBlocker();
            
            dialog.AddButton("Ui.Basics.Ok", dialog =>
                    {
                        dialog.PressCloseButton();
                        onConfirm?.Invoke();
                    }
            );
            dialog.AddButton("Ui.Basics.Cancel", dialog =>
            {
                dialog.PressCloseButton();
                onCancel?.Invoke();
            }, true);
            
            return dialog;
        }

        /// <summary>
        /// Offers keep and revert buttons behind a fullscreen raycast blocker. No close button is
        /// added, so those two buttons are the ways this code closes the dialog, and each closes it
        /// before calling its optional callback.
        /// </summary>
        public FlexibleTextDialog ConfirmResolutionDialog(float timeUntilCancel, Action onConfirm = null, Action onCancel = null)
        {
            Debug.Log("Creating countdown dialog".Yellow());
            var dialog = ShowMenuMessage("Ui.MenuContent.ConfirmResolutionTitle", "Ui.MenuContent.ConfirmResolutionBody", "");
            dialog.AddFullscreenRaycastBlocker();
            dialog.AddButton("Ui.MenuContent.KeepResolution", dialog =>
            {
                dialog.PressCloseButton();
                onConfirm?.Invoke();
            }, true);
            dialog.AddButton("Ui.MenuContent.RevertResolution", dialog =>
            {
                dialog.PressCloseButton();
                onCancel?.Invoke();
            }, 10f, false);
            
            return dialog;
        }

        #endregion
    }
}
