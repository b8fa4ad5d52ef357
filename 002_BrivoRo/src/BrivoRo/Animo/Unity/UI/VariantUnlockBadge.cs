/*
 * Shows a badge for one item variant. Its animator tracks whether the variant is a key item and
 * whether it is unlocked, and the badge shows the variant's icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class VariantUnlockBadge : AnimoUIElement
    {
        public VariantUnlockInfo? VariantInfo { get; set; }

        public Animator Animator;
        [AnimatorParameter] public int Anim_IsKeyItem;
        [AnimatorParameter] public int Anim_IsUnlocked;

        public Image ItemImage;

        private void Update()
        {
            // With no VariantInfo, the key flag is false, and a null id is passed to the unlock
            // check and the icon lookup. The sprite is kept when no variant is found.
            Animator.TrySetBool(Anim_IsKeyItem, VariantInfo?.IsKey ?? false);
            Animator.TrySetBool(Anim_IsUnlocked, CommonSaveData.IsItemUnlocked(VariantInfo?.Id));
            ItemVariant itemVariant = PrefabLibrary.Instance.GetItemVariant(VariantInfo?.Id);
            if (itemVariant != null)
            {
                ItemImage.sprite = itemVariant.Icon;
            }
        }
    }
}
