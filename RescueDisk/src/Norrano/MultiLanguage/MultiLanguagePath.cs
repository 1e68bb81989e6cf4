using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using Norrano.SystemManagement;

namespace Norrano.MultiLanguage
{
    /// <summary>
    /// The user's language (the Language value under HKCU\Software\ExampleVendor\MultiLanguage,
    /// else the Windows UI culture's), checked once a second for a change, and the language
    /// files shipped beside the program: Multilanguage\&lt;language&gt;\&lt;program&gt;.xml.
    /// </summary>
    public class MultiLanguagePath : IDisposable
    {
        internal const string LANGUAGE_FOLDER = "Multilanguage";

        private readonly Timer m_timer = new Timer(1000);
        private string m_language;
        private EventHandler<MultiLanguageChangedEventArg> m_multiLanguageChanged;

        /// <summary>
        /// Raised when the user's language changes; the check starts with the first handler.
        /// </summary>
        public event EventHandler<MultiLanguageChangedEventArg> MultiLanguageChanged
        {
            add
            {
                m_multiLanguageChanged += value;
                m_timer.Start();
            }
            remove
            {
                m_multiLanguageChanged -= value;
            }
        }

        public MultiLanguagePath()
        {
            GetLanguage(out m_language);
            m_timer.Elapsed += CheckLanguage;
        }

        /// <summary>
        /// The user's language as a three-letter name such as "eng" or "jpn".
        /// </summary>
        public void GetLanguage(out string language)
        {
            language = ReadLanguage();
        }

        /// <summary>
        /// Whether the program ships that language's file.
        /// </summary>
        public bool IsSupport(string language)
        {
            return File.Exists(GetLanguageFile(LANGUAGE_FOLDER, language, Assembly.GetEntryAssembly().GetName().Name + ".xml"));
        }

        public bool IsFlowDirectionRightToLeft(string language)
        {
            CultureInfo culture = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .FirstOrDefault(c => string.Compare(c.ThreeLetterISOLanguageName, language, true) == 0);
            return culture != null && culture.TextInfo.IsRightToLeft;
        }

        public void Dispose()
        {
            m_timer.Stop();
            m_timer.Dispose();
        }

        internal static string ReadLanguage()
        {
            return VendorSettings.ReadString("MultiLanguage", "Language")
                ?? CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;
        }

        internal static string GetLanguageFile(string folder, string language, string file)
        {
            return Path.Combine(WorkingDirectory.GetCurrentDirectory(), folder, language, file);
        }

        private void CheckLanguage(object sender, ElapsedEventArgs e)
        {
            string language = ReadLanguage();
            if (language != m_language)
            {
                m_language = language;
                m_multiLanguageChanged?.Invoke(this, new MultiLanguageChangedEventArg());
            }
        }
    }
}
