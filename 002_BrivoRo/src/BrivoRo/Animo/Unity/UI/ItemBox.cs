/*
 * Clickable box showing one item variant. The owner assigns the variant through SetItem and sets
 * IsSelected. Update looks the variant up in the prefab library for the icon and drives the
 * animator. A click raises OnClick with the box itself, so one handler can serve many boxes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class ItemBox : AnimoButtonElement
    {
        [Header("Child Refs")]
        public Image ItemIcon;

        [Header("Animation")]
        public Animator Animator;
        [AnimatorParameter]
        public int Anim_IsHovered;
        [AnimatorParameter]
        public int Anim_IsActive;
        [AnimatorParameter]
        public int Anim_IsSelected;
        [AnimatorParameter]
        public int Anim_IsEmpty;

        public bool IsSelected { get; set; }
        public ItemVariantId? ItemVariantId { get; private set; }

        public event Action<ItemBox> OnClick;

        void Update()
        {
            var itemVariant = PrefabLibrary.Instance.GetItemVariant(ItemVariantId);

            if (itemVariant != null)
            {
                ItemIcon.sprite = itemVariant?.Icon;
                ItemIcon.gameObject.SetActive(true);
            }
            else
            {
                // An id the library cannot resolve also hides the icon, yet Anim_IsEmpty below
                // stays false for it.
                ItemIcon.gameObject.SetActive(false);
            }

            Animator.TrySetBool(Anim_IsActive, true);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
            Animator.TrySetBool(Anim_IsEmpty, !ItemVariantId.HasValue);
            Animator.TrySetBool(Anim_IsSelected, IsSelected);
        }

        protected override void OnButtonClick()
        {
            OnClick?.Invoke(this);
        }

        public void SetItem(ItemVariantId? itemVariantId)
        {
            ItemVariantId = itemVariantId;
        }

        /// <summary>
        /// Null when no variant resolves.
        /// </summary>
        public override string ToolTip => PrefabLibrary.Instance.GetItemVariant(ItemVariantId)?.Name;
    }
}
