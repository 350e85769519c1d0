using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace ElmeZa.UI.Driver
{
    /// <summary>
    /// The language of the UI: one loose XAML dictionary of strings per language in
    /// Resources\Language beside the exe, named by its code (en-US.xaml).
    /// </summary>
    public partial class DriverInstance
    {
        private const string DefaultLanguage = "en-US";
        private const string SystemLanguage = "System";

        private static string LanguageFolder => Path.Combine(AppContext.BaseDirectory, "Resources", "Language");

        /// <summary>
        /// Code → display name, for the languages whose dictionary ships.
        /// </summary>
        public Dictionary<string, string> existLanguages
        {
            get
            {
                return configManager.GetLangDisplay()
                    .Where(x => File.Exists(Path.Combine(LanguageFolder, x.Key + ".xaml")))
                    .ToDictionary(x => x.Key, x => x.Value);
            }
        }

        /// <summary>
        /// The saved language; "System" (the default) and a language that no longer ships resolve
        /// to the system's UI language when it ships, else to English.
        /// </summary>
        public string GetCurrentLang()
        {
            Dictionary<string, string> languages = existLanguages;
            string lang = configManager.jsonTempConfig.Language;
            if (lang == SystemLanguage || !languages.ContainsKey(lang))
            {
                lang = languages.ContainsKey(CultureInfo.CurrentUICulture.Name) ? CultureInfo.CurrentUICulture.Name : DefaultLanguage;
            }
            return lang;
        }

        /// <summary>
        /// Saves the choice and puts its dictionary in place of the one in use.
        /// </summary>
        public void ChangeLanguage(string lang)
        {
            configManager.jsonTempConfigAutoSave.Update(x => x.Language = lang);
            LoadLanguage(lang);
        }

        /// <summary>
        /// No lambda here: one over a WPF type would sit in the class's shared closure and keep the
        /// whole class from loading where WPF is absent (the tests).
        /// </summary>
        private void LoadLanguage(string lang)
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            for (int i = dictionaries.Count - 1; i >= 0; i--)
            {
                Uri source = dictionaries[i].Source;
                if (source != null && source.IsFile && Path.GetDirectoryName(source.LocalPath) == Path.GetFullPath(LanguageFolder))
                {
                    dictionaries.RemoveAt(i);
                }
            }
            dictionaries.Add(new ResourceDictionary { Source = new Uri(Path.Combine(LanguageFolder, lang + ".xaml")) });
        }
    }
}
