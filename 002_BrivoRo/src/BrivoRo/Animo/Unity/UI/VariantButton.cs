/*
 * Button for one item variant. A click makes it the item panel's current variant and, while the
 * item bar is shown, places it into the item tool's current slot. Each frame it refreshes its icon
 * and its animator flags for hover and selection.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class VariantButton : AnimoButtonElement
    {
        public Image ItemIcon;
        public ItemVariant Variant;

        [Header("Animator")]
        public Animator Animator;
        [AnimatorParameter] public int Anim_IsHovered;
        [AnimatorParameter] public int Anim_IsClicked;
        [AnimatorParameter] public int Anim_IsAttention;
        [AnimatorParameter] public int Anim_IsSelectedTool;

        public override string ToolTip => Variant.Name;

        protected override void OnButtonClick()
        {
            AnimoUI.ItemPanel.ItemVariantId = Variant.Id;

            if (AnimoUI.ItemBar.IsShowing)
            {
                LevelEditor.ItemTool.SetItemAtCurrentSlot(Variant.Id);
            }

            if (Animator)
            {
                Animator.TrySetTrigger(Anim_IsClicked);
            }
        }

        private void Update()
        {
            // The icon is reassigned every frame, so a changed Variant shows without any other
            // call.
            ItemIcon.sprite = Variant.Icon;
            if (Animator)
            {
                Animator.TrySetBool(Anim_IsHovered, IsHovered);
                Animator.TrySetBool(Anim_IsSelectedTool, AnimoUI.ItemPanel.ItemVariantId == Variant.Id);
            }
        }
    }
}
