/*
 * Button that forwards its click to the linked portrait's hint handler.
 */
using BrivoRo.Animo.Unity.UI;

public class HintBubble : AnimoButtonElement
{
    public ImogenPortrait Portrait;

    protected override void OnButtonClick()
    {
        Portrait.OnHintClick();
    }
}
