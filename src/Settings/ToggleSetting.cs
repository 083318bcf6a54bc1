/*
 * Toggle widget for one SettingsInstance. It starts on only when the setting's on field equals 1,
 * and every toggle change goes through SetValue. Switching zen mode refreshes the currency and
 * cost sliders so they lock or unlock. Hovering shows a localized description popup when a string
 * exists for it.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using View.UiHelpers;

namespace Settings
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleSetting : SettingsUIWidget, IPointerEnterHandler, IPointerExitHandler
    {
        public SaveSetting<string, bool> SaveSettingBool;

        [SerializeField] private Toggle settingsToggle;
        [SerializeField] private HoverPopup hoverPopup;
        HoverPopup descriptionPopup;

        public override void InitSetting(SettingsInstance setting)
        {
            base.InitSetting(setting);
            settingsToggle.isOn = settingsInstance.on == 1;
            settingsToggle.onValueChanged.AddListener(SetValue);
            // The restart message is hooked up only if a GameController instance exists when
            // InitSetting runs.
            if(settingsInstance.Key.Equals("ForceLinearRenderTextures") 
               && Utils.MonoSingleton<Controller.GameController>.InstanceExists())
                settingsToggle.onValueChanged.AddListener(value => ShowRestartMissionOnChangeMessage());
        }

        public override void SetInteractable(bool val)
        {
            settingsToggle.interactable = val;
            SetColorState(val);
        }

        public override void SetValue(bool value)
        {
            base.SetValue(value);
            // A Toggle raises onValueChanged only when the value actually changes, so setting the
            // same value from inside the listener does not loop.
            settingsToggle.isOn = value;

            if (settingsInstance.Key.Equals("EnableZenMode"))
            {
                foreach (var settingsUIWidget in SettingsHandler.Instance.SettingsUIWidgets)
                {
                    if (settingsUIWidget.Key.Equals("StartingCurrency") ||
                        settingsUIWidget.Key.Equals("BuildingCostMultiplier"))
                        ((SliderSetting) settingsUIWidget.Value).UpdateText();
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Uses the setting's name key with "Desc" appended; settings with no such string show
            // no popup.
            var descriptionKey = settingsInstance.LocalizedSettingNameKey + "Desc";
            
            if (!Utils.MonoSingleton<Controller.StringsController>.Instance.ContainsKey(descriptionKey))
                return;
            
            var standardText = Utils.MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(descriptionKey);
            // Offsets the popup 10 units right and up from the cursor, scaled by UiScaleFactor.
            var position = eventData.position + new Vector2(10, 10) * UiScaler.UiScaleFactor;
            // The popup is created once, under SettingsHandler, and then reused for later hovers.
            if (descriptionPopup == null)
            {
                descriptionPopup = Instantiate(hoverPopup, position, Quaternion.identity,
                    SettingsHandler.Instance.transform);
            }

            descriptionPopup.ShowAtPosition(position, standardText);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (descriptionPopup != null)
            {
                descriptionPopup.Hide();
            }
        }

        public bool GetValue()
        {
            return settingsToggle.isOn;
        }

        public override void TriggerSave()
        {
            // Saves the toggle's current state, not a stored copy.
            SaveSettingBool?.Invoke(settingsInstance.Key, settingsToggle.isOn);
        }
    }
}
