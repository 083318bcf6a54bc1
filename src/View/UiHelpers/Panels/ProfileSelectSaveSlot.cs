/*
 * A button for one profile save slot in the profile selection list, named by its position among
 * its siblings, so the first child is slot "0". Populate loads that slot's profile and turns on
 * exactly one of three child objects: new, existing or error. PressButton then acts on whichever
 * of them is active: it shows the stored error, creates a profile, or loads the profile and hides
 * the selection panel. The string lookups are cached in Awake, so Populate and the press handlers
 * depend on Awake having run. PressDeleteSave asks for confirmation before deleting the files and
 * resetting the slot to blank.
 */
using System;
using System.Resources;
using Controller;
using DG.Tweening;
using Framework;
using Global;
using Model;
using Model.State;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.MonoBehaviourMethodExtensions;
using View.Handlers;
using Debug = UnityEngine.Debug;

namespace View.UiHelpers.Panels
{
    public class ProfileSelectSaveSlot : MonoBehaviour
    {
        [SerializeField] private GameObject newSlot;
        [SerializeField] private GameObject existingSlot;
        [SerializeField] private GameObject errorSlot;

        [SerializeField] private TMPro.TextMeshProUGUI newSlotText;
        [SerializeField] private TMPro.TextMeshProUGUI existingSlotName;
        [SerializeField] private TMPro.TextMeshProUGUI existingSlotLevel;
        [SerializeField] private Image existingSlotLevelIcon;
        [SerializeField] private TMPro.TextMeshProUGUI existingSlotPercent;
        [SerializeField] private Button existingDeleteButton;
        [SerializeField] private GameObject errorText;
        
        private StringsController stringsController;

        /// <summary>
        /// Filled in Awake; GetOrCreateStringLookup means the text objects need no lookup set up in
        /// advance.
        /// </summary>
        private StringLookup newSlotStringLookup;
        private StringLookup existingSlotNameStringLookup;
        private StringLookup existingSlotLevlStringLookup;

        /// <summary>
        /// Holds the message of the last exception thrown while loading, shown when the error slot
        /// is pressed.
        /// </summary>
        private string _errorString = null;

        private void Awake()
        {
            stringsController = StringsController.Instance;
            GetStringLookups();
        }

        private void GetStringLookups()
        {
            newSlotStringLookup = newSlotText.GetOrCreateStringLookup();
            existingSlotLevlStringLookup = existingSlotLevel.GetOrCreateStringLookup();
            existingSlotNameStringLookup = existingSlotName.GetOrCreateStringLookup();
        }
        
        public void Populate()
        {
            // The sibling index is the save name, so moving this object among its siblings changes
            // which profile it loads, e.g. the third child loads "2".
            var saveSlotName = transform.GetSiblingIndex().ToString();
            gameObject.name = saveSlotName;
            
            try
            {
                var state = CampaignStateManager.Instance.LoadPlayerProfile(saveSlotName);
                // A null state means no saved profile exists for this slot, so it is offered as a
                // new profile.
                if (state == null)
                {
                    SetToBlank();
                }
                else
                {
                    PopulateWithSave(state);
                }
            }
            catch (Exception e)
            {
                // Any exception from loading puts the slot in its error state instead of stopping
                // the list from filling.
                newSlot.SetActive(false);
                existingSlot.SetActive(false);
                errorSlot.SetActive(true);
                _errorString = e.Message;
                
                Debug.LogError($"Error loading save file {e} {e.StackTrace}");
            }
        }

        private void SetToBlank()
        {
            newSlot.SetActive(true);
            existingSlot.SetActive(false);
            errorSlot.SetActive(false);
            
            newSlotStringLookup.UpdateKeyAndRefresh("Ui.MenuContent.ProfileSelect.NewProfile");
        }
        
