/*
 * Forwards clicks to OnClick subscribers and passes itself, so one handler can tell which button
 * fired.
 */
using System;

namespace BrivoRo.Animo.Unity.UI {
    public class RemoveRewardButton : AnimoButtonElement {
        public event Action<RemoveRewardButton> OnClick;
        protected override void OnButtonClick() {
            OnClick?.Invoke(this);
        }

        public override string ToolTip => "Remove Reward or Penalty";
    }
}
