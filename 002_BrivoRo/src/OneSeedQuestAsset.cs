using JetBrains.Annotations;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;
using UnityEngine.Scripting;

/// <summary>
/// This is a quest where the player must have a number of trees on the island
/// </summary>
[Preserve]
public class OneSeedQuest : QuestAsset<OneSeedQuestBehaviour>
{
    #region Serialized Fields

    public int NumTreesToPlant = 20;
    #endregion
}

/// <summary>
/// Data class that accumulates information about the One Seed quest for the current episode.
/// </summary>
public class OneSeedQuestBehaviour : QuestBehaviour<OneSeedQuest>
{
    #region Public Properties & Fields

    /// <summary>
    /// Seedlings count toward the goal as well as grown trees, and every object on the grid is
    /// counted, not only those planted during this quest.
    /// </summary>
    public int NumTreesOnIsland => Grid.Objects.CountNonAlloc(it => it is { TypeId: (TypeIds.TreeSprout or TypeIds.Tree) });
    #endregion

    #region QuestBehaviour Methods

    /// <inheritdoc />
    protected override float CalculateProgress()
    {
        return NumTreesOnIsland / (float)QuestAsset.NumTreesToPlant;
    }

    /// <inheritdoc />
    public override void OnReset()
    {
    }

    /// <inheritdoc />
    public override void OnAfterStep()
    {
        base.OnAfterStep();
        
        // We are done, so stop early.
        if (State != QuestStates.InProgress)
            return;
        
        if (Progress >= 1f)
            Complete();
    }

    /// <inheritdoc />
    public override bool RequiresQuestReset()
    {
        // Only helpless characters end an attempt. Losing trees does not force a reset.
        if (Characters.TrueForAll(it => it is { Character: { IsHelpless: true } })) return true;
        return false;
    }

    #endregion
}
