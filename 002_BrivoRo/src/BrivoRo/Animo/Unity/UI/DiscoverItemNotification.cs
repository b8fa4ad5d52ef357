/*
 * Popup announcing the last unlocked item variant, with its name, icon and action badges. While
 * nothing is shown, Update copies the save data's last unlocked item into ShownId and starts a
 * timer. The popup is dismissed after MaxUnlockDuration seconds or on a blocker click.
 */
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class DiscoverItemNotification : AnimoUIElement
    {
        public Animator Animator;
        public float MaxUnlockDuration = 10;
        [AnimatorParameter]
        public int Anim_IsActive;

        public TMPro.TextMeshProUGUI ItemName;
        public Image Icon;
        public Button Blocker;

        public System.Collections.Generic.List<ActionBadge> Badges;

        /// <summary>
        /// The item currently on screen, kept apart from the save value so that a newer unlock can
        /// wait its turn.
        /// </summary>
        ItemVariantId? ShownId;

        float? UnlockTime;

        public override bool IsShowing { get; set; }

        protected override void Awake()
        {
            base.Awake();

            Blocker.onClick.AddListener(OnDismiss);
        }

        void OnDismiss()
        {
            // The save value is cleared only if it still names the shown item. Example: B unlocks
            // while A is shown; dismissing A keeps B, and the next Update latches B and restarts
            // the timer at zero.
            if (ShownId == CommonSaveData.LastUnlockedItem)
            {
                CommonSaveData.LastUnlockedItem = null;
            }

            ShownId = null;
        }

        protected void Update()
        {
            if (!ShownId.HasValue && CommonSaveData.LastUnlockedItem.HasValue)
            {
                UnlockTime = 0;
                ShownId = CommonSaveData.LastUnlockedItem.Value;
            }

            IsShowing = ShownId.HasValue;
            Animator.TrySetBool(Anim_IsActive, IsShowing);

            if (ShownId.HasValue)
            {
                UnlockTime += Time.deltaTime;

                if (UnlockTime > MaxUnlockDuration)
                {
                    OnDismiss();
                }
            }

            var prefabLibrary = PrefabLibrary.Instance;

            var item = prefabLibrary.GetItemAsset(ShownId?.Item);
            var variant = item?.GetVariant(ShownId.Value.VariantIndex);

            // When no variant resolves, the text, icon and badges keep their previous values.
            if (variant == null)
            {
                return;
            }

            ItemName.text = variant?.Name ?? string.Empty;
            Icon.sprite = variant?.Icon;

            for (int i = 0; i < Badges.Count; i++)
            {
                var badge = Badges[i];
                // Badge i shows the item's i-th action, and badges beyond the action count are
                // hidden.
                var action = item == null ? null : (item.Actions.Count > i ? item.Actions[i] : null);
                badge.IsShowing = action != null;

                if (action != null)
                {
                    badge.Action = action;
                }
            }
        }
    }
}
