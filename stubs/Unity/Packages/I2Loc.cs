// Stand-in for the I2 Localization package: one language (English) and no translations.
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string CurrentLanguage { get; set; } = "English";

        public static bool HasLanguage(string language) => language == "English";

        /// <summary>No term is translated, so this is always null.</summary>
        public static string GetTranslation(string term) => null;
    }

    public class Localize : MonoBehaviour
    {
        public static string MainTranslation { get; set; }
    }

    public abstract class RegisterGlobalParameters : MonoBehaviour
    {
        public virtual string GetParameterValue(string ParamName) => null;
    }

    [System.Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        /// <summary>The translation of the term; with no translations, the term itself.</summary>
        public static explicit operator string(LocalizedString s) => LocalizationManager.GetTranslation(s.mTerm) ?? s.mTerm;
    }
}
