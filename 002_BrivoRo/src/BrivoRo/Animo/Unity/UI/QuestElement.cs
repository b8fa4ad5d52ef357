/*
 * Each frame, copies the assigned quest's description, icon, number and key flag into the widget
 * and animator. The per-character completion icons and HasBeenCompletedBefore come from save data.
 * IsCompleted and NeedsReset come from the live quest behaviour on the current island. Clicking
 * does nothing; the element is only shown, filled and highlighted from outside.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class QuestElement : AnimoButtonElement 
    {
        [SerializeField]
        private TextMeshProUGUI Description;
        

        [Header("Animator")]
        [SerializeField]
        private Animator Animator;
        [AnimatorParameter]
        [SerializeField]
        private int Anim_HasBeenCompletedBefore;
        [AnimatorParameter]
        [SerializeField]
        private int Anim_IsCompleted;
        [AnimatorParameter]
        [SerializeField]
        private int Anim_IsLocked;
        [AnimatorParameter]
        [SerializeField]
        private int Anim_NeedsReset;
        [AnimatorParameter]
        [SerializeField]
        private int Anim_OnQuestHighlight;
        [AnimatorParameter]
        [SerializeField]
        private int Anim_QuestNumber;
        [AnimatorParameter]
        [SerializeField]
        private int Anim_IsKeyQuest;

        [SerializeField] private Image QuestIcon;

        [FormerlySerializedAs("CompletedCharacters")]
        [FormerlySerializedAs("Animos")]
        [SerializeField]
        private Image[] CompletedCharacterIcons;

        public QuestAsset Quest;
        

        void Update() {
            // Only the text is cleared; the icons and animator keep whatever the last quest set.
            if (!Quest) {
                Description.text = "";
                return;
            }

            for (var i = 0; i < CompletedCharacterIcons.Length; i++)
            {
                var icon = CompletedCharacterIcons[i];
                // Icon slot i stands for character id i + 1, so slot 0 is character 1. The length
                // of the icon array sets how many characters are checked.
                var characterId = i + 1;
                var isComplete = CommonSaveData.HasQuestBeenCompleted(Quest.QuestId, characterId);
                icon.enabled = isComplete;
            }
            Description.text = Quest.Options.Description;
            // The sprite is replaced only when both are set; otherwise the previous sprite stays.
            if (QuestIcon && Quest.Options.QuestIcon)
            {
                QuestIcon.sprite = Quest.Options.QuestIcon;
            }

            Animator.TrySetBool(Anim_HasBeenCompletedBefore, CommonSaveData.HasQuestBeenCompleted(Quest.QuestId));
            Animator.TrySetBool(Anim_IsLocked, !Quest.IsUnlocked);
            Animator.TrySetBool(Anim_IsKeyQuest, Quest.Options.IsKeyQuest);
            Animator.TrySetInteger(Anim_QuestNumber, Quest.Options.QuestNumber);


            var islandController = LevelManager.Overworld.IslandController;
            // Returning here leaves IsCompleted and NeedsReset at their last values until the
            // island controller exists.
            if (!islandController) return;
            if (!islandController.QuestController) return; // still loading
            var questBehaviour = islandController.GetQuestBehaviour(Quest.QuestId);
            if (questBehaviour != null) {
                Animator.TrySetBool(Anim_IsCompleted, questBehaviour.QuestAsset.HasBeenCompleted);
                Animator.TrySetBool(Anim_NeedsReset, questBehaviour.RequiresQuestReset());
            }
            else {
                Animator.TrySetBool(Anim_IsCompleted, false);
                Animator.TrySetBool(Anim_NeedsReset, false);
            }
        }
        
        protected override void OnButtonClick() { }

        /// <summary>
        /// Fires a one-shot animator trigger.
        /// </summary>
        public void Highlight() {
            Animator.TrySetTrigger(Anim_OnQuestHighlight);
        }
    }
}
