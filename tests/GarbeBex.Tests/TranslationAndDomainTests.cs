/*
 * Checks that update-action captions and XAML translate markup resolve their text from the string
 * table, falling back to a default and then to the key. Also checks that app-domain settings
 * return built-in values when blank and hand back stored values as text.
 */
using System.Reflection;
using GarbeBex.MsiAppInstaller;
using GarbeBex.T4RDock.Mui;
using GarbeBex.T4RDock.Themes;
using Xunit;

namespace GarbeBex.Tests
{
    public class TranslationAndDomainTests
    {
        [Fact]
        public void UpdateActionCaptions_AreTranslatedFromTheStringTable()
        {
            // The Localized attribute on the Auto enum field supplies the string-table key for
            // that caption.
            var caption = typeof(UpdateAction).GetField(nameof(UpdateAction.Auto)).GetCustomAttribute<LocalizedAttribute>();

            Assert.Equal("Install updates automatically", MuiHelper.TranslateText(caption.Key, "another text"));
            Assert.Equal("Fallback", MuiHelper.TranslateText("noSuchKey", "Fallback"));
        }

        [Fact]
        public void TranslateExtension_FallsBackToTheDefaultThenTheKey_AndAddsPostfixBeforeUpperCase()
        {
            // With a null default, the text comes from the table. The postfix is added before
            // upper-casing, so the result ends in ":".
            var caption = new TranslateExtension("globalCaptionDisallowUpdate", null) { Postfix = ":", ToUpper = true };

            Assert.Equal("NEVER CHECK FOR UPDATES:", caption.ProvideValue(null));
            Assert.Equal("Default", new TranslateExtension("noSuchKey", "Default").ProvideValue(null));
            // With no default, the key itself is returned.
            Assert.Equal("noSuchKey", new TranslateExtension { Key = "noSuchKey" }.ProvideValue(null));
        }

        [Fact]
        public void DomainSettings_FallBackWhenBlank_AndMetricsReadBackAsText()
        {
            // Whitespace, null and empty values all count as blank.
            ConfigAppDomain.SetDesiredLanguage(" ");
            ConfigAppDomain.SetSmartDockVendorPanelName(null);
            ConfigAppDomain.SetDockVendorDomainValue("");
            ConfigAppDomain.SetAllowMetricsDomainValue(true);

            // After a blank value is set, the result is "en", not the "de" passed in.
            Assert.Equal("en", ConfigAppDomain.GetDesiredLanguage("de"));
            Assert.Equal("IXSATO Dock", ConfigAppDomain.GetValue(ConfigAppDomain.SmartDockVendorPanelNameDomainKey, null));
            Assert.Equal("ZALTEZA", ConfigAppDomain.GetValue(ConfigAppDomain.SmartDockVendorDomainKey, null));
            // The stored boolean reads back as the text "True".
            Assert.Equal("True", ConfigAppDomain.GetValue(ConfigAppDomain.SmartDockAllowMetricsDomainKey, "False"));
            Assert.Equal("fallback", ConfigAppDomain.GetValue("SmartDockNeverSet", "fallback"));
        }
    }
}
