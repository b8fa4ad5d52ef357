/*
 * Defines a quest in which characters hurt snowpals. The asset selects the snowpals and sets how
 * many of them must be defeated. After each step the behaviour counts the snowpal-hurt intents
 * that characters caused. When one of those hits destroys a snowpal, it also records any large
 * snowballs that were created. Progress is the number of hits over the target count times
 * SnowPalObject.MaxHits. OnReset rebuilds the snowpals from the island's original grid and removes
 * the recorded snowballs, so a retry starts clean. A reset is requested when every character is
 * helpless or a snowpal failed to place.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.LargeSnowball;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Tools;
using Constants = BrivoRo.Animo.Constants;

public class DefeatSnowpalQuest : QuestAsset<DefeatSnowpalQuestBehaviour>
{
    public GridObjectReferenceList<SnowPalObject> SelectedSnowpals = new GridObjectReferenceList<SnowPalObject>();
    /// <summary>
    /// The number of snowpals to fully defeat, not the number of hits.
    /// </summary>
    public int SnowpalsToDefeat = 3;
}

public class DefeatSnowpalQuestBehaviour : QuestBehaviour<DefeatSnowpalQuest>
{
    public int NumHit { get; private set; }
    
    public readonly List<SnowPalObject> ActualSnowpals = new List<SnowPalObject>();
    public readonly List<LargeSnowballObject> CreatedLargeSnowBalls = new List<LargeSnowballObject>();

    protected override float CalculateProgress()
    {
        // If MaxHits were 2, the default target of 3 would need 6 hits to reach 1.0.
        return NumHit / (QuestAsset.SnowpalsToDefeat * (float)SnowPalObject.MaxHits);
    }

    public override void OnInitialize()
    {
        base.OnInitialize();

        // Resolves the references against Grid, which the reset later fills with new copies.
        QuestAsset.SelectedSnowpals.GetObjects(Grid, ActualSnowpals);
    }

    public override void OnReset()
    {
        NumHit = 0;

        foreach (var snowpal in ActualSnowpals)
        {
            if (snowpal != null && !snowpal.WasDestroyedOrTransformed)
            {
                snowpal.DestroyImmediate();
            }
        }
        
        ActualSnowpals.Clear();
        using (PooledList<SnowPalObject>.Acquire(out var pooledList))
        {
            QuestAsset.SelectedSnowpals.GetObjects(Island.OriginalGrid, pooledList);
        
            foreach (var snowpal in pooledList)
            {
                // The copy keeps the variant and the inert flag of the authored snowpal.
                var actual = new SnowPalObject
                {
                    VariantId = snowpal.VariantId,
                    IsInert = snowpal.IsInert
                };
                
                // First place at the original transform; if that fails, fix overlaps at the
                // original cell and try again. Only snowpals that are placed are tracked.
                if (Grid.PlaceOnImmediate(actual, snowpal.Transform) || TryFixOverlaps(actual, snowpal.Cell) && Grid.PlaceOnImmediate(actual, snowpal.Transform))
                {
                    ActualSnowpals.Add(actual);
                }
            }
        }
        
        // The snowballs recorded in OnAfterStep are removed here so that they do not linger after
        // the snowpals are rebuilt.
        foreach (var snowball in CreatedLargeSnowBalls)
        {
            if (snowball != null && !snowball.WasDestroyedOrTransformed)
            {
                snowball.DestroyImmediate();
            }
        }
        
        CreatedLargeSnowBalls.Clear();
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress)
        {
            return;
        }
        
        CharacterBehaviour completeCharacter = null;
        using (PooledList<OnSnowPalHurtIntent>.Acquire(out var pooledList))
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

                // The list is shared across characters, so it is cleared for each one.
                pooledList.Clear();
                character.FindCausedIntents(grid, false, pooledList);

                if (pooledList.Count <= 0)
                {
                    continue;
                }
                // Every hurt intent counts as one hit, whichever snowpal it hit.
                NumHit += pooledList.Count;
                
                // Find the OnDestroyed intent that came from OnSnowPalHurt intents
                using (PooledList<OnDestroyedIntent>.Acquire(out var onDestroyedIntents))
                {
                    // Destroy and create intents are examined only when this character hurt
                    // something in this step.
                    var didSnowPalCauseDestroy = false;
                    character.FindCausedIntents(grid, false, onDestroyedIntents);
                    foreach (var it in onDestroyedIntents)
                    {
                        // Keeps only destroy intents whose source is non-null and has the SnowPal
                        // type id.
                        if (it is not { Source: { TypeId: Constants.TypeIds.SnowPal } })
                        {
                            continue;
                        }
                        didSnowPalCauseDestroy = true;
                        // If progress reaches 1 in a step with no snowpal destroyed,
                        // completeCharacter stays null.
                        completeCharacter = characterBehaviour;
                    }
                    
                    if (!didSnowPalCauseDestroy)
                    {
                        continue;
                    }
                    
                    // Find created large snowballs that came from OnDestroyed intents
                    using (PooledList<OnCreatedIntent>.Acquire(out var createdSnowballs))
                    {
                        character.FindCausedIntents(grid, false, createdSnowballs);
                        foreach (var it in createdSnowballs)
                        {
                            if (it is not { Source: { TypeId: Constants.TypeIds.LargeSnowball } })
                            {
                                continue;
                            }
                            // The cast relies on the LargeSnowball type id that was matched just
                            // above.
                            CreatedLargeSnowBalls.Add((LargeSnowballObject)it.Source);
                        }
                    }
                }
            }

            if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1f))
            {
                Complete(completeCharacter);
            }
        }
    }

    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false))
        {
            return true;
        }
        
        // A snowpal failed to place during reset.
        if (ActualSnowpals.Count < QuestAsset.SelectedSnowpals.List.Count)
        {
            return true;
        }
        
        return false;
    }
   
}
