using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Xml;

namespace Norrano.MultiLanguage
{
    /// <summary>
    /// The program's strings in the user's language, from
    /// &lt;program folder&gt;\&lt;folder&gt;\&lt;language&gt;\&lt;file&gt;, whose root element holds one
    /// element for each MessageType and the views' texts. English stands in for a language
    /// that is not shipped.
    /// </summary>
    public class MultiLanguageResource
    {
        private const string DEFAULT_LANGUAGE = "eng";

        private readonly FrameworkElement m_owner;
        private readonly string m_folder;
        private readonly string m_key;
        private readonly string m_root;
        private readonly string m_file;

        public MultiLanguageResource(FrameworkElement owner)
            : this(owner, MultiLanguagePath.LANGUAGE_FOLDER, "_xmlLanguage", "Languages", Assembly.GetEntryAssembly().GetName().Name + ".xml")
        {
        }

        /// <param name="key">the key of the XmlDataProvider, in the application's resources, that the views bind their texts to</param>
        public MultiLanguageResource(FrameworkElement owner, string folder, string key, string root, string file)
        {
            m_owner = owner;
            m_folder = folder;
            m_key = key;
            m_root = root;
            m_file = file;
        }

        /// <summary>
        /// That string of the group in the current language; empty where the file lacks it.
        /// </summary>
        public void GetString(MessageType type, string node, out string text)
        {
            XmlDocument document = new XmlDocument();
            document.Load(GetFile(MultiLanguagePath.ReadLanguage()));
            XmlNode xmlNode = document.SelectSingleNode(string.Format("/{0}/{1}/{2}", m_root, type, node));
            text = xmlNode == null ? string.Empty : xmlNode.InnerText;
        }

        /// <summary>
        /// Switches the views' texts to that language: points the provider at its file.
        /// </summary>
        public void LoadResource(string language, bool isAsynchronous)
        {
            XmlDataProvider provider = m_owner.TryFindResource(m_key) as XmlDataProvider;
            if (provider == null)
            {
                return;
            }
            provider.IsAsynchronous = isAsynchronous;
            provider.XPath = m_root;
            provider.Source = new Uri(GetFile(language));
        }

        private string GetFile(string language)
        {
            string path = MultiLanguagePath.GetLanguageFile(m_folder, language, m_file);
            return File.Exists(path) ? path : MultiLanguagePath.GetLanguageFile(m_folder, DEFAULT_LANGUAGE, m_file);
        }
    }
}
