// Stand-in for MahApps.Metro's ThemeManager, Accent and AppTheme: the accent colours and
// themes whose brushes MetroWindow, MetroProgressBar and the dialogs take from the
// application's resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    public class Accent
    {
        internal Accent(string name, Color color)
        {
            Name = name;
            Resources = new ResourceDictionary();
            Resources[ThemeManager.ACCENT_BRUSH] = new SolidColorBrush(color);
        }

        public string Name { get; private set; }

        internal ResourceDictionary Resources { get; private set; }
    }

    public class AppTheme
    {
        internal AppTheme(string name, Color background, Color foreground)
        {
            Name = name;
            Resources = new ResourceDictionary();
            Resources[ThemeManager.THEME_BACKGROUND_BRUSH] = new SolidColorBrush(background);
            Resources[ThemeManager.THEME_FOREGROUND_BRUSH] = new SolidColorBrush(foreground);
        }

        public string Name { get; private set; }

        internal ResourceDictionary Resources { get; private set; }
    }

    public static class ThemeManager
    {
        internal const string ACCENT_BRUSH = "AccentColorBrush";
        internal const string THEME_BACKGROUND_BRUSH = "ThemeBackgroundBrush";
        internal const string THEME_FOREGROUND_BRUSH = "ThemeForegroundBrush";

        private static readonly Accent[] s_accents =
        {
            new Accent("Blue", Color.FromRgb(0x1B, 0xA1, 0xE2)),
            new Accent("Green", Color.FromRgb(0x60, 0xA9, 0x17)),
            new Accent("Orange", Color.FromRgb(0xFA, 0x68, 0x00)),
            new Accent("Red", Color.FromRgb(0xE5, 0x14, 0x00))
        };

        private static readonly AppTheme[] s_appThemes =
        {
            new AppTheme("BaseDark", Color.FromRgb(0x25, 0x25, 0x25), Colors.White),
            new AppTheme("BaseLight", Colors.White, Color.FromRgb(0x25, 0x25, 0x25))
        };

        public static IEnumerable<Accent> Accents
        {
            get { return s_accents; }
        }

        public static Accent GetAccent(string accentName)
        {
            return s_accents.FirstOrDefault(accent => accent.Name == accentName);
        }

        public static AppTheme GetAppTheme(string appThemeName)
        {
            return s_appThemes.FirstOrDefault(appTheme => appTheme.Name == appThemeName);
        }

        /// <summary>
        /// The theme and accent whose brushes the application's resources hold (null where none).
        /// </summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application application)
        {
            ICollection<ResourceDictionary> dictionaries = application.Resources.MergedDictionaries;
            return Tuple.Create(s_appThemes.FirstOrDefault(appTheme => dictionaries.Contains(appTheme.Resources)),
                                s_accents.FirstOrDefault(accent => dictionaries.Contains(accent.Resources)));
        }

        /// <summary>
        /// Puts that accent's and theme's brushes into the application's resources, in place of the last ones.
        /// </summary>
        public static void ChangeAppStyle(Application application, Accent newAccent, AppTheme newTheme)
        {
            ICollection<ResourceDictionary> dictionaries = application.Resources.MergedDictionaries;
            foreach (ResourceDictionary dictionary in s_accents.Select(accent => accent.Resources).Concat(s_appThemes.Select(appTheme => appTheme.Resources)))
            {
                dictionaries.Remove(dictionary);
            }
            dictionaries.Add(newAccent.Resources);
            dictionaries.Add(newTheme.Resources);
        }
    }
}
