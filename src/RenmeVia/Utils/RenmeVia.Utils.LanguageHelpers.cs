/*
 * Maps between platform locale strings, the AvailableLanguages enum, display names, name keys and
 * (language, region-or-script) pairs. GetLanguageFromLocale matches exact, case-sensitive locale
 * strings; any other string longer or shorter than two characters is retried once on its first two
 * characters. An unmatched two-letter code falls back to English. The enum-to-string methods throw
 * ArgumentOutOfRangeException for any enum value they don't list. English is the fixed default
 * language.
 */
using System;
using RenmeVia.PlatformHandlers;
using UnityEngine;

namespace RenmeVia.Utils
{
	public static class LanguageHelpers
	{
		/// <summary>
		/// Languages that IsAlternativeNounAdjectiveOrder reports true for; adding a language here
		/// is the only change needed to switch its word order.
		/// </summary>
		private static AvailableLanguages[] alternativeNounAdjectiveOrder = {
			AvailableLanguages.Arabic,
			AvailableLanguages.French,
			AvailableLanguages.Italian,
			AvailableLanguages.Korean,
			AvailableLanguages.Portuguese_BR,
			AvailableLanguages.Spanish_ES,
			AvailableLanguages.Spanish_MX,
			AvailableLanguages.Thai
		};
		
		/// <summary>
		/// Linear scan over the eight entries above; any language not listed returns false.
		/// </summary>
		public static bool IsAlternativeNounAdjectiveOrder(this AvailableLanguages language)
		{
			return Array.Exists(alternativeNounAdjectiveOrder, element => element == language);
		}
		
		/// <summary>
		/// Only exact, case-sensitive strings match the cases. "FR-fr" reaches default, is cut to
		/// "FR", matches nothing, and returns English.
		/// </summary>
		public static AvailableLanguages GetLanguageFromLocale(string locale)
		{
			var language = AvailableLanguages.English;
			switch (locale)
			{
				//arabic
				case "ar":
				case "ar-SA":
					language = AvailableLanguages.Arabic;
					break;

				//german
				case "de":
				case "de-DE":
				case "de-AT":
				case "de-CH":
					language = AvailableLanguages.German;
					break;

				//english
				case "en":
				case "en-GB":
				case "en-US":
					language = AvailableLanguages.English;
					break;

				//spanish
				case "es":
				case "es-ES":
					language = AvailableLanguages.Spanish_ES;
					break;

				//spanish 419
				case "es-MX":
				case "es-419":
				case "es-AR":
				case "es-CL":
				case "es-CO":
					language = AvailableLanguages.Spanish_MX;
					break;

				//french
				case "fr":
				case "fr-FR":
				case "fr-BE":
				case "fr-CH":
					language = AvailableLanguages.French;
					break;

				//italian
				case "it":
				case "it-IT":
					language = AvailableLanguages.Italian;
					break;

				//japanese
				case "ja":
				case "ja-JP":
					language = AvailableLanguages.Japanese;
					break;

				//korean
				case "ko":
				case "ko-KR":
					language = AvailableLanguages.Korean;
					break;

				//polish
				case "pl-PL":
				case "pl":
					language = AvailableLanguages.Polish;
					break;

				//portuguese
				case "pt":
				case "pt-PT":
					language = AvailableLanguages.Portuguese_PT;
					break;

				//brasilian pt
				case "pt-BR":
					language = AvailableLanguages.Portuguese_BR;
					break;

				//russian
				case "ru":
				case "ru-RU":
					language = AvailableLanguages.Russian;
					break;

				//swedish
				case "sv":
				case "sv-SE":
					language = AvailableLanguages.Swedish;
					break;

				//thai
				case "th":
				case "th-TH":
					language = AvailableLanguages.Thai;
					break;

				//turkish
				case "tr":
				case "tr-TR":
					language = AvailableLanguages.Turkish;
					break;

				//simplified chinese
				case "zh":
				case "zh-Hans":
				case "zh-CN":
				case "zh-SG":	// Singapore
				case "zh-Hans-SG":
					language = AvailableLanguages.Chinese_Simplified;
					break;

				//traditional chinese
				case "zh-Hant":
				case "zh-TW":
				case "zh-Hant-TW":
				case "zh-HK":

					language = AvailableLanguages.Chinese_Traditional;
					break;
				// Example: "fr-CA" is not listed, so its length of 5 leads to a retry on "fr",
				// which gives French. "zh-Hant-HK" is not listed either and is cut to "zh", which
				// gives Chinese_Simplified.
				default:
					// Recursion goes at most one level, because the retried string is exactly two
					// characters. A one-character or empty locale makes Substring(0, 2) throw
					// ArgumentOutOfRangeException, and a null locale reaches this branch and
					// throws on Length.
					if (locale.Length != 2)
					{
						return GetLanguageFromLocale(locale.Substring(0, 2));
					}
					
					break;
			}

			return language;
		}