        private void PopulateWithSave(PlayerProfileState playerProfileState)
        {
            newSlot.SetActive(false);
            existingSlot.SetActive(true);
            errorSlot.SetActive(false);
            
            existingSlotNameStringLookup.UpdateKeyWithFormattedString("Ui.MenuContent.ProfileSelect.ProfileWithNumber", playerProfileState.profileName);

            // With no last played mission the level text is cleared and the icon keeps whatever
            // sprite it already had.
            if (playerProfileState.metaProgressState.lastPlayedMission == Mission.None)
            {
                existingSlotLevlStringLookup.UpdateKeyAndRefresh(string.Empty);
            }
            else
            {
                existingSlotLevlStringLookup.UpdateKeyAndRefresh($"Mission.{playerProfileState.metaProgressState.lastPlayedMission}.Name");
                var data = ScriptableObjectSingleton<Data.MissionConfig>.Instance.GetDataForKey(playerProfileState.metaProgressState.lastPlayedMission);

                // The icon changes only when the mission config has data for that mission.
                if (data != null)
                {
                    existingSlotLevelIcon.sprite = data.missionIcon;
                }
            }

            // Update percent progress
            if (!StringsController.Instance.IsTurkish)
            {
                // Progress is a fraction turned into a whole percent, e.g. 0.437 becomes "44"
                // followed by a smaller percent sign.
                existingSlotPercent.text = $"{Mathf.RoundToInt(playerProfileState.metaProgressState.GetGlobalRestorationProgress() * 100)}<size=70%>%</size>";
            }
            else
            {
                // Turkish places the percent sign before the number.
                existingSlotPercent.text = $"<size=70%>%</size>{Mathf.RoundToInt(playerProfileState.metaProgressState.GetGlobalRestorationProgress() * 100)}";
            }
        
            // SetUpFont returns the text component, which is assigned back to the field.
            existingSlotPercent = StringsController.Instance.SetUpFont(existingSlotPercent);
        }
        
        public void PressButton()
        {
            var saveSlotName = transform.GetSiblingIndex().ToString();
            
            // CLICK FEEDBACK
            if (errorSlot.activeInHierarchy)
            {
                // The dialog opens only when an error message was kept; the shake below runs on
                // every press of an error slot.
                if (!_errorString.IsNullOrEmpty())
                {
                    MessageHandler.Instance.ShowMessage("Ui.MenuContent.ErrorReadingSaveFile", _errorString)
                        .AddCloseButton().AddFullscreenRaycastBlocker();
                }
                errorText.transform.DOShakePosition(0.3f, 20, 100);
            }
            else if (newSlot.activeInHierarchy)
            {
                // After the profile is created the slot switches to its existing state, so a later
                // press loads this profile.
                CampaignStateManager.Instance.CreateAndAssignNewProfile(saveSlotName);
                PopulateWithSave(CampaignStateManager.Instance.PlayerProfileState);
            }
            else
            {
                // Make sure all profiles are updated before loading the selected one
                ProfileSelectionHandler.Instance.UpdateAllProfileLanguages();
                // The load happens after the language update above and before the panel is hidden.
                CampaignStateManager.Instance.LoadAndAssignPlayerProfile(saveSlotName);

                // Hide the profile panel
                ProfileSelectionHandler.Instance.Hide();
            }
        }

        public void PressDeleteSave()
        {
            var profileName = transform.GetSiblingIndex().ToString();
            // Fetches the localized profile label, which serves as a format string; the slot
            // number is substituted into it with string.Format below.
            var profileNameString = $"{StringsController.Instance.GetStringOrDefault("Ui.MenuContent.ProfileSelect.ProfileWithNumber")}";

            MessageHandler.Instance.CreateConfirmationDialog("Ui.MenuContent.ProfileSelect.DeleteConfirmationTitle",
                "Ui.MenuContent.ProfileSelect.DeleteConfirmationBody",
                string.Format(profileNameString, profileName), 
                () =>
                {
                    // On confirm
                    CampaignStateManager.Instance.DeletePlayerProfileFiles(profileName);
                    // Runs only after the player confirms, showing the slot as empty again.
                    SetToBlank();
                });
        }
    }
}
