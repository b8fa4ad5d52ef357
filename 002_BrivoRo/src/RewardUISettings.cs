/*
 * Serializable reward UI configuration holding sprites and tooltips per reward amount, intrinsic
 * reward category and custom target type, plus the character and animo targets. Each GetInfo
 * returns a (text, sprite) pair. The lookups scan their lists and return the first match or null.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class RewardUISettings
{
    [Serializable]
    public struct RewardAmountInfo
    {
        public RewardAmounts Amount;
        public Sprite Sprite;
        public string Tooltip;
        /// <summary>
        /// Returns Tooltip first and Sprite second, the order PrefabLibrary passes on to its
        /// callers.
        /// </summary>
        public (string, Sprite) GetInfo() => (Tooltip, Sprite);
    }
    
    [Serializable]
    public class RewardCategoryInfo
    {
        [FormerlySerializedAs("Source")] public string CategoryId;
        public Sprite Sprite;
        public string Tooltip;
        
        public (string, Sprite) GetInfo() => (Tooltip, Sprite);

        /// <summary>
        /// Searches this category's interactions by Id and returns the first match or null.
        /// </summary>
        public InteractionInfo GetInteractionInfo(string id)
        {
            foreach (var interaction in Interactions)
            {
                if (interaction.Id == id)
                {
                    return interaction;
                }
            }

            return null;
        }

        /// <summary>
        /// PrefabLibrary.GetInteractionInfo matches these entries' Id against a reward's RewardId.
        /// </summary>
        public List<InteractionInfo> Interactions = new List<InteractionInfo>();
    }
    
    [Serializable]
    public class TargetCategories
    {
        public RewardTargetTypes TargetType;
        public List<CustomTargetInfo> Infos;
    }

    [Serializable]
    public struct CustomTargetInfo
    {
        public int Id;
        public string Tooltip;
        public Sprite Sprite;
        public (string, Sprite) GetInfo() => (Tooltip, Sprite);
    }

    [Serializable]
    public struct ColorTuple
    {
        public Color MainColor;
        public Color SecondaryColor;
    }
    
    public List<ColorTuple> RewardColorPairs;
    public List<RewardAmountInfo> AmountInfos = new List<RewardAmountInfo>();
    [FormerlySerializedAs("IntrinsicInfos")]
    public List<RewardCategoryInfo> IntrinsicCategories = new List<RewardCategoryInfo>();
    public List<TargetCategories> TargetInfos = new List<TargetCategories>();
    public RewardCategoryInfo CharacterInteractions = new RewardCategoryInfo();
    /// <summary>
    /// Shown for character targets below zero; AnyAnimoRewardTarget is shown for a target of 0.
    /// </summary>
    public CustomTargetInfo AutonimoRewardTarget;
    public CustomTargetInfo AnyAnimoRewardTarget;

    /// <summary>
    /// A null amount matches no entry, since a lifted comparison with null is false, so it returns
    /// null. A hit is wrapped in the nullable result.
    /// </summary>
    public RewardAmountInfo? GetAmountInfo(RewardAmounts? amount)
    {
        foreach (var amountInfo in AmountInfos)
        {
            if (amountInfo.Amount == amount)
            {
                return amountInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first category whose TargetType matches, so later entries with the same type are
    /// never reached.
    /// </summary>
    public TargetCategories GetTargetInfoCategory(RewardTargetTypes targetType)
    {
        foreach (var category in TargetInfos)
        {
            if (category.TargetType == targetType)
            {
                return category;
            }
        }

        return null;
    }
}

[Serializable]
public class InteractionInfo
{
    public string Id;
    public string Name;
    public Sprite Icon;

    /// <summary>
    /// Name is the text half of the pair and Icon the sprite half.
    /// </summary>
    public (string, Sprite) GetInfo() => (Name, Icon);
}
