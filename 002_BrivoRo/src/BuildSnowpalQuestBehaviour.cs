/*
 * Tracks a snowpal-building quest while it runs. OnInitialize collects the quest's large snowballs
 * from the live grid. After each step, OnAfterStep counts the snowpals caused by the quest's
 * characters and completes the quest once progress reaches 1. OnReset removes the current
 * snowballs and snowpals and places fresh snowball copies from the island's original grid.
 * RequiresQuestReset reports when the quest can no longer be finished.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.LargeSnowball;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Tools;

public class BuildSnowpalQuestBehaviour : QuestBehaviour<BuildSnowpalQuest>
{
    public int NumBuilt { get; private set; }
    public readonly List<LargeSnowballObject> ActualLargeSnowBalls = new List<LargeSnowballObject>();
    public readonly List<SnowPalObject> CreatedSnowPals = new List<SnowPalObject>();

    /// <summary>
    /// For example, 2 built of 3 required gives about 0.667, and OnAfterStep completes the quest at
    /// 1.
    /// </summary>
    protected override float CalculateProgress() => (float)NumBuilt / QuestAsset.RequiredToBuild;

    public override void OnInitialize()
    {
        base.OnInitialize();
        QuestAsset.SelectedLargeSnowBalls.GetObjects(Grid, ActualLargeSnowBalls);
    }

    public override void OnReset()
    {
        NumBuilt = 0;
        foreach (var snowball in ActualLargeSnowBalls)
        {
            if (snowball != null && !snowball.WasDestroyedOrTransformed)
                snowball.DestroyImmediate();
        }
        ActualLargeSnowBalls.Clear();
        // Snowballs are re-created from the island's original grid rather than the live one, so
        // their positions and variants come from the unchanged layout.
        using var _ = PooledList<LargeSnowballObject>.Acquire(out var prefabSnowBalls);
        QuestAsset.SelectedLargeSnowBalls.GetObjects(Island.OriginalGrid, prefabSnowBalls);
        foreach (var ball in prefabSnowBalls)
        {
            var snowballClone = new LargeSnowballObject
            {
                VariantId = ball.VariantId,
            };
            // If the first placement fails, overlaps at the original cell are fixed and placement
            // is tried once more. A snowball that still cannot be placed is left out of the list,
            // and RequiresQuestReset then sees the shortfall.
            if (Grid.PlaceOnImmediate(snowballClone, ball.Transform) ||
                TryFixOverlaps(snowballClone, ball.Cell) && Grid.PlaceOnImmediate(snowballClone, ball.Transform))
            {
                ActualLargeSnowBalls.Add(snowballClone);
            }
        }
        foreach (var snowpal in CreatedSnowPals)
        {
            if (snowpal != null && !snowpal.WasDestroyedOrTransformed)
                snowpal.DestroyImmediate();
        }
        CreatedSnowPals.Clear();
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();
        if (State != QuestStates.InProgress)
            return;
        CharacterBehaviour responsibleChar = null;
        using var _ = PooledList<OnCreatedIntent>.Acquire(out var buildIntents);
        foreach (var characterBehaviour in Characters)
        {
            if (characterBehaviour == null) continue;
            var character = characterBehaviour.Character;
            if (character.Grid is { } grid)
            {
                // The pooled list is shared by all characters, so it is cleared before each
                // character's intents are gathered.
                buildIntents.Clear();
                character.FindCausedIntents(grid, false, buildIntents);
                foreach (var intent in buildIntents)
                {
                    if(intent is null)
                        continue;
                    if (intent.Source is { TypeId: TypeIds.SnowPal })
                    {
                        NumBuilt++;
                        CreatedSnowPals.Add((SnowPalObject)intent.Source);
                        // If several characters build in one step, the last one in the list is
                        // credited when the quest completes.
                        responsibleChar = characterBehaviour;
                    }
                }
            }
        }

        if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1))
        {
            Complete(responsibleChar);
        }
    }

    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character is { IsHelpless: true }))
            return true;
        if (ActualLargeSnowBalls.Count < QuestAsset.SelectedLargeSnowBalls.List.Count)
            return true;
        // Each intact snowball counts as half a build. For example, with 3 required and 1 built, 3
        // intact snowballs give 1.5 < 2, so a reset is needed; with 4 intact, 2 < 2 is false.
        return ActualLargeSnowBalls.CountNonAlloc(it => it is { WasDestroyedOrTransformed: false }) / 2f <
            QuestAsset.RequiredToBuild - NumBuilt;
    }
}
