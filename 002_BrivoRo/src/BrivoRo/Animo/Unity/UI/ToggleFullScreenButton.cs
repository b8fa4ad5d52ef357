/*
 * Switches the window between borderless full screen and windowed. Any mode other than
 * FullScreenWindow switches to FullScreenWindow.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class ToggleFullScreenButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            Screen.fullScreenMode = Screen.fullScreenMode == FullScreenMode.FullScreenWindow ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow;
        }
    }
}
