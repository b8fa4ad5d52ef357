/*
 * Option button that picks the reward's category from AnimoUI.AvailableRewardSources, with option
 * n mapping straight to list entry n. A selection writes Category into the reward. It warns when
 * the chosen category does not apply to the current level's grid. It is absent while the reward
 * amount is None.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    public class RewardSourceButton : RewardButton {
        private List<RewardCategory> Sources => AnimoUI.AvailableRewardSources;

        protected override Sprite GetCurrentSprite() {
            // A category with no registered info gives (null, null), so no sprite is shown.
            return GetSourceInfo(Element.PreviewReward.Category).Item2;
        }

        public override int GetSelectorCount() {
            return Sources.Count;
        }

        public override (string, Sprite) GetSelectorInfo(int optionIndex) {
            return GetSourceInfo(Sources[optionIndex]);
        }

        private static (string, Sprite) GetSourceInfo(RewardCategory source) {
            return PrefabLibrary.Instance.GetRewardCategoryInfo(source) ?? (null, null);
        }

        public override string ToolTip => "Source";

        protected override RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex) {
            currentReward.Category = Sources[optionIndex];
            return currentReward;
        }

        public override void GetDividerPositions(List<int> outPositions) {
            // Asks for one divider at position 2, between the first two options and the rest.
            // SelectorPopUp hides it when the option count is 0 or 2.
            outPositions.Add(2);
        }

        public override bool IsNeedy => IsSelectorOpen || Element.CurrentReward.Category == null;
        /// <summary>
        /// With no loaded level, AppliesToGrid receives a null grid.
        /// </summary>
        public override bool IsWarning => Element.CurrentReward.Category is { } category && category.AppliesToGrid(LevelManager.Level?.Grid) == false;
        public override bool IsAbsent => Element.CurrentReward.RewardAmount == RewardAmounts.None;
        public override bool IsVanish => false;
    }
}
