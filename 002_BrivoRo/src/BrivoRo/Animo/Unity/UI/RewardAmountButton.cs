/*
 * Amount selector for one reward. Each frame, it filters the configured amount options through
 * UIState's optional AmountFilter. The options that pass become the selector entries, and picking
 * one writes its amount into a copy of the reward.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    public class RewardAmountButton : RewardButton {
        protected override Sprite? GetCurrentSprite() {
            // Reads the preview reward, so hovering an option already shows that option's amount
            // sprite.
            return RewardUISettings.GetAmountInfo(Element.PreviewReward.RewardAmount)?.Sprite;
        }

        public override int GetSelectorCount() => _amounts.Count;
        public override (string Name, Sprite? Image) GetSelectorInfo(int optionIndex) {
            return _amounts[optionIndex].GetInfo();
        }
        
        readonly List<RewardUISettings.RewardAmountInfo> _amounts = new();
        protected override void Update() {
            base.Update();
            _amounts.Clear();
            foreach (var amountInfo in RewardUISettings.AmountInfos) {
                // With no filter set, every configured amount is offered.
                if ((UIState.Instance.AmountFilter?.Invoke(amountInfo.Amount)) ?? true) {
                    _amounts.Add(amountInfo);
                }
            }
        }
        public override string ToolTip => "Amount";
        protected override RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex) {
            // Indexes the list built in the latest Update, the same list the selector entries came
            // from.
            currentReward.RewardAmount = _amounts[optionIndex].Amount;
            return currentReward;
        }
        /// <summary>
        /// Needy while the popup is open, or while no amount has been chosen yet.
        /// </summary>
        public override bool IsNeedy => IsSelectorOpen || Element.CurrentReward.RewardAmount == RewardAmounts.None;
        public override bool IsWarning => false;
        public override bool IsAbsent => false;
        public override bool IsVanish => false;
    }
}
