/*
 * Shows one reward function as a row in the reward menu and edits it. Every frame it paints the
 * row's background from the colour pair at RewardIndex. It sets the label and scale icons from
 * PreviewReward, pushes Mode to its four option buttons, and mirrors its state flags into animator
 * parameters. PreviewReward is whatever was last passed to UpdatePreview, or CurrentReward when
 * that is null, so a shown reward can differ from the stored one. Edits arrive through
 * ReportRewardEdit, which replaces CurrentReward and raises OnRewardEdited. Add and remove clicks
 * are only relayed as OnRewardAdded and OnRewardRemoved.
 */
using System;
using SyveNo.UI;
using TMPro;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    /// <summary>
    /// RewardElement is a UI element that represents a single reward in the reward menu.
    ///
    /// A RewardElement is composed of a RewardFunction, which is the reward that is being edited.
    ///
    /// The RewardElement is responsible for displaying the reward name, the reward icon, and the reward occurrences.
    ///
    /// It is also responsible for handling the buttons that are used to edit the reward.
    /// </summary>
    public class RewardElement : AnimoUIElement
    {
        [Header("References")]
        public UIGradient RewardBackground;
        public UIGradient AddRewardBackground;
        public AddRewardButton AddButton;
        public RemoveRewardButton RemoveButton;
        public GameObject PositiveRewardScaleIcon;
        public GameObject NegativeRewardScaleIcon;
        public TextMeshProUGUI RewardLabelText;
        public TextMeshProUGUI RewardOccurrencesText;
        public TextMeshProUGUI RewardTotalText;
        
        public RewardAmountButton AmountButton;
        public RewardSourceButton SourceButton;
        public RewardInteractionButton InteractionButton;
        public RewardTargetButton TargetButton;

        [Header("Animator")]
        public Animator Animator;
        [AnimatorParameter] public int Anim_RewardEditMode;
        [AnimatorParameter] public int Anim_HasReward;
        [AnimatorParameter] public int Anim_IsShowingRewardResult;
        [AnimatorParameter] public int Anim_IsValid;

        /// <summary>
        /// RewardIndex is used every frame to index RewardColorPairs, so it must stay within that
        /// list's range or Update throws.
        /// </summary>
        [Header("State")]
        public int RewardIndex;
        public RewardEditMode Mode;
        /// <summary>The reward that is being edited</summary>
        public RewardFunction CurrentReward { get; set; } = new();
        
        public bool IsBeingEdited;
        public bool HasReward;
        public bool IsShowingRewardResult;

        public event Action<RewardElement> OnRewardAdded;
        public event Action<RewardElement, RewardFunction> OnRewardEdited;
        public event Action<RewardElement> OnRewardRemoved;

        /// <summary>
        /// These fields hold the last values written to the texts, already truncated, so
        /// SetCheckpointInfo can skip unchanged text writes.
        /// </summary>
        private float _rewardOccurrences;
        private float _rewardTotal;
        
        private RewardFunction _previewReward;
        /// <summary>
        /// UpdatePreview(null) clears the preview, and the display then falls back to
        /// CurrentReward.
        /// </summary>
        public RewardFunction PreviewReward => _previewReward ?? CurrentReward;

        protected override void Awake()
        {
            base.Awake();
            // Both fields are still 0 here, so force is needed for the texts to be written at all;
            // they show "x0.0" and "0.0".
            SetCheckpointInfo(_rewardOccurrences, _rewardTotal, true);

            if (AddButton != null) {
                AddButton.OnClick += OnAddRewardClicked;
            }

            if (RemoveButton != null) {
                RemoveButton.OnClick += OnDeleteRewardClicked;
            }
        }

        /// <summary>
        /// Everything is reapplied each frame rather than on change, so edits to the public state
        /// fields need no extra call to appear.
        /// </summary>
        private void Update()
        {
            if (RewardBackground != null) {
                RewardBackground.LinearColor1 = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs[RewardIndex].MainColor;
                RewardBackground.LinearColor2 = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs[RewardIndex].SecondaryColor;
            }
            
            if (AddRewardBackground != null) {
                AddRewardBackground.LinearColor1 = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs[RewardIndex].MainColor;
                AddRewardBackground.LinearColor2 = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs[RewardIndex].SecondaryColor;
            }

            if (RewardLabelText != null) {
                // RewardNames caches by reward shape, so after the first frame this is a
                // dictionary lookup.
                RewardLabelText.text = RewardNames.RewardName(PreviewReward);
            }

            if (PositiveRewardScaleIcon != null) {
                // A Scale of exactly 0 hides both icons.
                PositiveRewardScaleIcon.SetActive(PreviewReward.Scale > 0);
            }

            if (NegativeRewardScaleIcon != null) {
                NegativeRewardScaleIcon.SetActive(PreviewReward.Scale < 0);
            }

            // Unlike the fields above, these four buttons and Animator are not null-checked, so
            // they must be assigned.
            AmountButton.RewardMode = Mode;
            SourceButton.RewardMode = Mode;
            InteractionButton.RewardMode = Mode;
            TargetButton.RewardMode = Mode;

            Animator.TrySetInteger(Anim_RewardEditMode, (int)Mode);
            Animator.TrySetBool(Anim_IsShowingRewardResult, IsShowingRewardResult);
            // While the row is being edited it reports valid whatever CurrentReward.IsValid says.
            Animator.TrySetBool(Anim_IsValid, IsBeingEdited || CurrentReward.IsValid);
            Animator.TrySetBool(Anim_HasReward, HasReward);
        }
        
        /// <summary>
        /// Both values are cut to one decimal toward zero, then each text is rewritten only when
        /// its cut value changed or force is set. For example, 3.79 becomes 37.9, then 37, then 3.7
        /// and shows as "x3.7"; -1.25 becomes -1.2.
        /// </summary>
        public void SetCheckpointInfo(float rewardOccurrences, float rewardTotal, bool force = false)
        {
            rewardOccurrences = (float)Math.Truncate(rewardOccurrences * 10) / 10;
            rewardTotal = (float)Math.Truncate(rewardTotal * 10) / 10;
            if (force || rewardOccurrences != _rewardOccurrences)
            {
                _rewardOccurrences = rewardOccurrences;
                RewardOccurrencesText.text = rewardOccurrences.ToString("x0.0");
            }

            if (force || rewardTotal != _rewardTotal)
            {
                _rewardTotal = rewardTotal;
                RewardTotalText.text = rewardTotal.ToString("0.0");
            }
        }

        public void UpdatePreview(RewardFunction rewardToSet)
        {
            _previewReward = rewardToSet;
        }

        /// <summary>
        /// Passing a reward equal to CurrentReward does nothing, and no event fires.
        /// </summary>
        public void ReportRewardEdit(RewardFunction reward)
        {
            if (reward == CurrentReward) {
                return;
            }
            
            CurrentReward = reward;
            OnRewardEdited?.Invoke(this, reward);
        }

        /// <summary>
        /// An open selector always wins over a merely needy button. Within each pass the order is
        /// Amount, Source, Interaction, then Target. Returns null when no button is open or needy.
        /// </summary>
        public RewardButton GetNeedyButton()
        {
            if (AmountButton.IsSelectorOpen) return AmountButton;
            if (SourceButton.IsSelectorOpen) return SourceButton;
            if (InteractionButton.IsSelectorOpen) return InteractionButton;
            if (TargetButton.IsSelectorOpen) return TargetButton;
            
            if (AmountButton.IsNeedy) return AmountButton;
            if (SourceButton.IsNeedy) return SourceButton;
            if (InteractionButton.IsNeedy) return InteractionButton;
            if (TargetButton.IsNeedy) return TargetButton;
            
            return null;
        }

        /// <summary>
        /// The clicked button argument is ignored; listeners get only this row.
        /// </summary>
        private void OnAddRewardClicked(AddRewardButton addRewardButton)
        {
            OnRewardAdded?.Invoke(this);
        }

        private void OnDeleteRewardClicked(RemoveRewardButton removeRewardButton)
        {
            OnRewardRemoved?.Invoke(this);
        }
    }
}
