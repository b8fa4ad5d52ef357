/*
 * Quits the application when the button is clicked.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class ExitGameButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            Application.Quit();
        }
    }
}
