// Stand-in for MahApps.Metro's MetroWindow: a Window in the theme's and accent's colours,
// with the settings its message dialogs take by default.
using System.Windows;
using MahApps.Metro.Controls.Dialogs;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            MetroDialogOptions = new MetroDialogSettings();
            SetResourceReference(BackgroundProperty, ThemeManager.THEME_BACKGROUND_BRUSH);
            SetResourceReference(ForegroundProperty, ThemeManager.THEME_FOREGROUND_BRUSH);
            SetResourceReference(BorderBrushProperty, ThemeManager.ACCENT_BRUSH);
        }

        public MetroDialogSettings MetroDialogOptions { get; set; }
    }
}
