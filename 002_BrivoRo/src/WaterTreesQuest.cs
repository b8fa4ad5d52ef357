/*
 * Defines a quest asset that selects water guns and tree-like objects with a target watering count
 * (3 by default), and the behaviour that tracks it on the live grid. OnInitialize collects the
 * selected objects from the level grid; OnReset zeroes the count and replaces both groups with
 * fresh clones of the island's original objects. Each step, OnAfterStep adds one per tree or
 * sprout hit by a successful spray caused by a character, and completes the quest once the count
 * reaches the target. RequiresQuestReset asks for a reset when all characters are helpless or when
 * the tracked guns are short or all gone.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Objects.TreeSprout;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Tools;
using UnityEngine;

public class WaterTreesQuest : QuestAsset<WaterTreesQuestBehaviour>
{
    public GridObjectReferenceList<WaterGunObject> SelectedWaterGuns = new GridObjectReferenceList<WaterGunObject>();
    public GridObjectReferenceList<GridObject> SelectedTreeLikes = new GridObjectReferenceList<GridObject>();
    public int NumTreesToWater = 3;
}

public class WaterTreesQuestBehaviour : QuestBehaviour<WaterTreesQuest>
{
    public int NumWatered { get; set; }
    public readonly List<WaterGunObject> ActualWaterGuns = new List<WaterGunObject>();
    public readonly List<GridObject> ActualTreeLikes = new List<GridObject>();

    /// <summary>
    /// Float division: with the default target of 3, two waterings give about 0.67 and the third
    /// gives 1.
    /// </summary>
    protected override float CalculateProgress() {
        return NumWatered / (float)QuestAsset.NumTreesToWater;
    }

    public override void OnInitialize() {
        base.OnInitialize();

        QuestAsset.SelectedWaterGuns.GetObjects(Level.Grid, ActualWaterGuns);
        QuestAsset.SelectedTreeLikes.GetObjects(Level.Grid, ActualTreeLikes);
    }

    public override void OnReset() {
        NumWatered = 0;

        // First remove all actual tree likes
        foreach (GridObject gridObject in ActualTreeLikes) {
            // Only objects still present are destroyed; a tree-like that transformed leaves its
            // result on the grid.
            if (gridObject is {WasDestroyedOrTransformed: false}) {
                gridObject.DestroyImmediate();
            }
        }
        ActualTreeLikes.Clear();

        // Then reclone the original tree likes
        using PooledList<GridObject> list = PooledList<GridObject>.Acquire(out List<GridObject> originalTrees);
        QuestAsset.SelectedTreeLikes.GetObjects(Island.OriginalGrid, originalTrees);
        // Tree-likes may be of different object types, so each clone is built from its original's
        // own info instead of from a fixed type.
        foreach (GridObject originalTree in originalTrees) {
            // Clone the original trees
            GridObject clonedTree = originalTree.Info.CreateObject();
            // Keep original variant
            clonedTree.VariantId = originalTree.VariantId;

            // Direct placement comes first, then overlap clearing at the original cell and a
            // second attempt; clones that still fail are not tracked.
            if (Grid.PlaceOnImmediate(clonedTree, originalTree.Transform) ||
                TryFixOverlaps(clonedTree, originalTree.Cell) && Grid.PlaceOnImmediate(clonedTree, originalTree.Transform)) {
                ActualTreeLikes.Add(clonedTree);
            }
        }

        // First remove all actual water guns
        foreach (WaterGunObject waterGun in ActualWaterGuns) {
            if (waterGun is {WasDestroyedOrTransformed: false}) {
                waterGun.DestroyImmediate();
            }
        }
        ActualWaterGuns.Clear();

        // Then reclone the original objects
        using PooledList<WaterGunObject> list2 = PooledList<WaterGunObject>.Acquire(out List<WaterGunObject> originalGuns);
        QuestAsset.SelectedWaterGuns.GetObjects(Island.OriginalGrid, originalGuns);
        foreach (WaterGunObject originalGun in originalGuns) {

            WaterGunObject clonedGun = new WaterGunObject {
                VariantId = originalGun.VariantId
            };

            if (Grid.PlaceOnImmediate(clonedGun, originalGun.Transform) ||
                TryFixOverlaps(clonedGun, originalGun.Cell) &&
                Grid.PlaceOnImmediate(clonedGun, originalGun.Transform)) {
                ActualWaterGuns.Add(clonedGun);
            }
        }
    }

    public override void OnAfterStep() {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) {
            return;
        }

        using PooledList<SprayWaterIntent> list = PooledList<SprayWaterIntent>.Acquire(out List<SprayWaterIntent> intents);

        CharacterBehaviour characterBehaviour = null;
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

            // One spray can hit several objects, so one intent may add more than one; any tree or
            // sprout counts, whether or not it was selected, and each step's hits add to the
            // running total.
            foreach (SprayWaterIntent intent in intents) {
                if (!intent.DidSucceed) {
                    continue;
                }

                foreach (GridObject sprayedObject in intent.SprayedObjects) {
                    if (sprayedObject is not (TreeObject or TreeSproutObject)) {
                        continue;
                    }

                    NumWatered++;
                    characterBehaviour = behaviour;
                }
            }
        }

        if (Progress.IsGreaterThanOrApproxEqualTo(1f)) {
            Complete(characterBehaviour);
        }
    }

    public override bool RequiresQuestReset() {
        // If characters are helpless the quest can't be completed
        if (Characters.TrueForAll(it => it is not null && it.Character is { IsHelpless: true })) {
            return true;
        }

        // If any of the water guns are destroyed reset the quest
        // or if we are missing any water guns
        if (ActualWaterGuns.Count < QuestAsset.SelectedWaterGuns.List.Count ||
            ActualWaterGuns.TrueForAll(it => it is {WasDestroyedOrTransformed: true})) {
            // Reached when a placement failed during reset, leaving fewer guns than selected, or
            // when every tracked gun is destroyed or transformed; tree-likes are not checked here.
            return true;
        }

        // All objects are fine and we can still possible complete the quest
        return false;
    }
}
