using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One step of the story. The library lists the steps in order; a step counts as reached when its
/// own conditions and those of every step before it are met (see CommonSaveData).
/// </summary>
[CreateAssetMenu(menuName = "Animo/Story State")]
public class StoryState : ScriptableObject
{
    public UnlockCondition Conditions = new UnlockCondition();

    [Header("Imogen")]
    public bool IsImogenPresent = true;
    public int AnimationId;
    public ImogenTabletStates StartingTabletState;
    public ImogenEmotions StartingEmotion;
    public ImogenPositions StartingPosition;
    public RuntimeAnimatorController ImogenAnimator;

    [Header("Dialogue")]
    public Dialogue EnterMainIslandDialogue;
    public Dialogue GoToMainIslandDialogue;
    public List<HintDialogues> HintDialogues = new List<HintDialogues>();

    /// <summary>
    /// This step's own conditions; a manually locked step is cleared under its asset name.
    /// </summary>
    public bool AreConditionsMet() => Conditions.IsMet(name);

    /// <summary>
    /// Sets the saved state each condition reads, so the conditions become met or unmet. The count
    /// thresholds and the minimum story state are left as they are.
    /// </summary>
    public void ForceConditionsMet(bool met)
    {
        if (Conditions.ManuallyLocked)
        {
            CommonSaveData.SetManualUnlockClear(name, met);
            return;
        }

        foreach (var quest in Conditions.CompletedQuests)
        {
            if (quest != null)
                CommonSaveData.SetQuestCompleted(quest.QuestId, met);
        }

        foreach (var character in Conditions.UnlockedCharacters)
        {
            if (character != null)
                CommonSaveData.SetCharacterUnlocked(character.Id, met);
        }

        foreach (var cinematic in Conditions.WatchedCinematics)
        {
            if (cinematic != null)
                CommonSaveData.SetCinematicWatched(cinematic.CinematicId, met);
        }

        foreach (var itemVariant in Conditions.UnlockedItems)
        {
            if (itemVariant.Item != 0)
                CommonSaveData.SetItemUnlocked(itemVariant, met, false);
        }
    }

    /// <summary>
    /// Adds this step's hints that have a dialogue to outList, when given, and returns how many
    /// there are.
    /// </summary>
    public int GetCurrentHintDialogues(List<HintDialogues> outList)
    {
        var count = 0;
        foreach (var hint in HintDialogues)
        {
            if (hint.Dialogue == null)
                continue;
            outList?.Add(hint);
            count++;
        }

        return count;
    }
}

/// <summary>
/// A hint Imogen can give: the dialogue to play and the island to highlight.
/// </summary>
[Serializable]
public struct HintDialogues
{
    public IslandAsset TargetIsland;
    public Dialogue Dialogue;
}

public static class StoryStateExtensions
{
    /// <summary>
    /// This step and every step before it in the library; no step (null) counts as met.
    /// </summary>
    public static bool IsMet(this StoryState storyState) => CommonSaveData.IsStoryStateMet(storyState);

    /// <summary>
    /// Position in the library's ordered list; -1 for null or a state the library does not list.
    /// </summary>
    public static int Index(this StoryState storyState)
    {
        return PrefabLibrary.Instance.StoryStates.IndexOf(storyState);
    }
}
