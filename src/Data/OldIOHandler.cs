/*
 * Loads the bundled config INI resource into an IniState once, then returns the cached state on
 * later calls.
 */
using Controller;
using UnityEngine;
using Utils;

namespace Data
{
    public static class OldIOHandler
    {
        private static IniState _loadedIni;

        public static IniState GetIni()
        {
            if (_loadedIni != null)
            {
                return _loadedIni;
            }

            INIParser ini = new INIParser();
            ini.Open(Resources.Load<TextAsset>("config"));

            IniState iniState = new IniState();
            iniState.Load(ini);

            _loadedIni = iniState;

            // Save runs against the still-open parser, so it must come before Close.
            iniState.Save(ini);

            ini.Close();
            return iniState;
        }
    }
}
