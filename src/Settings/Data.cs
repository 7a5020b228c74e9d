namespace Settings
{
    /// <summary>
    /// The game's settings: the language, its texts, and the player's profile.
    /// </summary>
    public static class Data
    {
        public static readonly LocalizationManager LocalizationManager = new LocalizationManager();
        public static readonly PlayerProfile PlayerProfile = PlayerProfile.Load();

        private static string _currentLanguageCode = "EN";

        public static string CurrentLanguageCode
        {
            get { return _currentLanguageCode; }
            set { _currentLanguageCode = value; }
        }

        /// <summary>
        /// Languages written without spaces carry word-wrap delimiters in their texts.
        /// </summary>
        public static bool DoesCurrentLanguageWordwrap()
        {
            return _currentLanguageCode == "JA" || _currentLanguageCode == "ZH";
        }
    }
}
