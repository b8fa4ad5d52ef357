/*
 * Fills an island card from the assigned island asset each frame: image, title, description and
 * one badge per unlockable variant.
 */
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class IslandInfoElement : AnimoUIElement
    {
        public IslandAsset Island;

        public Image IslandImage;
        public TMPro.TextMeshProUGUI Title;
        public TMPro.TextMeshProUGUI Description;
        /// <summary>
        /// Keeps values that were serialized under the old field name when the data loads.
        /// </summary>
        [FormerlySerializedAs("IslandIcons")]
        public VariantUnlockBadge[] ItemBadges;

        public void Update()
        {
            IslandImage.sprite = Island ? Island.DisplaySprite : null;
            Title.text = Island ? Island.DisplayName : "";
            Description.text = Island ? Island.DescriptionBlurb : "";

            for (int i = 0; i < ItemBadges.Length; i++)
            {
                var badge = ItemBadges[i];
                // Badge i gets the island's i-th unlockable variant. With no island, or past the
                // end of the list, it gets null and hides. Example: 3 variants and 5 badges leave
                // the last 2 badges hidden.
                VariantUnlockInfo? unlockInfo = !Island || i >= Island.UnlockableVariants.Count ? (VariantUnlockInfo?)null : Island.UnlockableVariants[i];
                badge.IsShowing = unlockInfo.HasValue;
                badge.VariantInfo = unlockInfo;
            }
        }
    }
}
