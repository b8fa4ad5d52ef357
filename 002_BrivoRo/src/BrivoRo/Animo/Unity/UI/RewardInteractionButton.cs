/*
 * Option button that picks the interaction, a Reward, within the current reward's category. The
 * options are the category's Rewards, narrowed by UIState.Instance.InteractionFilter when one is
 * set. Counting and indexing apply the same filter, so option n is the nth passing reward. Labels
 * and icons come from RewardNames.GetEmptyInteraction, with placeholders shown as "...".
 */
using System;
using System.Linq;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    public class RewardInteractionButton : RewardButton {
        public override string ToolTip => "Interaction";
        /// <summary>
        /// Read from CurrentReward, not the preview, and may be null; IsAbsent reports that case.
        /// </summary>
        private RewardCategory Category => Element.CurrentReward.Category;

        protected override Sprite GetCurrentSprite() {
            return GetInteractionInfo(Element.PreviewReward.Reward)?.Item2;
        }

        public override int GetSelectorCount() {
            if (UIState.Instance.InteractionFilter != null) {
                return Category.Rewards.Count(interaction => UIState.Instance.InteractionFilter(interaction));
            }
            return Category.Rewards.Count;
        }

        public override (string, Sprite) GetSelectorInfo(int optionIndex) {
            return GetInteractionInfo(GetInteraction(optionIndex)).GetValueOrDefault();
        }

        /// <summary>
        /// With a filter, indexes count only passing rewards. If only rewards at list positions 1
        /// and 3 pass, optionIndex 1 returns the one at position 3. An index past the filtered
        /// count returns null.
        /// </summary>
        private Reward GetInteraction(int optionIndex) {
            if (UIState.Instance.InteractionFilter == null) {
                return Category.Rewards[optionIndex];
            }
            
            int actualCounter = 0;
            foreach (Reward interaction in Category.Rewards) {
                if (UIState.Instance.InteractionFilter(interaction)) {
                    if (actualCounter == optionIndex) {
                        return interaction;
                    }
                    actualCounter++;
                }
            }
            return null;
        }

        private (string, Sprite)? GetInteractionInfo(Reward reward) {
            // A null reward yields no info, which GetSelectorInfo turns into (null, null).
            return reward == null ? null : RewardNames.GetEmptyInteraction(Element.CurrentReward.Category, reward);
        }

        protected override RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex) {
            // The passed reward is changed in place and returned.
            currentReward.Reward = GetInteraction(optionIndex);
            return currentReward;
        }

        public override bool IsNeedy => IsSelectorOpen || Element.CurrentReward.Reward == null;
        public override bool IsWarning => false;
        public override bool IsAbsent => Element.CurrentReward.Category == null;
        /// <summary>
        /// Vanishing means the previewed reward has no interaction while the stored one has.
        /// </summary>
        public override bool IsVanish => Element.PreviewReward.Reward == null && Element.CurrentReward.Reward != null;
    }
}
