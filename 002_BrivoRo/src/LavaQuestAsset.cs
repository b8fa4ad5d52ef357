/*
 * Tracks a crystal-collecting goal. The asset holds editor-chosen references plus a leeway count.
 * On reset, the behaviour resolves them into live lists on the current grid. After each step, it
 * counts collect-crystal intents that characters caused on tracked crystals and completes once
 * progress reaches one. A reset is requested when a tracked crystal vanishes, every character is
 * helpless, or too few crystals remain to reach the target.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.BlockMaker;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Tools;
using UnityEngine.Scripting;

/// <summary>
/// This is a quest where the player must collect a number of crystals
/// </summary>
[Preserve]
public class LavaQuest : QuestAsset<LavaQuestBehaviour>
{
    #region Serialized Fields
    
    public GridObjectReferenceList<CrystalObject> SelectedCrystals = new();
    
    // Don't verbalize this as part of the goal, because we don't know if these are specifically needed.
    public GridObjectReferenceList<AxeObject> SelectedAxes = new();
    public GridObjectReferenceList<BlockMakerObject> SelectedBlockMakers = new();

    /// <summary>
    /// Number of selected crystals that need not be collected; it lowers both the progress target
    /// and the reset threshold.
    /// </summary>
    public int LeewayCrystals;

    #endregion
}

/// <summary>
/// Data class that accumulates information about the Lava quest for the current episode.
/// </summary>
public class LavaQuestBehaviour : QuestBehaviour<LavaQuest>
{
    #region Public Properties & Fields

    public List<CrystalObject> ActualCrystals { get; } = new();
    public List<AxeObject> ActualAxes { get; } = new();
    public List<BlockMakerObject> ActualBlockMakers { get; } = new();
    public int NumCollected { get; set; }
    /// <summary>
    /// Counts selected references, not the live crystals, so it stays fixed while ActualCrystals
    /// shrinks.
    /// </summary>
    public int NumberCollectible => QuestAsset.SelectedCrystals.List.Count;

    #endregion

    #region QuestBehaviour Methods

    /// <inheritdoc />
    protected override float CalculateProgress()
    {
        // With 10 selected and a leeway of 2, the target is 8, so 6 collected gives 0.75.
        return NumCollected / (float) (NumberCollectible-QuestAsset.LeewayCrystals);
    }

    /// <inheritdoc />
    public override void OnReset()
    {
        NumCollected = 0;
        QuestAsset.SelectedCrystals.GetObjects(Grid, ActualCrystals);
        QuestAsset.SelectedAxes.GetObjects(Grid, ActualAxes);
        QuestAsset.SelectedBlockMakers.GetObjects(Grid, ActualBlockMakers);
    }

    /// <inheritdoc />
    public override void OnAfterStep()
    {
        base.OnAfterStep();
        
        if (State != QuestStates.InProgress)
            return;
        
        CharacterBehaviour mainCharacter = null;
        foreach (var character in Characters)
        {
            var characterObj = character.Character;
            var grid = characterObj.Grid;
            if(grid != null)
            {
                using ( PooledList<CollectCrystalIntent>.Acquire(out var collectCrystalIntents) )
                {
                    characterObj.FindCausedIntents(grid, false, collectCrystalIntents);
                    foreach (var intent in collectCrystalIntents)
                    {
                        // Collected crystals are removed from the list, so a crystal reported
                        // again later is not counted twice; mainCharacter ends as the last
                        // collector.
                        if (ActualCrystals.Contains(intent.Source))
                        {
                            NumCollected++;
                            ActualCrystals.Remove(intent.Source);
                            mainCharacter = character;
                        }
                    }
                }
            }
        }
        
        if (Progress >= 1f)
            Complete(mainCharacter);
    }

    /// <inheritdoc />
    public override bool RequiresQuestReset()
    {
        // Only uncollected crystals remain in the list, so a missing or transformed one means a
        // crystal was lost without being collected.
        if(!ActualCrystals.TrueForAll(crystal => crystal is {WasDestroyedOrTransformed: false}))
            return true;
        if (Characters.TrueForAll(it => it.Character is{ IsHelpless: true })) return true;
        // For example, with a target of 8, 5 collected plus 2 remaining gives 7, so the goal is
        // unreachable.
        if (ActualCrystals.Count + NumCollected < NumberCollectible - QuestAsset.LeewayCrystals) 
            return true;
        return false;
    }
    
    #endregion
}
