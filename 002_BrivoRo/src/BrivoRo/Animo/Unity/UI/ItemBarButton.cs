/*
 * Toggles the item panel when clicked. Its tooltip reads "Item Menu".
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class ItemBarButton : AnimoButtonElement
    {
        protected override void OnButtonClick()
        {
            AnimoUI.TogglePanel(Panels.Item);
        }

        public override string ToolTip => "Item Menu";
    }
}
