// Stand-in for MahApps.Metro's message dialogs: a modal dialog over the window with the
// title, the message and the settings' button texts, whose task answers the button pressed.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MetroDialogColorScheme
    {
        Theme,
        Accented,
        Inverted
    }

    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public class MetroDialogSettings
    {
        public MetroDialogSettings()
        {
            AffirmativeButtonText = "OK";
            NegativeButtonText = "Cancel";
        }

        public string AffirmativeButtonText { get; set; }
        public string NegativeButtonText { get; set; }
        public MetroDialogColorScheme ColorScheme { get; set; }
    }

    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            settings = settings ?? window.MetroDialogOptions;
            MessageDialogResult result = MessageDialogResult.Negative;
            Window dialog = new Window
            {
                Owner = window,
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false
            };
            string background = ThemeManager.THEME_BACKGROUND_BRUSH;
            string foreground = ThemeManager.THEME_FOREGROUND_BRUSH;
            if (settings.ColorScheme == MetroDialogColorScheme.Accented)
            {
                background = ThemeManager.ACCENT_BRUSH;
            }
            else if (settings.ColorScheme == MetroDialogColorScheme.Inverted)
            {
                background = ThemeManager.THEME_FOREGROUND_BRUSH;
                foreground = ThemeManager.THEME_BACKGROUND_BRUSH;
            }
            dialog.SetResourceReference(Control.BackgroundProperty, background);
            dialog.SetResourceReference(Control.ForegroundProperty, foreground);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button affirmative = new Button { Content = settings.AffirmativeButtonText, IsDefault = true, MinWidth = 80, Margin = new Thickness(5) };
            affirmative.Click += (sender, e) => { result = MessageDialogResult.Affirmative; dialog.Close(); };
            buttons.Children.Add(affirmative);
            if (style == MessageDialogStyle.AffirmativeAndNegative)
            {
                buttons.Children.Add(new Button { Content = settings.NegativeButtonText, IsCancel = true, MinWidth = 80, Margin = new Thickness(5) });
            }
            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = title, FontSize = 20 });
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(0, 10, 0, 10) });
            panel.Children.Add(buttons);
            dialog.Content = panel;

            dialog.ShowDialog();
            return Task.FromResult(result);
        }
    }
}
