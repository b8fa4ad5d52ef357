/*
 * Records the exit in analytics, then reopens the overworld on the island it currently holds; the
 * tooltip names that island.
 */
namespace BrivoRo.Animo.Unity.UI {
    public class ReturnToIslandButton : AnimoButtonElement {
        protected override void OnButtonClick() {
            Analytics.ExitCloudButtonPressed();
            LevelManager.OpenOverworld(LevelManager.Overworld.CurrentIslandAsset);
        }

        public override string ToolTip => 
            "Back to " + LevelManager.Overworld.CurrentIslandAsset.DisplayName;
    }
}
