/*
 * An asset made from the editor menu. It groups settings entries into general, video, audio and
 * controls lists, and it holds the prefabs for toggle, slider, resolution and key-map setting
 * widgets.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "GameSettings", menuName = "Terra Nil/Settings/GameSettings")]
[System.Serializable]
public class GameSettings : SerializedScriptableObject
{
    public List<Settings.SettingsInstance> GeneralSettings;
    public List<Settings.SettingsInstance> VideoSettings;
    public List<Settings.SettingsInstance> AudioSettings;
    public List<Settings.SettingsInstance> ControlsSettings;
    public Settings.ToggleSetting toggleSettingPrefab;
    public Settings.SliderSetting sliderSettingPrefab;
    public Settings.ResolutionSettings resolutionSettingPrefab;
    public Settings.KeyMapSetting keyMapSettingPrefab;
}
