/*
 * Base for the buttons that edit one part of a reward inside a RewardElement. Update turns
 * RewardMode and the subclass flags into State and pushes it to the animator. Clicks open the
 * shared selector popup only in the Needy and Edit states. Hovering an option shows a preview
 * built by the subclass's UpdateReward; closing on an option commits it through ReportRewardEdit.
 * Subclasses supply the option list, the current sprite and how an option changes a reward.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI {
    public abstract class RewardButton : AnimoButtonElement, ISelectorSource {
        [Header("Auto-Set")]
        public RewardElement Element;
        
        
        [Header("References")]
        public Image SelectionImage;
        public RectTransform PopupPoint;
        
        [Header("State")]
        public RewardEditMode RewardMode;
        public RewardButtonState State;
        
        [Header("Animator")]
        public Animator Animator;
        
        [AnimatorParameter]
        public int Anim_IsHovered;
        
        [AnimatorParameter]
        public int Anim_IsWarning;
        
        [AnimatorParameter]
        public int Anim_State;
        



        /// <summary>
        /// The numeric values are sent to Anim_State as integers, so renumbering them changes what
        /// the animator receives.
        /// </summary>
        public enum RewardButtonState {
            None = 0,
            Needy = 1,
            Locked = 2,
            Absent = 3,
            Edit = 4,
            WillVanish = 5,
        }
        public abstract bool IsNeedy { get; }
        public abstract bool IsWarning { get; }
        public abstract bool IsAbsent { get; }
        public abstract bool IsVanish { get; }

        /// <summary>
        /// True while the shared popup is open for this button.
        /// </summary>
        public bool IsSelectorOpen => AnimoUI.SelectorPopUp.Source == this;
        
        
        protected static RewardUISettings RewardUISettings => PrefabLibrary.Instance.RewardUIOptions;
        
        protected abstract Sprite? GetCurrentSprite();

        protected override void Awake() {
            // Found in Awake from the parents; every later call here reads Element without a null
            // check.
            Element = GetComponentInParent<RewardElement>();
            
            base.Awake();
        }

        protected virtual void Update() {
            var currentSprite = GetCurrentSprite();
            SelectionImage.sprite = currentSprite;
            // A missing sprite converts to false, hiding the image instead of showing an empty
            // one.
            SelectionImage.gameObject.SetActive(currentSprite);

            // The element picks one needy button; any other button falls through to Absent,
            // WillVanish or Edit even if its own IsNeedy is true.
            var isHighestPriorityNeedy = Element.GetNeedyButton() == this;
            // In ConfigRewards the priority is Needy, then Absent, then WillVanish, then Edit. Any
            // other RewardEditMode value throws.
            State = RewardMode switch {
                RewardEditMode.Hidden => RewardButtonState.None,
                RewardEditMode.TrainingRewards => RewardButtonState.Locked,
                RewardEditMode.ConfigRewards => isHighestPriorityNeedy ? RewardButtonState.Needy 
                                     : IsAbsent               ? RewardButtonState.Absent
                                     : IsVanish               ? RewardButtonState.WillVanish
                                     : RewardButtonState.Edit,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            // The chosen needy button pulses unless its element is being edited in ConfigRewards
            // mode. The subclass's IsWarning can add a warning on its own.
            bool willAnimateWarning = isHighestPriorityNeedy && (!Element.IsBeingEdited || RewardMode != RewardEditMode.ConfigRewards);
            Animator.TrySetInteger(Anim_State, (int)State);
            Animator.TrySetBool(Anim_IsWarning, willAnimateWarning || IsWarning);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
        }

        protected override void OnButtonClick() {
            // None, Locked, Absent and WillVanish ignore clicks.
            switch (State) {
                case RewardButtonState.Needy:
                case RewardButtonState.Edit:
                    AnimoUI.SelectorPopUp.Show(this);
                    break;
            }
        }

        public RectTransform? GetSelectorAnchor() => PopupPoint;
        public virtual void GetDividerPositions(List<int> outPositions) { }
        public void OnSelectorHover(int? optionIndex) {
            // null means the pointer left the options, so the preview is dropped.
            if (optionIndex == null) {
                Element.UpdatePreview(null);
                return;
            }
            var newReward = UpdateReward(Element.CurrentReward.Copy(), optionIndex.Value);
            Element.UpdatePreview(newReward);
        }

        public void OnSelectorClose(int? optionIndex) {
            // Closed without a choice: the preview is dropped and nothing is committed.
            if (optionIndex == null) {
                Element.UpdatePreview(null);
                return;
            }
            // Both hover and close build from a copy of the current reward, not the preview, so
            // earlier hovers do not stack and the committed reward changes only here.
            var newReward = UpdateReward(Element.CurrentReward.Copy(), optionIndex.Value);
            Element.UpdatePreview(null); // no longer show preview
            Element.ReportRewardEdit(newReward);
        }

        public abstract int GetSelectorCount();
        public abstract (string Name, Sprite? Image) GetSelectorInfo(int optionIndex);
        protected abstract RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex);
    }
}
