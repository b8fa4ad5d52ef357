/*
 * Tracks a planting quest on the live grid by counting successful plant intents, caused by
 * characters, whose source is one of the tracked seeds. The quest completes when that count
 * reaches the asset's target. OnInitialize fills the tracked seed list from the grid, OnReset
 * rebuilds it from clones of the island's original grid, and OnAfterStep reads it each step.
 * RequiresQuestReset asks for a reset when every character is helpless or when fewer seeds are
 * tracked than were selected, which happens when a clone could not be placed.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Tools;
using Object = UnityEngine.Object;

public class PlantAnyFlowerSeedsQuestBehaviour : QuestBehaviour<PlantAnyFlowerSeedsQuest>
{
    /// <summary>
    /// A plant intent's source only counts if this list contains it, so it must hold the seed
    /// objects actually on the live grid.
    /// </summary>
    public readonly List<FlowerSeedObject> ActualFlowerSeeds = new();
    public int NumPlanted { get; private set; }

    /// <summary>
    /// The float cast avoids integer division: 2 planted out of 4 gives 0.5 rather than 0.
    /// </summary>
    protected override float CalculateProgress() {
        return NumPlanted / (float)QuestAsset.NumFlowerSeedsToPlant;
    }

    public override void OnInitialize() {
        base.OnInitialize();
        QuestAsset.SelectedFlowerSeeds.GetObjects(Grid, ActualFlowerSeeds);
    }

    public override void OnReset() {
        NumPlanted = 0;

        // First remove all actual flower seeds
        foreach (FlowerSeedObject flowerSeed in ActualFlowerSeeds) {
            // A seed that was planted or otherwise transformed is no longer on the grid, so the
            // object it became is removed instead, if that still exists.
            if (flowerSeed is {WasDestroyedOrTransformed: true}) {
                if (flowerSeed.TransformedInto is {WasDestroyedOrTransformed: false} transformedInto) {
                    transformedInto.DestroyImmediate();
                }
            } else if (flowerSeed is {WasDestroyedOrTransformed: false}) {
                flowerSeed.DestroyImmediate();
            }
        }
        ActualFlowerSeeds.Clear();

        // Then reclone the original objects
        using PooledList<FlowerSeedObject> list = PooledList<FlowerSeedObject>.Acquire(out List<FlowerSeedObject> flowerSeedObjects);
        QuestAsset.SelectedFlowerSeeds.GetObjects(Island.OriginalGrid, flowerSeedObjects);
        foreach (FlowerSeedObject flowerSeedObject in flowerSeedObjects) {

            FlowerSeedObject clonedFlowerSeed = new FlowerSeedObject {
                VariantId = flowerSeedObject.VariantId
            };

            // Placement is tried at the original transform first; only if that fails are overlaps
            // cleared at the original cell and placement retried. A seed that still cannot be
            // placed is left out of the list.
            if (Grid.PlaceOnImmediate(clonedFlowerSeed, flowerSeedObject.Transform) ||
                TryFixOverlaps(clonedFlowerSeed, flowerSeedObject.Cell) &&
                Grid.PlaceOnImmediate(clonedFlowerSeed, flowerSeedObject.Transform)) {
                ActualFlowerSeeds.Add(clonedFlowerSeed);
            }
        }
    }

    public override void OnAfterStep() {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) {
            return;
        }

        CharacterBehaviour completedBehaviour = null;
        using PooledList<PlantIntent> list = PooledList<PlantIntent>.Acquire(out List<PlantIntent> intents);
        // NumPlanted keeps growing across steps until the next reset; each successful plant intent
        // with a tracked seed source adds one, and the last such character gets the completion
        // credit.
        foreach (CharacterBehaviour behaviour in Characters) {
            if (behaviour == null) {
                continue;
            }

            CharacterObject character = behaviour.Character;
            if (character.Grid == null) {
                continue;
            }

            VoxelGrid grid = character.Grid;

            intents.Clear();
            character.FindCausedIntents(grid, false, intents);

            foreach (PlantIntent plantIntent in intents) {
                if (plantIntent is not {DidSucceed: true}) {
                    continue;
                }

                FlowerSeedObject flowerSeedObject = plantIntent.Source as FlowerSeedObject;
                if (flowerSeedObject == null || !ActualFlowerSeeds.Contains(flowerSeedObject)) {
                    continue;
                }

                NumPlanted++;
                completedBehaviour = behaviour;
            }
        }

        if (Progress.IsGreaterThanOrApproxEqualTo(1f)) {
            Complete(completedBehaviour);
        }
    }

    public override bool RequiresQuestReset() {
        // If characters are helpless the quest can't be completed
        if (Characters.TrueForAll(it => it is not null && it.Character is { IsHelpless: true })) {
            return true;
        }

        // If we are missing any objects reset the quest
        if (ActualFlowerSeeds.Count < QuestAsset.SelectedFlowerSeeds.List.Count) {
            return true;
        }

        // All objects are fine and we can still possible complete the quest
        return false;
    }
}
