/*
 * Defines a quest to free a character, the autonimo, in a forest. The autonimo must be able to
 * walk to a cell at least RequiredEscapeDistance away from its current cell. Progress is either 0
 * or 1: a breadth search from the autonimo's cell uses the escape condition built in OnInitialize
 * and CharacterObject.CanWalkThrough. OnReset rebuilds the obstacles, the tools and the autonimo
 * from the island's original grid. A reset is requested when all characters are helpless, a tool
 * failed to place, or every tool is gone.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

public class FreeAutonimoInTheForestQuest : QuestAsset<FreeAutonimoInTheForestQuestBehaviour>
{
    /// <summary>
    /// Serves both as the threshold inside the escape condition and as the limit passed to the
    /// breadth search.
    /// </summary>
    public float RequiredEscapeDistance;
    public GridObjectReference<CharacterObject> SelectedAutonimo;
    public GridObjectReferenceList<GridObject> SelectedObstacles = new GridObjectReferenceList<GridObject>();
    public GridObjectReferenceList<GridObject> SelectedTools = new GridObjectReferenceList<GridObject>();
}

public class FreeAutonimoInTheForestQuestBehaviour : QuestBehaviour<FreeAutonimoInTheForestQuest>
{
    /// <summary>
    /// Built in OnInitialize and read by CalculateProgress, so OnInitialize has to run before
    /// progress is calculated.
    /// </summary>
    private CellCondition _escapeCellCondition;
    private TraversalCheck _autonimoTraversal;

    public CharacterObject ActualAutonimo { get; set; }
    
    public readonly List<GridObject> ActualObstacles = new List<GridObject>();
    public readonly List<GridObject> ActualTools = new List<GridObject>();

    protected override float CalculateProgress()
    {
        // Gives 1 when the search finds a reachable escape cell and 0 otherwise, including when no
        // autonimo is placed.
        return ActualAutonimo == null
            ? 0
            : BreadthSearch.GetAccessibleCell(Grid, ActualAutonimo.Cell, _escapeCellCondition, QuestAsset.RequiredEscapeDistance, CharacterObject.CanWalkThrough).HasValue
                ? 1
                : 0;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();
        
        // The lambda reads ActualAutonimo each time it is called, so after a reset it measures
        // from the rebuilt autonimo.
        _escapeCellCondition = (grid, cell) =>
        {
            if (!grid.IsInRange(cell))
            {
                return false;
            }

            if (ActualAutonimo == null)
            {
                return false;
            }
            
            // With a distance of 5, a cell 4 away is rejected and a cell 5 away is accepted.
            if (ActualAutonimo.Cell.DistanceTo(cell) < QuestAsset.RequiredEscapeDistance)
            {
                return false;
            }

            return true;
        };

        ActualAutonimo = QuestAsset.SelectedAutonimo.GetObject(Grid);
        
        QuestAsset.SelectedObstacles.GetObjects(Grid, ActualObstacles);
        QuestAsset.SelectedTools.GetObjects(Grid, ActualTools);
    }
    
    public override void OnReset()
    {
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
                var actual = originalObstacle.Info.CreateObject();
                actual.VariantId = originalObstacle.VariantId;

                // Placement retries after fixing overlaps at the original cell. Only placed
                // obstacles are tracked.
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
        
        // AUTONIMO
        {
            if (ActualAutonimo != null && !ActualAutonimo.WasDestroyedOrTransformed)
            {
                ActualAutonimo.DestroyImmediate();
            }

            // Cleared first, so that a failed placement leaves no autonimo and progress stays 0.
            ActualAutonimo = null;
            var originalAutonimo = QuestAsset.SelectedAutonimo.GetObject(Island.OriginalGrid);
            // The copy carries the character and variant ids plus the heuristic behaviour
            // settings.
            var autonimo = new CharacterObject(originalAutonimo.CharacterId, originalAutonimo.VariantId)
            {
                ForceHeuristicBehaviour = originalAutonimo.ForceHeuristicBehaviour,
                HeuristicBehaviour = originalAutonimo.HeuristicBehaviour
            };

            var position = originalAutonimo.Position;
            // The first attempt uses the XZ of the original position. The retry after fixing
            // overlaps uses the original transform.
            if (Grid.PlaceOnImmediate(autonimo, position.XZ) || TryFixOverlaps(autonimo, originalAutonimo.Cell) && Grid.PlaceOnImmediate(autonimo, originalAutonimo.Transform))
            {
                ActualAutonimo = autonimo;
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
        
        // Progress is only ever 0 or 1, so an exact comparison is enough here.
        if (Progress >= 1f)
        {
            // No single character is credited for the escape.
            Complete(null);
        }
    }

    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false))
        {
            return true;
        }
        
        // A tool failed to place during reset.
        if (ActualTools.Count < QuestAsset.SelectedTools.List.Count)
        {
            return true;
        }
        
        // A null entry counts as still present here, so only a list whose entries all exist and
        // are destroyed or transformed triggers a reset.
        if (ActualTools.TrueForAll(it => it != null && it.WasDestroyedOrTransformed))
        {
            return true;
        }
        
        return false;
    }
}
