/*
 * A pick button inside a selector pop-up. A click reports the button itself to its owning pop-up,
 * and SetInfo fills in its icon and tooltip text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class SelectorPopupButton : AnimoButtonElement
    {
        public SelectorPopUp PopUp;
        public Image SelectionImage;
        public string Tooltip;
        public override string ToolTip => Tooltip;

        protected override void OnButtonClick()
        {
            PopUp.OnElementClicked(this);
        }
        
        protected override void Awake()
        {
            // When no pop-up is assigned in the inspector, the nearest SelectorPopUp up the
            // hierarchy is used. This lookup runs before the base Awake.
            if (PopUp == null)
                PopUp = GetComponentInParent<SelectorPopUp>();
            base.Awake();
        }

        protected override void Reset()
        {
            if (PopUp == null)
                PopUp = GetComponentInParent<SelectorPopUp>();
            base.Awake();
        }

        public void SetInfo(string tooltip, Sprite sprite)
        {
            SelectionImage.sprite = sprite;
            Tooltip = tooltip;
        }
    }
}
