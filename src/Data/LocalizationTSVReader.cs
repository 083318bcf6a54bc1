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
	public class LocalizationTSVReader
	{
		static char SEPARATOR = '\t';

		enum TsvFields { Notes = 0, DefaultTranslation };

		public List<string> LanguageCodes;
		public List<string> LanguageDisplayNames;
		
		//ID, [note, langCode1, langCode2 ...]
		Dictionary<string, List<string>> _translations;

		public IReadOnlyCollection<string> Ids => _translations.Keys;
		
		public LocalizationTSVReader(string languageID, string languageDisplayName)
		{
			LanguageCodes = new List<string>() { languageID };
			LanguageDisplayNames = new List<string>() { languageDisplayName };
			_translations = new Dictionary<string, List<string>>()
			{
				{ "ExampleID", new List<string>() { "ExampleNote", "ExampleTranslation" } }
			};
		}

		public LocalizationTSVReader(string tsvFile)
		{
			_translations = new Dictionary<string, List<string>>();

			StringReader reader = new StringReader(tsvFile);
			//First line is the languages code, with a bunch of \t before it
			LanguageCodes = reader.ReadLine().Split(SEPARATOR).Where((x, i) => i > (int)TsvFields.DefaultTranslation).ToList();

			LanguageDisplayNames = reader.ReadLine().Split(SEPARATOR).Where((x, i) => i > (int)TsvFields.DefaultTranslation).ToList();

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

				_translations.Add(parameters[0], parameters.GetRange(1, parameters.Count - 1));
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(SEPARATOR);
			foreach (var lang in LanguageCodes)
			{
				sb.Append($"{SEPARATOR}{lang}");
			}
            

			sb.AppendLine();

			sb.Append($"LANGUAGE_CODE{SEPARATOR}Notes");

			foreach (var name in LanguageDisplayNames)
			{
				sb.Append($"{SEPARATOR}{name}");
			}

			sb.AppendLine();

			foreach (var v in _translations)
			{
				sb.AppendLine($"{v.Key}{SEPARATOR}{string.Join(SEPARATOR.ToString(), v.Value)}");
			}

			return sb.ToString();
		}

		public List<LanguageTSVReader> GenerateLanguageTSV()
		{
			var result = new List<LanguageTSVReader>();

			foreach (var lang in LanguageCodes)
			{
				result.Add(new LanguageTSVReader());
			}

			foreach (var v in _translations)
			{
				for (var iLang = 0; iLang < LanguageCodes.Count; iLang++)
				{
					if (v.Value.Count < 2)
					{
						Debug.LogError($"Make sure that there is at least one translation for a key.\n{v.Key} don't have it!");
						result[iLang].AddTranslation(v.Key, v.Key + " missing");
						continue;
					}

					result[iLang].AddTranslation(v.Key, v.Value.Count > iLang + 1 ? v.Value[iLang + 1] : v.Value[1]);
				}
			}

			return result;
		}

		public bool AddNewTranslation(string id, string note, string translation)
		{
			if(string.IsNullOrEmpty(translation.Trim()))
			{
				bool isNew = !_translations.ContainsKey(id);
				_translations[id] = new List<string>() { note };
				for (int i = 0; i < LanguageCodes.Count; ++i)
				{
					_translations[id].Add(translation);
				}
				return isNew;
			}

			if (!_translations.TryGetValue(id, out var tr))
			{
				_translations.Add(id, new List<string>() { note, translation });
				Debug.Log($"NEW Translation found: {id}\t{translation}");
				return true;
			}
			else
			{
				string prev = tr.Count > (int)TsvFields.DefaultTranslation ? tr[(int)TsvFields.DefaultTranslation] : "";
				string note_prev = tr.Count > (int)TsvFields.Notes ? tr[(int)TsvFields.Notes] : "";
				if(tr.Count <= (int)TsvFields.Notes || !prev.Trim().Equals(translation.Trim()))
				{
					_translations[id] = new List<string>() { note, translation };
                    
					Debug.Log($"Existing Translation updated: {id} '{prev}' -> '{translation}' note: '{note}'");
				}
			}

			return false;
		}

		public void RemoveTranslation(string id)
		{
			_translations.Remove(id);
		}

	}
}
