/*
 * Shows a popup with the name and icon of the cosmetic that the common save data records as last
 * unlocked. Update polls that save value each frame. A blocker click or a timeout clears the value
 * through Dismiss, and the popup then hides on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class CosmeticUnlockNotification : AnimoUIElement
    {
        public Animator Animator;
        public float MaxUnlockDuration = 10;
        [AnimatorParameter]
        public int Anim_IsActive;
        public Button Blocker;

        public TMPro.TextMeshProUGUI CosmeticName;
        public Image CosmeticIcon;

        /// <summary>
        /// Seconds the popup has been visible. It is null while hidden, so each new unlock starts
        /// counting from zero.
        /// </summary>
        float? UnlockTime;

        public override bool IsShowing { get; set; }

        protected override void Awake()
        {
            base.Awake();

            Blocker.onClick.AddListener(Dismiss);
        }

        public void Dismiss()
        {
            CommonSaveData.LastUnlockedCosmetic = null;
        }

        void Update()
        {
            var cosmeticId = CommonSaveData.LastUnlockedCosmetic;

            // This runs before IsShowing is recomputed, so the animator gets the value from the
            // previous frame.
            Animator.TrySetBool(Anim_IsActive, IsShowing);
            IsShowing = cosmeticId != null;

            if (!IsShowing)
            {
                UnlockTime = null;
                return;
            }

            if (!UnlockTime.HasValue)
            {
                UnlockTime = 0;
            }

            UnlockTime += Time.deltaTime;

            // With the default of 10, at 60 frames per second this is reached after about 600
            // frames.
            if (UnlockTime > MaxUnlockDuration)
            {
                Dismiss();
            }

            var cosmetic = PrefabLibrary.Instance.GetCosmetic(cosmeticId);

            CosmeticName.text = cosmetic ? cosmetic.Label : null;
            CosmeticIcon.sprite = cosmetic ? cosmetic.Icon : null;
        }
    }
}
