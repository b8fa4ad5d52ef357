/*
 * UI badge that shows the icon of its InteractionInfo every frame and uses the interaction's name
 * as its tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class ActionBadge : AnimoUIElement
    {
        public InteractionInfo Action;
        public Image ActionImage;

        void Update()
        {
            ActionImage.sprite = Action.Icon;
        }

        public override string ToolTip => Action.Name;
    }
}
