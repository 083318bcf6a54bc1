/*
 * Tests string lookup and language switching on the StringsController the host builds, and tests
 * LanguageTSVReader on shipped resources or inline text. Switching language changes
 * CultureInfo.CurrentCulture, as the Swedish test shows. Dispose therefore restores the culture
 * captured when the test instance was built and clears the default thread cultures before the base
 * cleanup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using Controller;
using Data;
using RenmeVia.PlatformHandlers;
using Settings.Languages;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The shipped string tables, and StringsController and LanguageTSVReader rules: fallbacks, culture.</summary>
    public class LocalisationTests : EngineTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this holds the culture from before that
        /// test only.
        /// </summary>
        readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        public override void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            // Setting these to null stops threads started by later tests from inheriting a culture
            // set here.
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
            base.Dispose();
        }

        /// <summary>The host's strings controller, at the main menu, with the shipped tables.</summary>
        StringsController Strings()
        {
            // The host runs 20 frames of 0.5 s each on the test's data folder. Its summary text is
            // ignored; only the StringsController singleton it leaves behind is used.
            Host.Program.Run("--frames", "20", "--dt", "0.5", "--data", DataPath);
            return StringsController.Instance;
        }

        static LanguageTSVReader Table(string path) => new LanguageTSVReader(Resources.Load<TextAsset>(path).text);

        /// <summary>Every language's table holds English's keys, each text with the same format arguments.</summary>
        [Fact]
        public void EachShippedTableHoldsEveryKeyWithItsArguments()
        {
            var english = Table("Localization/English");
            var args = new Regex(@"\{\d+\}");
            // Args reduces a text to its distinct placeholders, sorted and joined. For example,
            // "{1} of {0}, {0}" gives "{0} {1}". Two texts match when they use the same set of
            // placeholders, whatever the order or repeats.
            string Args(string text) => string.Join(" ", args.Matches(text).Select(m => m.Value).Distinct().OrderBy(a => a));
            foreach (var language in Resources.Load<LanguageSettingsObject>("Settings/LanguageSettings").languages)
            {
                var table = new LanguageTSVReader(language.stringTable.text);
                // Sorting both key lists makes any missing or extra key in a language fail the
                // comparison.
                Assert.Equal(english.Translations.Keys.OrderBy(k => k), table.Translations.Keys.OrderBy(k => k));
                // Indexing table.Translations by English keys cannot fail here, because the
                // previous assert made the key sets equal. The failure lists the keys whose
                // placeholders differ.
                Assert.Empty(english.Translations.Where(p => Args(p.Value) != Args(table.Translations[p.Key])).Select(p => p.Key));
            }
        }

        [Fact]
        public void AKeyMissingFromTheTableGivesTheKeyItselfOrNothing()
        {
            var strings = Strings();

            Assert.False(strings.ContainsKey("Ui.NoSuchKey"));
            // By default an unknown key gives the key back. With returnKeyIfNotFound false it
            // gives an empty string.
            Assert.Equal("Ui.NoSuchKey", strings.GetStringOrDefault("Ui.NoSuchKey"));
            Assert.Equal("", strings.GetStringOrDefault("Ui.NoSuchKey", returnKeyIfNotFound: false));
        }

        [Fact]
        public void ALanguageWithoutATableReadsTheDefaultTable()
        {
            var strings = Strings();
            strings.UpdateLanguageAndRefresh(AvailableLanguages.Swedish);

            // Swedish has no table of its own, so the English text comes back. The culture still
            // changes to sv.
            Assert.Equal("New profile", strings.GetStringOrDefault("Ui.MenuContent.ProfileSelect.NewProfile"));
            Assert.Equal("sv", CultureInfo.CurrentCulture.Name);
        }

        [Fact]
        public void TheSameLanguageIsReappliedOnlyWhenForced()
        {
            var strings = Strings();
            int changes = 0;
            strings.LanguageChanged += _ => changes++;

            // Asking again for the language already in use raises no LanguageChanged. RefreshFonts
            // raises it once.
            strings.UpdateLanguageAndRefresh(AvailableLanguages.English);
            Assert.Equal(0, changes);

            strings.RefreshFonts();
            Assert.Equal(1, changes);
        }

        [Fact]
        public void TsvReaderKeepsTheFirstOfDuplicateKeysAndSkipsEmptyLines()
        {
            var errors = new List<string>();
            // Only error-level messages containing "duplicate key" are counted. The handler is
            // removed in finally so it does not outlive the test.
            Application.LogCallback log = (text, _, type) => { if (type == LogType.Error && text.Contains("duplicate key")) errors.Add(text); };
            Application.logMessageReceived += log;
            try
            {
                // The input holds A twice, B once and an empty line. The expected result is two
                // entries, A keeping "first", and one error for the second A.
                var reader = new LanguageTSVReader("A\tfirst\n\nB\tbee\nA\tsecond\n");

                Assert.True(reader.TryGetTranslation("A", out var a));
                Assert.Equal("first", a);
                Assert.Equal(2, reader.Translations.Count);
                Assert.Single(errors);
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
        }

        /// <summary>
        /// The regional French and German locales fall back to their base language. For Chinese,
        /// the region decides between Simplified (SG) and Traditional (HK). pt-BR has its own
        /// language, and an unknown locale gives English.
        /// </summary>
        [Theory]
        [InlineData("fr-CH", AvailableLanguages.French)]
        [InlineData("de-LU", AvailableLanguages.German)]
        [InlineData("zh-SG", AvailableLanguages.Chinese_Simplified)]
        [InlineData("zh-HK", AvailableLanguages.Chinese_Traditional)]
        [InlineData("pt-BR", AvailableLanguages.Portuguese_BR)]
        [InlineData("xx-YY", AvailableLanguages.English)]
        public void TheProfilesLocaleGivesItsLanguageFallingBackToTheBaseLanguageThenEnglish(string locale, AvailableLanguages expected)
        {
            Assert.Equal(expected, RenmeVia.Utils.LanguageHelpers.GetLanguageFromLocale(locale));
        }
    }
}
