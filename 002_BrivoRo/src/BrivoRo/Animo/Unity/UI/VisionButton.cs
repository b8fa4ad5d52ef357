/*
 * Toggles the global vision shader on click. The tooltip names the action that the next click will
 * take.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public class VisionButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            GlobalVisionShader.IsVisionEnabled = !GlobalVisionShader.IsVisionEnabled;
        }

        public override string ToolTip => !GlobalVisionShader.IsVisionEnabled ? "Show Vision" : "Hide Vision";
    }
}
