/*
 * Pairs one language value with the TextAsset holding its string table.
 */
using System;
using UnityEngine;
using RenmeVia.PlatformHandlers;

namespace Settings.Languages
{
    [Serializable]
    public class LanguageSetting
    {
        public AvailableLanguages availableLanguages;
        public TextAsset stringTable;
    }
}
