/*
 * A button that clears all save data and quits the application, but only on the third click. Its
 * label steps the user through the confirmations, and clicks are ignored during installation.
 */
using UnityEngine;
using TMPro;

namespace BrivoRo.Animo.Unity.UI
{
    public class ClearSaveDataButton : AnimoButtonElement
    {
        public TextMeshProUGUI Text;
        public int Attempts { get; set; }
        private bool IsInstalling => AnimoSystem.SystemState == AnimoSystemStates.Installing;

        protected override void OnButtonClick()
        {
            if (IsInstalling)
                return;

            // Hacky code to protect against stray clicks
            if (Attempts is < 2)
            {
                Attempts++;
                return;
            }

            Analytics.ClearProgressPressed();
            AnimoSystem.ClearSaveData();
            Application.Quit();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Hiding the button resets the confirmation count.
            Attempts = 0;
        }

        private void Update()
        {
            if (!Text)
                return;

            Text.text = Attempts switch
            {
                _ when IsInstalling => "Can't Clear Save Data Right Now",
                1 => "Are You Sure?",
                2 => "Application will Quit. OK?",
                _ => "Clear Save Data"
            };
        }
    }
}
