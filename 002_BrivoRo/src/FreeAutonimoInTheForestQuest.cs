using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

public class FreeAutonimoInTheForestQuest : QuestAsset<FreeAutonimoInTheForestQuestBehaviour>
{
    public float RequiredEscapeDistance;
    public GridObjectReference<CharacterObject> SelectedAutonimo;
    public GridObjectReferenceList<GridObject> SelectedObstacles = new GridObjectReferenceList<GridObject>();
    public GridObjectReferenceList<GridObject> SelectedTools = new GridObjectReferenceList<GridObject>();
}

/// <summary>
/// Completes when the tracked character can reach a cell at least RequiredEscapeDistance away.
/// </summary>
public class FreeAutonimoInTheForestQuestBehaviour : QuestBehaviour<FreeAutonimoInTheForestQuest>
{
    private CellCondition _escapeCellCondition;
    private TraversalCheck _autonimoTraversal;

    public CharacterObject ActualAutonimo { get; set; }
    
    public readonly List<GridObject> ActualObstacles = new List<GridObject>();
    public readonly List<GridObject> ActualTools = new List<GridObject>();

    protected override float CalculateProgress()
    {
        // Progress is binary: 1 if an escape cell is reachable by walking, otherwise 0, including
        // when the character is missing.
        return ActualAutonimo == null
            ? 0
            : BreadthSearch.GetAccessibleCell(Grid, ActualAutonimo.Cell, _escapeCellCondition, QuestAsset.RequiredEscapeDistance, CharacterObject.CanWalkThrough).HasValue
                ? 1
                : 0;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();
        
        // The condition reads ActualAutonimo when it runs, so it keeps working after a reset
        // replaces the character.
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
            
            // Cells closer than the required distance from the character's current cell do not
            // count as escape cells.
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
        
            foreach (var th in pooledList)
            {
                var actual = th.Info.CreateObject();
                actual.VariantId = th.VariantId;

                if (Grid.PlaceOnImmediate(actual, th.Transform) || TryFixOverlaps(actual, th.Cell) && Grid.PlaceOnImmediate(actual, th.Transform))
                {
                    ActualObstacles.Add(actual);
                }
            }     
        }
        // TOOLS
        {
            foreach (var th in ActualTools)
            {
                if (th != null && !th.WasDestroyedOrTransformed)
                {
                    th.DestroyImmediate();
                }
            }

            ActualTools.Clear();
            using (PooledList<GridObject>.Acquire(out var pooledList))
            {
                QuestAsset.SelectedTools.GetObjects(Island.OriginalGrid, pooledList);

                foreach (var th in pooledList)
                {
                    var actual = th.Info.CreateObject();
                    actual.VariantId = th.VariantId;

                    if (Grid.PlaceOnImmediate(actual, th.Transform) || TryFixOverlaps(actual, th.Cell) && Grid.PlaceOnImmediate(actual, th.Transform))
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

            // Cleared first so a failed placement leaves no stale reference to the destroyed
            // character.
            ActualAutonimo = null;
            var originalAutonomousSpawn = QuestAsset.SelectedAutonimo.GetObject(Island.OriginalGrid);
            var autonomousSpawn = new CharacterObject(originalAutonomousSpawn.CharacterId, originalAutonomousSpawn.VariantId)
            {
                ForceHeuristicBehaviour = originalAutonomousSpawn.ForceHeuristicBehaviour,
                HeuristicBehaviour = originalAutonomousSpawn.HeuristicBehaviour
            };

            var position = originalAutonomousSpawn.Position;
            // The first attempt places by horizontal position; the retry after clearing overlaps
            // uses the full original transform.
            if (Grid.PlaceOnImmediate(autonomousSpawn, position.XZ) || TryFixOverlaps(autonomousSpawn, originalAutonomousSpawn.Cell) && Grid.PlaceOnImmediate(autonomousSpawn, originalAutonomousSpawn.Transform))
            {
                ActualAutonimo = autonomousSpawn;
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
        
        // A plain comparison suffices because progress is only ever exactly 0 or 1.
        if (Progress >= 1f)
        {
            // No single character is credited with freeing it.
            Complete(null);
        }
    }

    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false))
        {
            return true;
        }
        
        if (ActualTools.Count < QuestAsset.SelectedTools.List.Count)
        {
            return true;
        }
        
        // A reset is needed once every tool is gone; with no tracked tools TrueForAll returns
        // true, so this also triggers.
        if (ActualTools.TrueForAll(it => it != null && it.WasDestroyedOrTransformed))
        {
            return true;
        }
        
        return false;
    }
}
