/*
 * Tab button that plays a click trigger and raises OnClick with itself. Its owner, such as
 * TabMapping, sets IsSelected, and Update mirrors hover and selection into the animator each
 * frame.
 */
using System;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class PanelTabButton : AnimoButtonElement
    {
        [Header("Animator")]
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsSelected;

        [AnimatorParameter]
        public int Anim_IsHovered;

        [AnimatorParameter]
        public int Anim_Click;

        [AnimatorParameter]
        public int Anim_IsAttention;

        public bool IsSelected { get; set; }

        public event Action<PanelTabButton> OnClick;

        protected override void OnButtonClick()
        {
            Animator.TrySetTrigger(Anim_Click);

            OnClick?.Invoke(this);
        }

        private void Update()
        {
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
            Animator.TrySetBool(Anim_IsSelected, IsSelected);
        }
    }
}
