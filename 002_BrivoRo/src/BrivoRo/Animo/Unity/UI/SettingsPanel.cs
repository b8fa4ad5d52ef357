/*
 * Settings panel that closes in steps when its background blocker is clicked. An open controls
 * sub-panel closes first. Otherwise every panel is cleared through AnimoUI, or this panel hides
 * itself when there is no AnimoUI.
 */
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class SettingsPanel : AnimoPanelElement
    {
        public Button Blocker;
        public ControlsPanel ControlsPanel;

        protected override void Awake()
        {
            base.Awake();
            // The blocker is optional. Without one, background clicks do nothing.
            if (Blocker)
            {
                Blocker.onClick.AddListener(OnBackgroundClicked);
            }
        }

        private void OnBackgroundClicked()
        {
            if (ControlsPanel.IsShowing)
            {
                ControlsPanel.IsShowing = false;
                return;
            }
            
            if (AnimoUI)
            {
                AnimoUI.ShowPanel(Panels.None);
                return;
            }
            
            IsShowing = false;
        }
    }
}
