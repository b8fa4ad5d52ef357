/*
 * Button that raises OnClick with itself as the sender and leaves the edit action to subscribers.
 * Its tooltip reads "Edit Name".
 */
using System;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class NameEditButton : AnimoButtonElement
    {
        public event Action<NameEditButton> OnClick;

        protected override void OnButtonClick()
        {
            OnClick?.Invoke(this);
        }

        public override string ToolTip => "Edit Name";
    }
}
