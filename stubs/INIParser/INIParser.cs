// Stand-in for the INIParser asset: reads "[section]" / "key=value" text from a TextAsset into memory, with typed reads and in-memory writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class INIParser
{
    readonly Dictionary<string, Dictionary<string, string>> _sections =
        new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Loads the INI text of the asset; a missing asset gives an empty file.</summary>
    public void Open(TextAsset asset)
    {
        _sections.Clear();
        if (asset == null) return;
        string section = "";
        foreach (var raw in asset.text.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }
            int eq = line.IndexOf('=');
            if (eq <= 0) continue;
            Section(section)[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
    }

    public void Close()
    {
        _sections.Clear();
    }

    public bool ReadValue(string sectionName, string key, bool defaultValue)
    {
        if (!TryGet(sectionName, key, out var s)) return defaultValue;
        if (bool.TryParse(s, out var b)) return b;
        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i != 0;
        return defaultValue;
    }

    public int ReadValue(string sectionName, string key, int defaultValue)
    {
        return TryGet(sectionName, key, out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
            ? i
            : defaultValue;
    }

    public void WriteValue(string sectionName, string key, bool value)
    {
        Section(sectionName)[key] = value ? "1" : "0";
    }

    public void WriteValue(string sectionName, string key, int value)
    {
        Section(sectionName)[key] = value.ToString(CultureInfo.InvariantCulture);
    }

    bool TryGet(string sectionName, string key, out string value)
    {
        value = null;
        return _sections.TryGetValue(sectionName, out var keys) && keys.TryGetValue(key, out value);
    }

    Dictionary<string, string> Section(string name)
    {
        if (!_sections.TryGetValue(name, out var keys))
            _sections[name] = keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        return keys;
    }
}
