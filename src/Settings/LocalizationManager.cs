using System.Collections.Generic;
using UnityEngine;

namespace Settings
{
    /// <summary>
    /// The texts of the current language, from the table Localization/&lt;code&gt;.txt: one
    /// "key&lt;TAB&gt;text" a line. A language without a table uses the EN one.
    /// </summary>
    public class LocalizationManager
    {
        private const string DefaultLanguage = "EN";

        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private string _loadedLanguage;

        /// <summary>
        /// The text for the key in the current language; an unknown key is given back as it is.
        /// </summary>
        public string GetValue(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;
            if (_loadedLanguage != Data.CurrentLanguageCode)
                Load(Data.CurrentLanguageCode);
            string value;
            return _values.TryGetValue(key, out value) ? value : key;
        }

        private void Load(string language)
        {
            _loadedLanguage = language;
            _values.Clear();
            TextAsset table = Resources.Load<TextAsset>("Localization/" + language) ?? Resources.Load<TextAsset>("Localization/" + DefaultLanguage);
            if (table == null)
                return;
            foreach (string line in table.text.Split('\n'))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0)
                    _values[line.Substring(0, tab)] = line.Substring(tab + 1).TrimEnd('\r');
            }
        }
    }
}
