/*
 * Toggles the settings panel on click and hides its controls sub-panel. Without an AnimoUI the
 * click does nothing.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class SettingsButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            if(!AnimoUI)
                return;
            
            AnimoUI.TogglePanel(Panels.Settings);
            AnimoUI.SettingsPanel.ControlsPanel.IsShowing = false;
        }

        public override string ToolTip => "Menu";
    }
}
