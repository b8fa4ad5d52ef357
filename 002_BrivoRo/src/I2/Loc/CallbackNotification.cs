/*
 * Fills the {PLAYER_COLOR} placeholder in the text being localized with the translated Color/Red
 * term, and skips empty text.
 */
using UnityEngine;

namespace I2.Loc
{
    public class CallbackNotification : MonoBehaviour
    {
        public void OnModifyLocalization()
        {
            if (string.IsNullOrEmpty(Localize.MainTranslation))
                return;

            var color = LocalizationManager.GetTranslation("Color/Red");
            Localize.MainTranslation = Localize.MainTranslation.Replace("{PLAYER_COLOR}", color);
        }
    }
}
