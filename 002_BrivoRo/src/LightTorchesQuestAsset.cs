/*
 * Tracks lighting a set of torches and defeats a chosen Autonimo when every torch is lit. The
 * asset references torches, tools of mixed types and the Autonimo. The behaviour resolves these on
 * the live grid at initialization. Progress is the share of selected torches that are lit, and
 * completion is checked after each step. On failure, fires on torch cells are removed. On reset,
 * the Autonimo, torches and tools are rebuilt from the island's original grid. A reset is
 * requested when all characters are helpless, the tools are gone, or any rebuilt object could not
 * be placed.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.BlockMaker;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Torch;
using BrivoRo.Animo.Tools;
using UnityEngine.Scripting;

/// <summary>
/// This is a quest where the player must light a number of torches
/// </summary>
[Preserve]
public class LightTorchesQuest : QuestAsset<LightTorchesQuestBehaviour>
{
    #region Serialized Fields

    // Don't verbalize this, because we don't know for 100% sure where it'll be located.
    public GridObjectReferenceList<GridObject> SelectedTools = new(); // Parent class of torches, axe, block maker, fire extinguisher.
    public GridObjectReferenceList<TorchObject> SelectedTorches = new GridObjectReferenceList<TorchObject>();
    public GridObjectReference<CharacterObject> SelectedAutonimo;
    
    #endregion
}

/// <summary>
/// Data class that accumulates information about the Light Torches quest for the current episode.
/// </summary>
public class LightTorchesQuestBehaviour : QuestBehaviour<LightTorchesQuest>
{
    #region Public Properties & Fields

    /// <summary>
    /// The property pattern skips null entries, so only live torches whose IsLit is true are
    /// counted.
    /// </summary>
    public int NumberLit => ActualTorches.CountNonAlloc(it => it is{ IsLit: true });
    public CharacterObject ActualAutonimo { get; private set; }
    public readonly List<TorchObject> ActualTorches = new();
    public readonly List<GridObject> ActualTools = new();

    #endregion
    #region QuestBehaviour Methods

    /// <inheritdoc />
    protected override float CalculateProgress()
    {
        // The denominator is the selected count, not the live list, so 3 lit out of 4 selected
        // gives 0.75 even if a torch failed to be placed.
        return NumberLit / (float)QuestAsset.SelectedTorches.List.Count;
    }
    
    /// <inheritdoc />
    public override void OnInitialize()
    {
        base.OnInitialize();
        ActualAutonimo = QuestAsset.SelectedAutonimo.GetObject(Grid);
        QuestAsset.SelectedTorches.GetObjects(Grid, ActualTorches);
        QuestAsset.SelectedTools.GetObjects(Grid, ActualTools);
    }

    /// <inheritdoc />
    public override void OnComplete()
    {
        base.OnComplete();
        Level.Controller.GetCharacterBehaviour(ActualAutonimo)?.Defeat();
    }

    /// <inheritdoc />
    public override void OnQuestFail()
    {
        base.OnQuestFail();

        foreach (var torch in ActualTorches)
        {
            if (torch == null)
                continue;
            // Only a fire sitting exactly on a torch's cell is removed; fires elsewhere on the
            // grid remain.
            var fire = Grid.GetObjectAt<FireObject>(torch.Cell);
            if(fire!=null)
                Level.Controller.RemoveObjectFromGridAndLevel(fire,true, false);
        }
    }

    /// <inheritdoc />
    public override void OnReset()
    {
        // This must run before the torches are destroyed and the list is cleared, because it reads
        // the current torches' cells.
        foreach (var torch in ActualTorches)
        {
            if (torch == null)
                continue;
            var fire = Grid.GetObjectAt<FireObject>(torch.Cell);
            if(fire!=null)
                Level.Controller.RemoveObjectFromGridAndLevel(fire,true, false);
        }
        
        if (ActualAutonimo is { WasDestroyedOrTransformed: false })
            ActualAutonimo.DestroyImmediate();
        ActualAutonimo = null;
        // The original grid supplies the pristine Autonimo, so its character, variant and
        // heuristic settings are copied rather than those of the possibly altered live one.
        var origAutonimo = QuestAsset.SelectedAutonimo.GetObject(Island.OriginalGrid);
        var autonimo = new CharacterObject(origAutonimo.CharacterId, origAutonimo.VariantId)
        {
            ForceHeuristicBehaviour = origAutonimo.ForceHeuristicBehaviour,
            HeuristicBehaviour = origAutonimo.HeuristicBehaviour
        };

        // If direct placement fails, TryFixOverlaps clears the original cell and placement is
        // retried. If both attempts fail, ActualAutonimo stays null, which RequiresQuestReset
        // treats as needing another reset.
        if (Grid.PlaceOnImmediate(autonimo, origAutonimo.Cell) ||
            TryFixOverlaps(autonimo, origAutonimo.Cell) &&
            Grid.PlaceOnImmediate(autonimo, origAutonimo.Transform))
            ActualAutonimo = autonimo;

        foreach (var torch in ActualTorches)
        {
            if (torch != null && !torch.WasDestroyedOrTransformed)
                torch.DestroyImmediate();
        }
        
        ActualTorches.Clear();
        using ( PooledList<TorchObject>.Acquire(out var torches ) )
        {
            QuestAsset.SelectedTorches.GetObjects(Island.OriginalGrid, torches);
            foreach (var origTorch in torches)
            {
                var torch = new TorchObject
                {
                    VariantId = origTorch.VariantId,
                };

                if (Grid.PlaceOnImmediate(torch, origTorch.Transform) ||
                    TryFixOverlaps(torch, origTorch.Cell) &&
                    Grid.PlaceOnImmediate(torch, origTorch.Transform))
                    ActualTorches.Add(torch);
            }
            
            foreach (var tool in ActualTools)
            {
                if (tool != null && !tool.WasDestroyedOrTransformed)
                    tool.DestroyImmediate();
            }

            ActualTools.Clear();
            using ( PooledList<GridObject>.Acquire(out var tools ) )
            {
                QuestAsset.SelectedTools.GetObjects(Island.OriginalGrid, tools);
                foreach (var origTool in tools)
                {
                    // Tools have mixed concrete types, so each one is built from its own Info
                    // rather than with a fixed constructor.
                    var tool = origTool.Info.CreateObject();
                    tool.VariantId = origTool.VariantId;

                    if (Grid.PlaceOnImmediate(tool, origTool.Transform) ||
                        TryFixOverlaps(tool, origTool.Cell) &&
                        Grid.PlaceOnImmediate(tool, origTool.Transform))
                        ActualTools.Add(tool);
                }
            }
        }
    }

    /// <inheritdoc />
    public override void OnAfterStep()
    {
        base.OnAfterStep();
        
        // Done, so stop early.
        if (State != QuestStates.InProgress)
            return;
        
        // The approximate comparison keeps float rounding in the lit fraction from holding
        // progress just below one.
        if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1f))
            Complete();
    }

    /// <inheritdoc />
    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character is { IsHelpless: true })) return true;
        // True when every tool is null, destroyed or transformed, meaning no tool is left to work
        // with.
        if (ActualTools.TrueForAll(it => it is not {WasDestroyedOrTransformed: false})) return true;
        
        if(ActualAutonimo is null)
            return true;
        // A shorter live list means some tool or torch could not be re-placed during reset.
        if (ActualTools.Count < QuestAsset.SelectedTools.List.Count)
            return true;
        if (ActualTorches.Count < QuestAsset.SelectedTorches.List.Count)
            return true;
        
        return false;
    }
    

    #endregion
}
