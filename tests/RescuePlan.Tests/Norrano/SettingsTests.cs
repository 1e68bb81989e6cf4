using System;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using Norrano.MultiLanguage;
using Norrano.SkinColor;
using Xunit;

namespace RescuePlan.Tests.Norrano
{
    public class SettingsTests : IDisposable
    {
        private const string SKIN_COLOR_KEY = @"Software\ExampleVendor\SkinColor";
        private const string LANGUAGE_KEY = @"Software\ExampleVendor\MultiLanguage";

        public SettingsTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(SKIN_COLOR_KEY, false);
            Registry.CurrentUser.DeleteSubKeyTree(LANGUAGE_KEY, false);
        }

        private static void WriteSetting(string strKey, string strName, string strValue)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strKey))
            {
                key.SetValue(strName, strValue);
            }
        }

        [Theory]
        [InlineData(null, null, GuiAccentColors.Blue, AppThemeTypes.Dark)]
        [InlineData("Green", "Light", GuiAccentColors.Green, AppThemeTypes.Light)]
        [InlineData("Purple", "2", GuiAccentColors.Blue, AppThemeTypes.Dark)]
        public void SkinIsReadFromTheSettingsWithBlueAndDarkByDefault(string strAccent, string strTheme, GuiAccentColors expectedAccent, AppThemeTypes expectedTheme)
        {
            if (strAccent != null)
            {
                WriteSetting(SKIN_COLOR_KEY, "AccentColor", strAccent);
                WriteSetting(SKIN_COLOR_KEY, "AppTheme", strTheme);
            }
            GuiAccentColors accentColor;
            AppThemeTypes appTheme;

            using (GuiSkinInfo skinInfo = new GuiSkinInfo())
            {
                skinInfo.GetColor(out accentColor);
                skinInfo.GetAppTheme(out appTheme);
            }

            Assert.Equal(expectedAccent, accentColor);
            Assert.Equal(expectedTheme, appTheme);
        }

        [Fact]
        public void SkinChangeRaisesItsEvents()
        {
            ManualResetEvent accentChanged = new ManualResetEvent(false);
            ManualResetEvent themeChanged = new ManualResetEvent(false);
            GuiAccentColors accentColor = GuiAccentColors.Blue;
            AppThemeTypes appTheme = AppThemeTypes.Dark;
            using (GuiSkinInfo skinInfo = new GuiSkinInfo())
            {
                skinInfo.GuiAccentColorChanged += (sender, e) => { accentColor = e.AccentColor; accentChanged.Set(); };
                skinInfo.GuiAppThemeChanged += (sender, e) => { appTheme = e.AppTheme; themeChanged.Set(); };

                WriteSetting(SKIN_COLOR_KEY, "AccentColor", "Red");
                WriteSetting(SKIN_COLOR_KEY, "AppTheme", "Light");

                Assert.True(accentChanged.WaitOne(3000) && themeChanged.WaitOne(3000));
            }
            Assert.Equal(GuiAccentColors.Red, accentColor);
            Assert.Equal(AppThemeTypes.Light, appTheme);
        }

        [Fact]
        public void LanguageIsTheSettingElseTheUICulture()
        {
            string strLanguage;
            using (MultiLanguagePath culture = new MultiLanguagePath())
            {
                culture.GetLanguage(out strLanguage);
                Assert.Equal(CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName, strLanguage);

                WriteSetting(LANGUAGE_KEY, "Language", "jpn");
                culture.GetLanguage(out strLanguage);
                Assert.Equal("jpn", strLanguage);
            }
        }

        [Fact]
        public void LanguageChangeRaisesItsEvent()
        {
            ManualResetEvent changed = new ManualResetEvent(false);
            using (MultiLanguagePath culture = new MultiLanguagePath())
            {
                culture.MultiLanguageChanged += (sender, e) => changed.Set();

                WriteSetting(LANGUAGE_KEY, "Language", "jpn");

                Assert.True(changed.WaitOne(3000));
            }
        }

        [Fact]
        public void FlowDirectionIsRightToLeftOnlyForSuchLanguages()
        {
            using (MultiLanguagePath culture = new MultiLanguagePath())
            {
                Assert.True(culture.IsFlowDirectionRightToLeft("ara"));
                Assert.False(culture.IsFlowDirectionRightToLeft("jpn"));
            }
        }
    }
}
