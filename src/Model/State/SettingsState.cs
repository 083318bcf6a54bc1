/*
 * Stores player settings as named bool, float, int and key entries in serializable lists, found by
 * exact name with a linear scan. Setting an unknown bool, float or int name appends a new entry,
 * while key bindings can only change for names in the built-in default list. Key bindings are
 * mirrored in a non-serialized name-to-key dictionary that InitializeDefaultKeySettings rebuilds
 * on demand, so every key method calls it first to cope with a freshly loaded object whose
 * dictionary is null.
 */
using System;
using System.Collections.Generic;
using Data;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Model.State
{
    [Serializable]
    public class SettingsState
    {
        [Serializable]
        public class BoolSetting
        {
            public string settingName;
            public bool settingValue;
        }

        [Serializable]
        public class FloatSetting
        {
            public string settingName;
            public float settingValue;
        }

        [Serializable]
        public class IntSetting
        {
            public string settingName;
            public int settingValue;
        }

        [Serializable]
        public class KeySetting
        {
            public string settingName;
            public Key assignedKey;
            public Key defaultKey;
        }

        [SerializeField] List<BoolSetting> boolSettings;
        [SerializeField] List<FloatSetting> floatSettings;
        [SerializeField] List<IntSetting> intSettings;
        [SerializeField] List<KeySetting> keySettings;

        /// <summary>
        /// Not serialized, so it is null after loading and rebuilt from keySettings on the next key
        /// call; SetKeySetting and ResetKeyToDefaultSetting update it alongside assignedKey.
        /// </summary>
        [NonSerialized] Dictionary<string, Key> _keyLookup;

        /// <summary>
        /// Starts with empty bool, float and int lists and the default key bindings.
        /// </summary>
        public SettingsState(PlayerProfileState playerProfileState)
        {
            boolSettings = new List<BoolSetting>();
            floatSettings = new List<FloatSetting>();
            intSettings = new List<IntSetting>();
            InitializeDefaultKeySettings();
        }

        /// <summary>
        /// Updates the first entry whose name matches exactly (case-sensitive) or appends a new
        /// one, so names stay unique while only this method adds them.
        /// </summary>
        public void SetBoolSetting(string name, bool val)
        {
            var found = false;
            foreach (var boolSetting in boolSettings)
            {
                if (boolSetting.settingName.Equals(name))
                {
                    boolSetting.settingValue = val;
                    found = true;
                    break;
                }
            }

            if (!found) boolSettings.Add(new BoolSetting { settingName = name, settingValue = val });
        }

        /// <summary>
        /// Returns defaultValue when no entry matches; the default is not stored.
        /// </summary>
        public bool GetBoolSetting(string name, bool defaultValue = false)
        {
            foreach (var boolSetting in boolSettings)
            {
                if (boolSetting.settingName.Equals(name))
                {
                    return boolSetting.settingValue;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Same update-or-append rule as SetBoolSetting, for floats.
        /// </summary>
        public void SetFloatSetting(string name, float val)
        {
            var found = false;
            foreach (var intSetting in floatSettings)
            {
                if (intSetting.settingName.Equals(name))
                {
                    intSetting.settingValue = val;
                    found = true;
                    break;
                }
            }

            if (!found) floatSettings.Add(new FloatSetting { settingName = name, settingValue = val });
        }

        /// <summary>
        /// Unlike GetBoolSetting, the fallback has no default value and must be passed.
        /// </summary>
        public float GetFloatSetting(string name, float defaultValue)
        {
            foreach (var intSetting in floatSettings)
            {
                if (intSetting.settingName.Equals(name))
                {
                    return intSetting.settingValue;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Same update-or-append rule as SetBoolSetting, for ints.
        /// </summary>
        public void SetIntSetting(string name, int val)
        {
            var found = false;
            foreach (var intSetting in intSettings)
            {
                if (intSetting.settingName.Equals(name))
                {
                    intSetting.settingValue = val;
                    found = true;
                    break;
                }
            }

            if (!found) intSettings.Add(new IntSetting { settingName = name, settingValue = val });
        }

        public int GetIntSetting(string name, int defaultValue)
        {
            foreach (var intSetting in intSettings)
            {
                if (intSetting.settingName.Equals(name))
                {
                    return intSetting.settingValue;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Names not in keySettings are ignored, so new bindings cannot be added here; the lookup
        /// is updated too so GetKeySetting sees the change at once.
        /// </summary>
        public void SetKeySetting(string name, Key val)
        {
            InitializeDefaultKeySettings();

            foreach (var keySetting in keySettings)
            {
                if (keySetting.settingName.Equals(name))
                {
                    keySetting.assignedKey = val;
                    _keyLookup[keySetting.settingName] = val;
                    return;
                }
            }
        }

        public Key GetKeySetting(string name)
        {
            InitializeDefaultKeySettings();
            // Names with no binding give Key.None instead of throwing.
            if (_keyLookup is null || !_keyLookup.ContainsKey(name)) return Key.None;
            else return _keyLookup[name];
        }

        /// <summary>
        /// Reads defaultKey from the list because the lookup holds only assigned keys; unknown
        /// names give Key.None.
        /// </summary>
        public Key GetDefaultKeySetting(string name)
        {
            InitializeDefaultKeySettings();

            foreach (var keySetting in keySettings)
            {
                if (keySetting.settingName.Equals(name))
                {
                    return keySetting.defaultKey;
                }
            }

            return Key.None;
        }

        /// <summary>
        /// Restores assignedKey to defaultKey in both the list and the lookup; unknown names do
        /// nothing.
        /// </summary>
        public void ResetKeyToDefaultSetting(string name)
        {
            InitializeDefaultKeySettings();

            foreach (var keySetting in keySettings)
            {
                if (keySetting.settingName.Equals(name))
                {
                    keySetting.assignedKey = keySetting.defaultKey;
                    _keyLookup[keySetting.settingName] = keySetting.defaultKey;
                    return;
                }
            }
        }

        /// <summary>
        /// Fills keySettings with the default bindings only when it is null or empty; a loaded list
        /// is kept as is and not merged with these defaults, so names missing from it cannot be
        /// bound.
        /// </summary>
        void InitializeDefaultKeySettings()
        {
            if (keySettings is null || keySettings.Count == 0)
            {
                keySettings = new List<KeySetting>
                {
                    new() { settingName = "KeyTier1", assignedKey = Key.Digit1, defaultKey = Key.Digit1 },
                    new() { settingName = "KeyTier2", assignedKey = Key.Digit2, defaultKey = Key.Digit2 },
                    new() { settingName = "KeyTier3", assignedKey = Key.Digit3, defaultKey = Key.Digit3 },
                    new() { settingName = "KeyWeather", assignedKey = Key.Digit4, defaultKey = Key.Digit4 },
                    new() { settingName = "KeyHandbook", assignedKey = Key.Tab, defaultKey = Key.Tab },
                    new() { settingName = "KeyMultiple", assignedKey = Key.LeftShift, defaultKey = Key.LeftShift },
                    new() { settingName = "KeyBack", assignedKey = Key.Escape, defaultKey = Key.Escape },
                    new() { settingName = "KeyPanDown", assignedKey = Key.S, defaultKey = Key.S },
                    new() { settingName = "KeyPanUp", assignedKey = Key.W, defaultKey = Key.W },
                    new() { settingName = "KeyPanLeft", assignedKey = Key.A, defaultKey = Key.A },
                    new() { settingName = "KeyPanRight", assignedKey = Key.D, defaultKey = Key.D },
                    new() { settingName = "KeyResetZoom", assignedKey = Key.Home, defaultKey = Key.Home },
                    new() { settingName = "KeyRotate", assignedKey = Key.R, defaultKey = Key.R },
                    new() { settingName = "KeyZoomIn", assignedKey = Key.Z, defaultKey = Key.Z },
                    new() { settingName = "KeyZoomOut", assignedKey = Key.X, defaultKey = Key.X },
                };
            }

            // Built from assignedKey so loaded rebindings take effect; if two entries share a
            // name, the later one's key wins.
            if (_keyLookup is null || _keyLookup.Count == 0)
            {
                _keyLookup = new Dictionary<string, Key>();
                foreach (var keySetting in keySettings)
                {
                    _keyLookup[keySetting.settingName] = keySetting.assignedKey;
                }
            }
        }
    }
}
