using System;

namespace Norrano.SkinColor
{
    public enum GuiAccentColors
    {
        Blue,
        Green,
        Orange,
        Red,
        Default
    }

    public enum AppThemeTypes
    {
        Dark,
        Light
    }

    public class GuiAccentColorChangedEventArgs : EventArgs
    {
        public GuiAccentColorChangedEventArgs(GuiAccentColors accentColor)
        {
            AccentColor = accentColor;
        }

        public GuiAccentColors AccentColor { get; private set; }
    }

    public class GuiAppThemeChangedEventArgs : EventArgs
    {
        public GuiAppThemeChangedEventArgs(AppThemeTypes appTheme)
        {
            AppTheme = appTheme;
        }

        public AppThemeTypes AppTheme { get; private set; }
    }
}
