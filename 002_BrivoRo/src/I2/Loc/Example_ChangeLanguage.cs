/*
 * Switches the active localization language by name, with parameterless wrappers for English,
 * French and Spanish.
 */
using UnityEngine;

namespace I2.Loc
{
    public class Example_ChangeLanguage : MonoBehaviour
    {
        public void SetLanguage_English() { SetLanguage("English"); }
        public void SetLanguage_French() { SetLanguage("French"); }
        public void SetLanguage_Spanish() { SetLanguage("Spanish"); }

        [ContextMenu("Test Language")]
        public void SetLanguage(string LangName)
        {
            // An unknown language name is ignored and leaves the current language unchanged.
            if (LocalizationManager.HasLanguage(LangName))
                LocalizationManager.CurrentLanguage = LangName;
        }
    }
}
