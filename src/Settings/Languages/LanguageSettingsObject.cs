/*
 * Asset listing the LanguageSetting entries, each tying a language to its string table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Settings.Languages
{
    [Serializable]
    [CreateAssetMenu(fileName = "LanguageSettings",menuName = "Terra Nil/Settings/LanguageSettings")]
    public class LanguageSettingsObject: ScriptableObject
    {
        public List<LanguageSetting> languages;
    }
}
