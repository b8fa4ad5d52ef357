
/*
 * Closes any open panel, sends an analytics event, then opens the training cloud.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class GoToCloudButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            if (AnimoUI.IsPanelOpen)
            {
                AnimoUI.ShowPanel(Panels.None);
            }

            // Both branches open the cloud the same way. Only the analytics event differs,
            // depending on whether the cloud is already the current mode.
            if (LevelManager.Mode == LevelManagerModes.TrainingCloud)
            {
                Analytics.BackToCloudButtonPressed();
                LevelManager.OpenCloud(null);
            }
            else
            {
                Analytics.CloudButtonPressed();
                LevelManager.OpenCloud(null);
            }
        }

        public override string ToolTip => "Training Cloud";
    }
}
