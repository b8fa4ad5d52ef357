/*
 * Keeps a fixed set of reward editor elements in step with the Rewards list and relays their edits
 * as index-tagged events. Awake gives each element its position as RewardIndex and subscribes to
 * its add, remove and edit callbacks. Every frame UpdateRewardElements pushes the edit mode, the
 * reward at that index and optional checkpoint statistics into each element. Elements at or beyond
 * UIState's MaxRewardCount are hidden. The handlers here do not change Rewards themselves.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class RewardList : AnimoUIElement
{
    [Header("References")] 
    public List<RewardElement> RewardElements;
    public List<RewardFunction> Rewards = new();

    [Header("State")] 
    public RewardEditMode Mode;
    public bool ShowCheckpointResult;
    public CheckpointData TargetCheckpoint;

    public event Action<int, RewardFunction> RewardAdded;
    public event Action<int, RewardFunction> RewardEdited;
    public event Action<int, RewardFunction> RewardRemoved;

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < RewardElements.Count; i++)
        {
            RewardElement element = RewardElements[i];
            // RewardIndex is the element's slot in RewardElements and becomes the index carried by
            // every event the element raises.
            element.RewardIndex = i;
            element.OnRewardAdded += OnRewardAdded;
            element.OnRewardRemoved += OnRewardRemoved;
            element.OnRewardEdited += OnRewardEdited;
        }
    }

    protected void Update()
    {
        UpdateRewardElements();
    }

    private void GrowRewardsToIndex(int index)
    {
        for (int newIndex = 0; newIndex <= index; newIndex++)
        {
            if (Rewards.Count <= newIndex)
                Rewards.Add(null);
        }
    }

    private void UpdateRewardElements()
    {
        bool isHovered = false;
        for (int rewardIndex = 0; rewardIndex < RewardElements.Count; rewardIndex++)
        {
            RewardElement element = RewardElements[rewardIndex];
            isHovered |= element.IsHovered;

            element.Mode = Mode;

            // Rewards may be shorter than RewardElements; missing slots count as empty, so no
            // out-of-range read happens.
            RewardFunction reward = rewardIndex < Rewards.Count ? Rewards[rewardIndex] : null;

            // For example, with a MaxRewardCount of 3, elements 0 to 2 are shown and the rest are
            // hidden without further updates.
            bool isActiveReward = rewardIndex < UIState.Instance.MaxRewardCount;
            element.IsShowing = isActiveReward;
            if (isActiveReward)
            {
                if (reward != null)
                {
                    element.CurrentReward = reward;

                    // With no TargetCheckpoint, both statistics are passed as 0.
                    float checkpointOccurrences = TargetCheckpoint?.MeanOccurrencesByIndex(rewardIndex) ?? 0;
                    float checkpointReward = TargetCheckpoint?.MeanRewardByIndex(rewardIndex) ?? 0;
                    element.SetCheckpointInfo(checkpointOccurrences, checkpointReward);
                    // The result display needs the flag, a checkpoint and a valid reward all at
                    // once.
                    element.IsShowingRewardResult = ShowCheckpointResult && TargetCheckpoint != null && reward.IsValid;

                    element.HasReward = true;
                }
                else
                {
                    element.HasReward = false;
                }
            }
        }
    }

    private void OnRewardAdded(RewardElement rewardElement)
    {
        // The add request carries a new default RewardFunction for the clicked slot; subscribers
        // decide whether to store it.
        RewardAdded?.Invoke(rewardElement.RewardIndex, new RewardFunction());
    }

    private void OnRewardRemoved(RewardElement rewardElement)
    {
        RewardRemoved?.Invoke(rewardElement.RewardIndex, rewardElement.CurrentReward);
    }

    private void OnRewardEdited(RewardElement element, RewardFunction updatedReward)
    {
        RewardEdited?.Invoke(element.RewardIndex, updatedReward);
    }
}
