
/*
 * Sends a world-map analytics event, then opens the world map through the level manager.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class GoToMapButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            Analytics.WorldMapButtonPressed();
            LevelManager.OpenWorldMap();
        }

        public override string ToolTip => "World Map";
    }
}
