using System;
using System.Timers;

namespace Norrano.SkinColor
{
    /// <summary>
    /// The accent colour and theme of the maker's settings (HKCU\Software\ExampleVendor\SkinColor,
    /// AccentColor and AppTheme), checked once a second for a change.
    /// </summary>
    public class GuiSkinInfo : IDisposable
    {
        private const string SKIN_COLOR_KEY = "SkinColor";

        private readonly Timer m_timer = new Timer(1000);
        private GuiAccentColors m_accentColor;
        private AppThemeTypes m_appTheme;

        public event EventHandler<GuiAccentColorChangedEventArgs> GuiAccentColorChanged;
        public event EventHandler<GuiAppThemeChangedEventArgs> GuiAppThemeChanged;

        public GuiSkinInfo()
        {
            GetColor(out m_accentColor);
            GetAppTheme(out m_appTheme);
            m_timer.Elapsed += CheckSettings;
            m_timer.Start();
        }

        public void GetColor(out GuiAccentColors accentColor)
        {
            accentColor = VendorSettings.ReadEnum(SKIN_COLOR_KEY, "AccentColor", GuiAccentColors.Blue);
        }

        public void GetAppTheme(out AppThemeTypes appTheme)
        {
            appTheme = VendorSettings.ReadEnum(SKIN_COLOR_KEY, "AppTheme", AppThemeTypes.Dark);
        }

        public void Dispose()
        {
            m_timer.Stop();
            m_timer.Dispose();
        }

        private void CheckSettings(object sender, ElapsedEventArgs e)
        {
            GuiAccentColors accentColor;
            AppThemeTypes appTheme;
            GetColor(out accentColor);
            GetAppTheme(out appTheme);

            if (accentColor != m_accentColor)
            {
                m_accentColor = accentColor;
                GuiAccentColorChanged?.Invoke(this, new GuiAccentColorChangedEventArgs(accentColor));
            }
            if (appTheme != m_appTheme)
            {
                m_appTheme = appTheme;
                GuiAppThemeChanged?.Invoke(this, new GuiAppThemeChangedEventArgs(appTheme));
            }
        }
    }
}
