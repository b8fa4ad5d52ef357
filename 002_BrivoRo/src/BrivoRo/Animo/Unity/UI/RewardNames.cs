/*
 * Builds the display text for reward functions. RewardName caches names keyed by the sign of Scale
 * and the category, interaction and target ids. On a cache miss it builds the name in a shared
 * StringBuilder: a "Love " or "Fear " prefix by the sign of RewardAmount, then either a category
 * placeholder or the interaction's name template with {Source} and {Target} filled in.
 * GetEmptyInteraction gives an interaction's name with both placeholders set to "..." and caches
 * it per Reward. Neither cache is ever cleared.
 */
using System.Text;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    public static class RewardNames {
        /// <summary>
        /// Only the sign of Scale enters the key, so Scale 2.5 and Scale 7 both map to 1 and share
        /// a cached name.
        /// </summary>
        private static (int Scale, string CategoryId, string InteractionId, int? targetId) ToTuple(RewardFunction reward) {
            int scaleSign = System.Math.Sign(reward.Scale);
            string categoryId = reward.Category?.CategoryId;
            string interactionId = reward.Reward?.RewardId;
            int? targetId = reward.Target?.Id;
            return (scaleSign, categoryId, interactionId, targetId);
        }
        
        private static readonly Dictionary<(int, string, string, int?), string> CachedNames = new();
        public static string RewardName(RewardFunction reward) {
            if (CachedNames.TryGetValue(ToTuple(reward), out var cachedName)) {
                return cachedName;
            }

            // The static builder is reused and cleared on every build, so the result must be
            // copied out with ToString before the next call.
            cachedName = Builder.BuildRewardName(reward).ToString();
            CachedNames.Add(ToTuple(reward), cachedName);
            return cachedName;
        }

        private static readonly StringBuilder Builder = new();
        private static StringBuilder BuildRewardName(this StringBuilder sb, RewardFunction reward) {
            sb.Clear();
            
            // Positive amounts give "Love ", negative give "Fear ", and zero adds nothing.
            sb.Append(reward.RewardAmount switch
            {
                > 0 => "Love ",
                < 0 => "Fear ",
                _ => ""
            });

            if (reward.Category == null)
            {
                // With no category the name is only the prefix plus "...", for example "Love ...".
                return sb.Append("...");
            }

            if (reward.Reward == null)
            {
                // If the category info lookup returns null, concatenation treats it as empty and
                // only "..." is appended.
                sb.Append(PrefabLibrary.Instance.GetRewardCategoryInfo(reward.Category)?.Item1 + "...");
                return sb;    
            }
            
            var interactionInfo = PrefabLibrary.Instance.GetInteractionInfo(reward.Category, reward.Reward);
            if (interactionInfo == null) {
                // " !!! " marks an interaction with no registered info; no placeholders are filled
                // in.
                sb.Append(" !!! ");
                return sb;
            }
            
            sb.Append(interactionInfo.Name);
             
            string source = GetSource(reward.Category);
            string target = GetTarget(reward);

            // Replace runs over the whole builder after the template is appended; templates
            // without these placeholders are left as they are.
            sb.Replace("{Target}", target);
            sb.Replace("{Source}", source);
            return sb;
        }

        /// <summary>
        /// Returns "!!!" when there is no interaction or the target lookup fails. It returns ""
        /// when the interaction takes no target, and "..." when a target is needed but none is set.
        /// </summary>
        private static string GetTarget(RewardFunction reward)
        {
            if (reward.Reward == null)
            {
                return "!!!";
            }
            
            if (reward.Reward.HasTarget == false)
            {
                return "";
            }

            if (reward.Target == null)
            {
                return "...";
            }
            
            return PrefabLibrary.Instance.GetTargetInfo(reward.Target)?.Item1 ?? "!!!";
        }

        private static string GetSource(RewardCategory source)
        {
            // A null associated object gives "!!!", the enemy type id gives "An Animo", and any
            // other id uses that item asset's display name.
            return source.AssociatedObject switch
            {
                null => "!!!",
                TypeIds.Enemy => "An Animo",
                var id => PrefabLibrary.Instance.GetItemAsset(id).DisplayName
            };
        }

        private static readonly Dictionary<Reward, string> EmptyInteractions = new();

        public static (string, Sprite)? GetEmptyInteraction(RewardCategory source, Reward reward)
        {
            var interactionInfo = PrefabLibrary.Instance.GetInteractionInfo(source, reward);
            
            if (interactionInfo == null)
            {
                return null;
            }
            
            // The info lookup runs before the cache check, so a Reward whose info is now missing
            // returns null even if a name was cached. The icon always comes from the fresh lookup.
            if (EmptyInteractions.TryGetValue(reward, out var emptyName))
            {
                return (emptyName, interactionInfo.Icon);
            }
            
            emptyName = interactionInfo.Name
                .Replace("{Target}", "...")
                .Replace("{Source}", "...");
            
            EmptyInteractions[reward] = emptyName;
            return (emptyName, interactionInfo.Icon);
        }
    }
}
