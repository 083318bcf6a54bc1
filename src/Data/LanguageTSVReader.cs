using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.IO;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Data
{
    public class LanguageTSVReader
    {
        static char SEPARATOR = '\t';

        //ID -> phrase
        Dictionary<string, string> _translations;
        public Dictionary<string, string> Translations => _translations;

        public LanguageTSVReader()
        {
            _translations = new Dictionary<string, string>();
        }
        
        public LanguageTSVReader(string tsvFile)
        {
            _translations = new Dictionary<string, string>();

            StringReader reader = new StringReader(tsvFile);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length == 0) continue;
                List<string> parameters = line.Split(SEPARATOR).ToList();
                if (_translations.ContainsKey(parameters[0]))
                {
                    Debug.LogError($"TSVReader: duplicate key found: {parameters[0]}");
                    continue;
                }
                _translations.Add(parameters[0], parameters[1]);
            }
        }

        public bool ContainsId(string id)
        {
            return _translations.ContainsKey(id);
        }

        public bool TryGetTranslation(string id, out string translation)
        {
            return _translations.TryGetValue(id, out translation);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach(var pair in _translations)
            {
                sb.AppendLine($"{pair.Key}{SEPARATOR}{pair.Value}");
            }
            return sb.ToString();
        }

        public void AddTranslation(string id, string translation)
        {
            _translations.Add(id, translation);
        }
    }
}
