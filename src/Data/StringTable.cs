/*
 * Reads a JSON text asset into a flat key-to-string table and adds type name aliases for building
 * names.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Data
{
    public class StringTable
    {
        public Dictionary<string, string> ImportFileFromJson(TextAsset text)
        {
            // Selects every leaf token and keys it by its JSON path, so nested objects become
            // dotted keys; newlines are stored as a literal backslash followed by n.
            var dict = JObject.Parse(text.text)
                .SelectTokens("$..*")
                .Where(t => !t.HasValues)
                .ToDictionary(t => t.Path, t => t.ToString().Replace("\n", "\\n"));
            // Each key of the form Building.X.Name is copied to Type.X.Name with the same text;
            // for example Building.Tower.Name also becomes Type.Tower.Name.
            var typeToName = new Dictionary<string, string>();
            foreach (var pair in dict)
            {
                if (pair.Key.StartsWith("Building.") && pair.Key.EndsWith(".Name"))
                {
                    var key = pair.Key.Replace("Building.", "Type.");
                    typeToName.Add(key, pair.Value);
                }
            }
            
            // The aliases are added after the scan because adding to dict while enumerating it
            // would throw.
            foreach (var pair in typeToName)
            {
                dict.Add(pair.Key, pair.Value);
            }
            return dict;
        }

    }
}
