/*
 * One cell of a cosmetic carousel. Each frame it shows the assigned cosmetic's icon and drives the
 * hover, selected and locked animator flags. A click raises OnClick with the box itself, for the
 * owning carousel to handle.
 */
using System;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class CosmeticBox : AnimoButtonElement
    {
        [Header("Child Refs")]
        public UnityEngine.UI.Image ItemIcon;

        [Header("Animation")]
        public Animator Animator;

        [AnimatorParameter] public int Anim_IsHovered;
        [AnimatorParameter] public int Anim_IsSelected;
        [AnimatorParameter] public int Anim_IsLocked;

        public bool IsSelected { get; set; }
        /// <summary>
        /// Null marks the cell as locked: the tooltip reads Locked and the icon object is hidden.
        /// </summary>
        public CharacterCosmetic CharacterCosmetic { get; set; }

        public event Action<CosmeticBox> OnClick;
        public override string ToolTip => CharacterCosmetic ? CharacterCosmetic.Label : "Locked";

        private void Update()
        {
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
            Animator.TrySetBool(Anim_IsSelected, IsSelected);
            Animator.TrySetBool(Anim_IsLocked, CharacterCosmetic == null);

            var icon = CharacterCosmetic ? CharacterCosmetic.Icon : null;
            ItemIcon.gameObject.SetActive(icon != null);
            ItemIcon.sprite = icon;
        }

        protected override void OnButtonClick()
        {
            OnClick?.Invoke(this);
        }
    }
}
