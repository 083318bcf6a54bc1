using System.Collections.Generic;
using System.Globalization;
using Controller;
using Data;
using RenmeVia.PlatformHandlers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>StringsController and LanguageTSVReader: key → text per language, fallbacks, culture.</summary>
    public class LocalisationTests : EngineTest
    {
        readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        public override void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
            base.Dispose();
        }

        const string DefaultTable = "Ui.Hello\tHello from the default table\n";

        static StringsController Strings() => BootWiring.Strings(DefaultTable,
            (AvailableLanguages.English, "Ui.Hello\tHello\nUi.OnlyEnglish\tOnly in English\n"),
            (AvailableLanguages.English, "Ui.Hello\tSecond English table\n"),
            (AvailableLanguages.French, "Ui.Hello\tBonjour\n"));

        [Fact]
        public void TextFollowsTheLanguageAndItsCulture()
        {
            var strings = Strings();
            var changes = new List<AvailableLanguages>();
            strings.LanguageChanged += changes.Add;

            Assert.Equal("Hello", strings.GetStringOrDefault("Ui.Hello"));
            Assert.Equal("en", CultureInfo.CurrentCulture.Name);

            strings.UpdateLanguageAndRefresh(AvailableLanguages.French);

            Assert.Equal(AvailableLanguages.French, strings.CurrentLanguage);
            Assert.Equal("Bonjour", strings.GetStringOrDefault("Ui.Hello"));
            Assert.Equal("fr", CultureInfo.CurrentCulture.Name);
            Assert.Equal(new[] { AvailableLanguages.French }, changes);
        }

        [Fact]
        public void AKeyMissingFromTheLanguageGivesTheKeyItself()
        {
            var strings = Strings();
            strings.UpdateLanguageAndRefresh(AvailableLanguages.French);

            Assert.False(strings.ContainsKey("Ui.OnlyEnglish"));
            Assert.Equal("Ui.OnlyEnglish", strings.GetStringOrDefault("Ui.OnlyEnglish"));
        }

        [Fact]
        public void ALanguageWithoutATableReadsTheDefaultTable()
        {
            var strings = Strings();
            strings.UpdateLanguageAndRefresh(AvailableLanguages.Swedish);

            Assert.Equal("Hello from the default table", strings.GetStringOrDefault("Ui.Hello"));
            Assert.Equal("sv", CultureInfo.CurrentCulture.Name);
        }

        [Fact]
        public void TheSameLanguageIsReappliedOnlyWhenForced()
        {
            var strings = Strings();
            int changes = 0;
            strings.LanguageChanged += _ => changes++;

            strings.UpdateLanguageAndRefresh(AvailableLanguages.English);
            Assert.Equal(0, changes);

            strings.RefreshFonts();
            Assert.Equal(1, changes);
        }

        [Fact]
        public void EscapedLineBreaksAndNonBreakingSpacesAreFixed()
        {
            var strings = BootWiring.Strings("Ui.Text\tOne\\ntwo\u00A0three\n");

            Assert.Equal("One\ntwo three", strings.GetStringOrDefault("Ui.Text"));
        }

        [Fact]
        public void TsvReaderKeepsTheFirstOfDuplicateKeysAndSkipsEmptyLines()
        {
            var errors = new List<string>();
            Application.LogCallback log = (text, _, type) => { if (type == LogType.Error && text.Contains("duplicate key")) errors.Add(text); };
            Application.logMessageReceived += log;
            try
            {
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
