using System;
using System.Collections.Generic;
using SYDENOR.Localization;
using Xunit;

namespace SYDENOR.Tests
{
    public class LocalizationTests
    {
        static LocalizationData CreateData()
        {
            var data = new LocalizationData();
            data.AddLanguage("English", "EN", "{\"Hello\":\"Hello\",\"Count\":\"{0} of {1}\",\"OnlyEn\":\"English only\"}");
            // FR has an empty Count and no OnlyEn, so both must come from EN.
            data.AddLanguage("Français", "FR", "{\"Hello\":\"Bonjour\",\"Count\":\"\"}");
            data.AddParentLanguage("FR", "EN");
            data.SetCurrentLanguage("FR");
            return data;
        }

        [Fact]
        public void AppTexts_AnswerInCurrentLanguage_FallBackToParent()
        {
            LocalizationData data = CreateData();
            Assert.Equal("Bonjour", data.GetString("Hello"));
            Assert.Equal("English only", data.GetString("OnlyEn"));

            LocalizationManager manager = LocalizationManager.Instance;
            manager.AddLocalization(LocalizationManager.APP, data);
            // The manager is a singleton; the APP localization is removed in finally so that other
            // tests never see it.
            try
            {
                Assert.Equal("FR", Loc.GetAppLanguage());
                Assert.Equal("Bonjour", Loc.Get("Hello"));
                // An empty text counts as missing: the parent's text is formatted.
                Assert.Equal("2 of 5", Loc.Format("Count", 2, 5));
                Assert.True(Loc.HasKey("OnlyEn"));
                Assert.False(Loc.HasKey("Missing"));

                manager.SetLanguage(LocalizationManager.APP, "EN");
                Assert.Equal("Hello", Loc.Get("Hello"));
            }
            finally
            {
                manager.RemoveLocalization(LocalizationManager.APP);
            }
        }

        [Fact]
        public void Localizer_WithReplacementOfAnotherType_StillFollowsAppLanguage()
        {
            LocalizationManager manager = LocalizationManager.Instance;
            manager.AddLocalization(LocalizationManager.APP, CreateData());
            var label = new UnityEngine.GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>();
            try
            {
                var localizer = label.gameObject.AddComponent<UILocalizer>();
                localizer.Set("Hello");
                // The replacement is registered under another key. The label must still follow
                // changes to the APP language.
                localizer.SetReplacementTextGetter(() => "?", "PROJECT");
                Assert.Equal("Bonjour", label.text);

                manager.SetLanguage(LocalizationManager.APP, "EN");
                Assert.Equal("Hello", label.text);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(label.gameObject);
                manager.RemoveLocalization(LocalizationManager.APP);
            }
        }

        [Fact]
        public void MissingTexts_GiveEmpty_MissingLanguageChainThrows()
        {
            LocalizationData data = CreateData();

            Assert.Equal(string.Empty, data.GetString("Missing"));
            // GetString gives empty text for a missing key, while TryGetString reports false and
            // leaves null.
            Assert.False(data.TryGetString("Missing", out string text));
            Assert.Null(text);
            // DE is not loaded and has no parent: EN answers in its place.
            Assert.Equal("Hello", data.GetString("DE", "Hello"));

            data.RemoveLanguage("EN");
            // Once EN is gone the fallback for DE has nothing to answer with, so it throws.
            Assert.Throws<KeyNotFoundException>(() => data.GetString("DE", "Hello"));
        }

        [Fact]
        public void Languages_SetChangesTextInPlace_LastLanguageCannotBeRemoved()
        {
            LocalizationData data = CreateData();
            StringData hello = data.GetStringData("Hello");

            // Set updates the existing node, so references already held see the new text.
            Assert.Same(hello, data.Set("FR", "Hello", "Salut"));
            Assert.Equal("Salut", hello.Value);
            // Set on a language that is not loaded throws rather than adding the language.
            Assert.Throws<KeyNotFoundException>(() => data.Set("DE", "Hello", "Hallo"));

            // Removing the current language makes another one current.
            Assert.True(data.RemoveLanguage("FR"));
            Assert.Equal("EN", data.CurrentLanguage);
            // Throws<Exception> requires exactly the base Exception type, not a subclass.
            Assert.Throws<Exception>(() => data.RemoveLanguage("EN"));
            // The failed removal leaves EN in place.
            Assert.Equal(new List<string> { "EN" }, data.GetAvailableLanguages());
        }
    }
}