		/// <summary>
		/// Display names for UI text; unlike the name keys below, the two Portuguese variants get
		/// different names here.
		/// </summary>
		public static string GetLanguageNameFromLanguage(AvailableLanguages language)
		{
			switch (language)
			{
				case AvailableLanguages.English:
					return "English";
				case AvailableLanguages.French:
					return "French";
				case AvailableLanguages.Italian:
					return "Italian";
				case AvailableLanguages.German:
					return "German";
				case AvailableLanguages.Spanish_ES:
					return "Spanish";
				case AvailableLanguages.Spanish_MX:
					return "Spanish (MX)";
				case AvailableLanguages.Russian:
					return "Russian";
				case AvailableLanguages.Polish:
					return "Polish";
				case AvailableLanguages.Portuguese_PT:
					return "Portuguese (PT)";
				case AvailableLanguages.Portuguese_BR:
					return "Portuguese (BR)";
				case AvailableLanguages.Japanese:
					return "Japanese";
				case AvailableLanguages.Korean:
					return "Korean";
				case AvailableLanguages.Chinese_Traditional:
					return "Traditional Chinese";
				case AvailableLanguages.Chinese_Simplified:
					return "Simplified Chinese";
				case AvailableLanguages.Turkish:
					return "Turkish";
				case AvailableLanguages.Arabic:
					return "Arabic";
				case AvailableLanguages.Thai:
					return "Thai";
				case AvailableLanguages.Swedish:
					return "Swedish";
				default:
					throw new ArgumentOutOfRangeException(nameof(language), language, null);
			}
		}
		
		/// <summary>
		/// Name keys differ from display names: Spanish_MX gives "SpanishLatAm" and Chinese uses
		/// names without spaces.
		/// </summary>
		public static string GetLanguageNameKeyFromLanguage(this AvailableLanguages language)
		{
			switch (language)
			{
				case AvailableLanguages.English:
					return "English";
				case AvailableLanguages.French:
					return "French";
				case AvailableLanguages.Italian:
					return "Italian";
				case AvailableLanguages.German:
					return "German";
				case AvailableLanguages.Spanish_ES:
					return "Spanish";
				case AvailableLanguages.Spanish_MX:
					return "SpanishLatAm";
				case AvailableLanguages.Russian:
					return "Russian";
				case AvailableLanguages.Polish:
					return "Polish";
				// Both Portuguese variants share the "BrazilianPt" key, so the key alone can't
				// tell them apart.
				case AvailableLanguages.Portuguese_PT:
				case AvailableLanguages.Portuguese_BR:
					return "BrazilianPt";
				case AvailableLanguages.Japanese:
					return "Japanese";
				case AvailableLanguages.Korean:
					return "Korean";
				case AvailableLanguages.Chinese_Traditional:
					return "TraditionalChinese";
				case AvailableLanguages.Chinese_Simplified:
					return "SimplifiedChinese";
				case AvailableLanguages.Turkish:
					return "Turkish";
				case AvailableLanguages.Arabic:
					return "Arabic";
				case AvailableLanguages.Thai:
					return "Thai";
				case AvailableLanguages.Swedish:
					return "Swedish";
				default:
					throw new ArgumentOutOfRangeException(nameof(language), language, null);
			}
		}

		/// <summary>
		/// The second item is a region for most languages, but "419" for Spanish_MX and the script
		/// tags "Hant"/"Hans" for Chinese. Joined with a hyphen, every pair maps back through
		/// GetLanguageFromLocale to the same language, for example "es-419" to Spanish_MX and
		/// "zh-Hans" to Chinese_Simplified.
		/// </summary>
		public static (string, string) GetLocaleFromLanguage(this AvailableLanguages language)
		{
			switch (language)
			{
				case AvailableLanguages.English:
					return ("en", "US");
				case AvailableLanguages.French:
					return ("fr", "FR");
				case AvailableLanguages.Italian:
					return ("it", "IT");
				case AvailableLanguages.German:
					return ("de", "DE");
				case AvailableLanguages.Spanish_ES:
					return ("es", "ES");
				case AvailableLanguages.Spanish_MX:
					return ("es", "419");
				case AvailableLanguages.Russian:
					return ("ru", "RU");
				case AvailableLanguages.Polish:
					return ("pl", "PL");
				case AvailableLanguages.Portuguese_PT:
					return ("pt", "PT");
				case AvailableLanguages.Portuguese_BR:
					return ("pt", "BR");
				case AvailableLanguages.Japanese:
					return ("ja", "JP");
				case AvailableLanguages.Korean:
					return ("ko", "KR");
				case AvailableLanguages.Chinese_Traditional:
					return ("zh", "Hant");
				case AvailableLanguages.Chinese_Simplified:
					return ("zh", "Hans");
				case AvailableLanguages.Turkish:
					return ("tr", "TR");
				case AvailableLanguages.Arabic:
					return ("ar", "SA");
				case AvailableLanguages.Thai:
					return ("th", "TH");
				case AvailableLanguages.Swedish:
					return ("sv", "SE");
				default:
					throw new ArgumentOutOfRangeException(nameof(language), language, null);
			}
		}

		/// <summary>
		/// Returns only the second item of the default pair, so the result is "US", not "en".
		/// </summary>
		public static string GetDefaultLocal()
		{
			return GetLocaleFromLanguage(GetDefaultLanguage()).Item2;
		}

		public static AvailableLanguages GetDefaultLanguage()
		{
			return AvailableLanguages.English;
		}
	}
}
