/*
 * A serializable description of one setting. It holds the setting's keys, slider range and
 * formatting, platform filters, type and default values. ToString renders the localized name and
 * the default as "name: value".
 */
using System;
using Controller;
using RenmeVia;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Settings {
    [Serializable]
    public class SettingsInstance {
        public string LocalizedSettingNameKey;
        public string Key;
        public float min;
        public float max;
        public SettingsPlatform platform = SettingsPlatform.All;
        public SettingsPlatformDesktop platformDesktop =
            SettingsPlatformDesktop.All;
        public int increments = -1;
        public int decimalPlaces = 2;
        public SettingsType Type;
        public float defaultSliderValue;
        /// <summary>
        /// Keeps values that were serialized under the former field name when the object is loaded.
        /// </summary>
        [FormerlySerializedAs("appendWithPercentage")]
        public bool appendWithPercentageSign;
        public int on;
        public int defaultValue;
        public bool showPercentage;
        public bool disable;

        public override string ToString() {
            if (Type == SettingsType.Toggle) {
                // Only on == 1 counts as enabled. 0, 2 or any other value shows as disabled.
                string toggleString = on == 1
                    ? MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.Basics.Enabled")
                    : MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.Basics.Disabled");
                return MonoSingleton<StringsController>.Instance.GetStringOrDefault(LocalizedSettingNameKey) + ": " +
                       toggleString;
            }
            if (Type == SettingsType.Slider) {
                // Rounds to the nearest whole number, with halves going to even, so 2.5 shows 2
                // and 3.5 shows 4. A value such as -0.4 rounds to 0 and is shown, while -1 or a
                // disabled setting shows as not applicable.
                var value = Mathf.RoundToInt(defaultSliderValue);
                string val = value.ToString();
                if (value < 0 || disable) {
                    val = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.Basics.NotApplicable");
                }
                return MonoSingleton<StringsController>.Instance.GetStringOrDefault(LocalizedSettingNameKey) + ": " + val;
            }
            // Any type other than toggle or slider gives an empty string.
            return "";
        }
        
    }

}
