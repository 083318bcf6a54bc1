/*
 * Slider widget for one SettingsInstance. When increments is above zero, the slider runs over
 * whole numbers from 0 to increments, mapped linearly onto min..max. Otherwise it uses min..max
 * directly. _value holds the real setting value and is recomputed from the slider whenever it is
 * read or saved. UpdateText refreshes the label and, for the currency and cost settings, locks or
 * unlocks the slider depending on zen mode and the difficulty preset.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Settings
{
    [RequireComponent(typeof(Slider))]
    public class SliderSetting : SettingsUIWidget
    {
        public SaveSetting<string, float> SaveSettingSlider;

        [SerializeField] private Slider settingsSlider;
        private float _value;
        [SerializeField] private TextMeshProUGUI settingsValue;

        public Slider.SliderEvent OnSliderValueChanged => settingsSlider.onValueChanged;

        public override void InitSetting(SettingsInstance setting)
        {
            base.InitSetting(setting);

            // For example, min 0, max 2 and increments 4 give a slider running 0 to 4 in steps of
            // 1.
            if (setting.increments > 0)
            {
                settingsSlider.minValue = 0;
                settingsSlider.maxValue = setting.increments;
                settingsSlider.wholeNumbers = true;
            }
            else
            {
                settingsSlider.minValue = setting.min;
                settingsSlider.maxValue = setting.max;
            }

            // The default goes through SetValue so that snapping and the label update are applied.
            SetValue(setting.defaultSliderValue);
        }

        public override void SetValue(float value)
        {
            // The unsnapped value is stored, but later reads take the snapped slider position
            // instead.
            _value = value;

            if (SettingsInstance.increments > 0)
                settingsSlider.value = ConvertValueToSnappedValue(value);
            else
                settingsSlider.value = value;

            UpdateText();
        }

        public float GetValue()
        {
            SyncInternalValueWithUiSlider();
            return _value;
        }

        private int ConvertValueToSnappedValue(float input)
        {
            // With min 0, max 2, increments 4 and input 1.3, t is 0.65, the lerp gives 2.6, and
            // the result rounds to 3. Mathf.Lerp clamps t, so out-of-range inputs snap to either
            // end.
            return Mathf.RoundToInt(Mathf.Lerp(0,
                SettingsInstance.increments,
                (input - SettingsInstance.min) / (SettingsInstance.max - settingsInstance.min)));
        }

        public override void SetInteractable(bool val)
        {
            settingsSlider.interactable = val;
            SetColorState(val);
        }

        public override void TriggerSave()
        {
            SyncInternalValueWithUiSlider();
            // Saves only if a handler is attached.
            SaveSettingSlider?.Invoke(settingsInstance.Key, _value);
        }

        public void SyncInternalValueWithUiSlider()
        {
            if (SettingsInstance.increments > 0)
            {
                // Reverses the snapping: slider position 3 times a scalar of 0.5, plus min 0,
                // gives 1.5. So an input of 1.3 reads back as 1.5.
                var scalar = (SettingsInstance.max - SettingsInstance.min) / settingsInstance.increments;
                _value = settingsSlider.value * scalar + SettingsInstance.min;
            }
            else
            {
                _value = settingsSlider.value;
            }

            UpdateText();
        }

        public void UpdateText()
        {
            if (settingsInstance.Key.Equals("StartingCurrency") ||
                settingsInstance.Key.Equals("BuildingCostMultiplier"))
            {
                // The widget stored under EnableZenMode is cast to ToggleSetting.
                if (SettingsHandler.Instance.SettingsUIWidgets.ContainsKey("EnableZenMode"))
                {
                    if (((ToggleSetting) SettingsHandler.Instance.SettingsUIWidgets["EnableZenMode"]).GetValue())
                    {
                        // Returning here leaves the label as it was while zen mode is on.
                        SetInteractable(false);
                        return;
                    }

                    // The preset name is lowercased, so any casing of "custom" re-enables the
                    // slider. Other presets leave interactability unchanged.
                    if (SettingsHandler.Instance.DifficultyDropdown.GetCurrentPreset().ToLower().Contains("custom"))
                    {
                        SetInteractable(true);
                    }
                }
            }
            var numDecimals = SettingsInstance.decimalPlaces;
            // When a percent sign is wanted, it goes before the number when StringsController
            // reports Turkish and after it otherwise.
            var percentageAddon = SettingsInstance.appendWithPercentageSign &&
                                  !Utils.MonoSingleton<Controller.StringsController>.Instance.IsTurkish
                ? "<size=60%>%</size>"
                : "";
            var percentageAddonPre = SettingsInstance.appendWithPercentageSign &&
                                     Utils.MonoSingleton<Controller.StringsController>.Instance.IsTurkish
                ? "<size=60%>%</size>"
                : "";
            if (SettingsInstance.showPercentage)
            {
                // Shows the value's position in the range as 0 to 100; for example, min 0, max 2
                // and value 1.5 show 75.
                settingsValue.text = string.Format("{0}{1:0}{2}", percentageAddonPre, (_value - SettingsInstance.min) / (SettingsInstance.max - SettingsInstance.min) * 100f, percentageAddon);
            }
            else
            {
                // A decimalPlaces value other than 0, 1 or 2 leaves the text unchanged.
                if (numDecimals == 2)
                {
                    settingsValue.text = string.Format("{0}{1:0.00}{2}", percentageAddonPre, _value, percentageAddon);
                }

                if (numDecimals == 1)
                {
                    settingsValue.text = string.Format("{0}{1:0.0}{2}", percentageAddonPre, _value, percentageAddon);
                }

                if (numDecimals == 0)
                {
                    settingsValue.text = string.Format("{0}{1:0}{2}", percentageAddonPre, _value, percentageAddon);
                }
            }

            // SetUpFont's return value replaces the field.
            settingsValue = Utils.MonoSingleton<Controller.StringsController>.Instance.SetUpFont(settingsValue);
        }
    }
}
