/*
 * Difficulty preset asset. Its localization key gives the display name through StringsController,
 * and the same key with "Desc" appended gives the description; for example, "Easy" gives
 * "EasyDesc". It also holds a preset image and the settings it applies. ToString writes each
 * setting followed by a newline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Settings.Difficulty
{
    [Serializable]
    [CreateAssetMenu(fileName = "DifficultySettings", menuName = "Terra Nil/Settings/DifficultySettingsObject")]
    public class DifficultySettingsObject : ScriptableObject
    {
        public string localizedNameKey;
        public string Name => Utils.MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(localizedNameKey);
        
        public string Description => Utils.MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(DescriptionKey);
        
        public string DescriptionKey => localizedNameKey + "Desc";
        
        public Sprite presetImage;
        
        public List<SettingsInstance> difficultySettings;

        public override string ToString()
        {
            string final = "";
            foreach (var setting in difficultySettings)
            {
                final += setting + "\n";
            }

            return final;
        }
    }
}
