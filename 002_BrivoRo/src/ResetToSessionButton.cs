/*
 * Button whose hover tooltip offers reverting to the current session.
 */
using BrivoRo.Animo.Unity.UI;

public class ResetToSessionButton : AnimoButtonElement
{
    public override string ToolTip => "Revert to this session";
    protected override void OnButtonClick() { }
}
