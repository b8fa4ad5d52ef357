/*
 * Button that opens the settings panel and then shows its controls sub-panel.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class ShowControlsButton : AnimoButtonElement
    {
        public SettingsPanel SettingsPanel;

        public override string ToolTip => "Controls";

        protected override void Awake()
        {
            base.Awake();
            // Falls back to the nearest SettingsPanel up the hierarchy when none is assigned in
            // the inspector.
            if (!SettingsPanel)
            {
                SettingsPanel = GetComponentInParent<SettingsPanel>();
            }
        }
        protected override void OnButtonClick()
        {
            if (AnimoUI) AnimoUI.ShowPanel(Panels.Settings);
            SettingsPanel.ControlsPanel.IsShowing = true;
        }
    }
}
