/*
 * Runs a crystal-collecting quest in which obstacles and tools are placed on the grid along with
 * the crystals. OnInitialize resolves the quest asset's selected crystals, obstacles and tools
 * into lists of live grid objects. OnReset destroys whichever of those objects still exist and
 * rebuilds fresh copies from the island's original grid. After each step, OnAfterStep counts the
 * collect intents that characters caused on tracked crystals and completes the quest once progress
 * reaches about 1. RequiresQuestReset compares the lists and the counter against the asset to
 * decide when the level can no longer be won.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Tools;
using UnityEngine;

public class CollectCrystalsWithObstaclesQuestBehaviour : QuestBehaviour<CollectCrystalsWithObstaclesQuest>
{
    /// <summary>
    /// Set to zero in OnReset and raised by one for each CollectCrystalIntent whose source is a
    /// tracked crystal.
    /// </summary>
    public int CurrentlyCollected { get; set; } = 0;
    
    /// <summary>
    /// OnAfterStep matches these by reference, so they must be the same instances that sit on the
    /// grid.
    /// </summary>
    public readonly List<CrystalObject> ActualCrystals = new List<CrystalObject>();
    public readonly List<GridObject> ActualObstacles = new List<GridObject>();
    public readonly List<GridObject> ActualTools = new List<GridObject>();
    
    /// <summary>
    /// Counts the selected references in the asset, not the crystals that were actually placed.
    /// </summary>
    public int NumCollectible => QuestAsset.SelectedCrystals.List.Count;

    protected override float CalculateProgress()
    {
        // Leeway crystals may be skipped: with 5 selected and a leeway of 1, the divisor is 4, so
        // collecting 4 crystals yields 1.0.
        return CurrentlyCollected / (float)(NumCollectible - QuestAsset.LeewayCrystals);
    }

    public override void OnInitialize()
    {
        base.OnInitialize();

        QuestAsset.SelectedCrystals.GetObjects(Level.Grid, ActualCrystals);
        QuestAsset.SelectedObstacles.GetObjects(Level.Grid, ActualObstacles);
        QuestAsset.SelectedTools.GetObjects(Level.Grid, ActualTools);
    }
    
    public override void OnReset()
    {
        // Destroy only objects that are still alive, so that an object already removed or
        // transformed during play is not touched again.
        CurrentlyCollected = 0;

        foreach (var crystal in ActualCrystals)
        {
            if (crystal != null && !crystal.WasDestroyedOrTransformed)
            {
                crystal.DestroyImmediate();
            }
        }
        
        ActualCrystals.Clear();
        // The pooled list is returned when the using block ends. The originals are read from
        // Island.OriginalGrid so that each copy starts out as authored.
        using (PooledList<CrystalObject>.Acquire(out var pooledList))
        {
            QuestAsset.SelectedCrystals.GetObjects(Island.OriginalGrid, pooledList);
        
            foreach (var crystal in pooledList)
            {
                var actual = new CrystalObject
                {
                    VariantId = crystal.VariantId,
                };

                // && binds tighter than ||, so placement at the original transform is tried first,
                // then overlaps at the original cell are fixed and placement is retried. A crystal
                // that still fails is left out of the list, which later triggers
                // RequiresQuestReset.
                if (Grid.PlaceOnImmediate(actual, crystal.Transform) || TryFixOverlaps(actual, crystal.Cell) && Grid.PlaceOnImmediate(actual, crystal.Transform))
                {
                    ActualCrystals.Add(actual);
                }
            }   
        }
        
        foreach (var obs in ActualObstacles)
        {
            if (obs != null && !obs.WasDestroyedOrTransformed)
            {
                obs.DestroyImmediate();
            }
        }
        
        ActualObstacles.Clear();
        using (PooledList<GridObject>.Acquire(out var pooledList))
        {
            QuestAsset.SelectedObstacles.GetObjects(Island.OriginalGrid, pooledList);
        
            foreach (var originalObstacle in pooledList)
            {
                // Obstacles are built through their Info, so an obstacle of any kind can be
                // rebuilt with its variant.
                var actual = originalObstacle.Info.CreateObject();
                actual.VariantId = originalObstacle.VariantId;

                if (Grid.PlaceOnImmediate(actual, originalObstacle.Transform) || TryFixOverlaps(actual, originalObstacle.Cell) && Grid.PlaceOnImmediate(actual, originalObstacle.Transform))
                {
                    ActualObstacles.Add(actual);
                }
            }     
        }
        // TOOLS
        {
            foreach (var tool in ActualTools)
            {
                if (tool != null && !tool.WasDestroyedOrTransformed)
                {
                    tool.DestroyImmediate();
                }
            }

            ActualTools.Clear();
            using (PooledList<GridObject>.Acquire(out var pooledList))
            {
                QuestAsset.SelectedTools.GetObjects(Island.OriginalGrid, pooledList);

                foreach (var originalTool in pooledList)
                {
                    var actual = originalTool.Info.CreateObject();
                    actual.VariantId = originalTool.VariantId;

                    if (Grid.PlaceOnImmediate(actual, originalTool.Transform) || TryFixOverlaps(actual, originalTool.Cell) && Grid.PlaceOnImmediate(actual, originalTool.Transform))
                    {
                        ActualTools.Add(actual);
                    }
                }
            }
        }
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress)
        {
            return;
        }

        CharacterBehaviour completeCharacter = null;
        using (PooledList<CollectCrystalIntent>.Acquire(out var pooledList))
        {
            foreach (var characterBehaviour in Characters)
            {
                if (characterBehaviour == null)
                {
                    continue;
                }

                var character = characterBehaviour.Character;
                var grid = character.Grid;
                
                if (grid == null)
                {
                    continue;
                }

                // A single pooled list is shared by all characters, so it is cleared before each
                // search.
                pooledList.Clear();
                character.FindCausedIntents(grid, false, pooledList);

                foreach (var it in pooledList)
                {
                    // Collect intents on crystals outside this quest are ignored.
                    if (!ActualCrystals.Contains(it.Source))
                    {
                        continue;
                    }
                    
                    CurrentlyCollected++;
                    // The last character with a matching collect in this step receives the
                    // completion.
                    completeCharacter = characterBehaviour;
                }
            }

            // The approximate comparison tolerates float rounding in the division.
            if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1f))
            {
                Complete(completeCharacter);
            }
        }
    }

    public override bool RequiresQuestReset()
    {
        // This also holds for an empty character list. A null entry counts as not helpless.
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false))
        {
            return true;
        }
        
        // A crystal failed to place during reset.
        if (ActualCrystals.Count < NumCollectible)
        {
            return true;
        }
        
        // The crystals still alive plus those collected can no longer reach the target. Example: 5
        // selected, leeway 1, 2 collected and 1 alive gives 3 < 4.
        if (ActualCrystals.CountNonAlloc(it => it != null && !it.WasDestroyedOrTransformed) + CurrentlyCollected < NumCollectible - QuestAsset.LeewayCrystals)
        {
            return true;
        }      
        
        // A tool failed to place during reset.
        if (ActualTools.Count < QuestAsset.SelectedTools.List.Count)
        {
            return true;
        }
        
        return false;
    }
}
