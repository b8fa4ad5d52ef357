/*
 * Button element that raises OnClick with itself as the sender and shows a fixed reward-or-penalty
 * tooltip.
 */
using System;

namespace BrivoRo.Animo.Unity.UI
{
    public class AddRewardButton : AnimoButtonElement
    {
        public event Action<AddRewardButton> OnClick;

        protected override void OnButtonClick()
        {
            OnClick?.Invoke(this);
        }

        public override string ToolTip => "Add Reward or Penalty";
    }
}
