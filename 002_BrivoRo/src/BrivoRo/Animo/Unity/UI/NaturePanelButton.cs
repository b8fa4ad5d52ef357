/*
 * Button that switches its nature panel to one page. A click stores the page on the panel and
 * fires a click trigger. Update derives the hover and selected state, so choosing one page
 * deselects every other button bound to the same panel.
 */
using System;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class NaturePanelButton : AnimoButtonElement
    {
        [Header("References")]
        public NaturePanel NaturePanel;

        [Header("NaturePage")]
        public NaturePages Page;

        [Header("Animator")]
        public Animator Animator;
        [AnimatorParameter]
        public int Anim_IsHovered;
        [AnimatorParameter]
        public int Anim_IsSelected;
        [AnimatorParameter]
        public int Anim_OnClick;

        public override string ToolTip
        {
            get
            {
                switch (Page)
                {
                    case NaturePages.None:
                        return null;

                    case NaturePages.Vision:
                        return "Vision";

                    case NaturePages.Network:
                        return "Neural Network";

                    case NaturePages.Actions:
                        return "Actions";

                    default:
                        // Any page value outside the four listed cases throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Without an assigned panel, the nearest NaturePanel on this object or its parents is
            // used.
            if (!NaturePanel)
            {
                NaturePanel = GetComponentInParent<NaturePanel>();
            }
        }

        protected override void OnButtonClick()
        {
            NaturePanel.CurrentPage = Page;

            Animator.TrySetTrigger(Anim_OnClick);
        }

        void Update()
        {
            Animator.TrySetBool(Anim_IsHovered, IsHovered);

            Animator.TrySetBool(Anim_IsSelected, NaturePanel.CurrentPage == Page);
        }
    }
}
