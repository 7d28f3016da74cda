// Stand-in for HandyControl (not served by any registry here): the language setting of its controls.
namespace HandyControl.Tools
{
    /// <summary>
    /// Holds the language the stand-in controls use for their own texts (such as the message box buttons).
    /// </summary>
    public class ConfigHelper
    {
        public static ConfigHelper Instance { get; } = new();

        /// <summary>
        /// Two-letter language code; English until SetLang is called.
        /// </summary>
        internal string Lang { get; private set; } = "en";

        /// <summary>
        /// Sets the language by culture name, e.g. "es" or "es-AR".
        /// </summary>
        public void SetLang(string lang)
        {
            Lang = new System.Globalization.CultureInfo(lang).TwoLetterISOLanguageName;
        }
    }
}
