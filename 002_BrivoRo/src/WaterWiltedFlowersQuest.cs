/*
 * Defines a quest asset that selects wilted flowers and water guns, and the behaviour that tracks
 * them on the live grid. Progress is not counted per step but derived from the tracked wilted
 * flowers, as the share that have transformed into a flower-type object. OnAfterStep only checks
 * that share and completes the quest without crediting a character. OnReset swaps both groups for
 * clones of the island's original objects, and RequiresQuestReset asks for a reset when characters
 * are helpless, a wilted flower is missing or gone without a surviving result, or the guns are
 * short or all gone.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Objects.WiltedFlower;
using BrivoRo.Animo.Tools;
using UnityEngine;

public class WaterWiltedFlowersQuest : QuestAsset<WaterWiltedFlowersQuestBehaviour>
{
    public GridObjectReferenceList<WiltedFlowerObject> SelectedWiltedFlowers =
        new GridObjectReferenceList<WiltedFlowerObject>();
    public GridObjectReferenceList<WaterGunObject> SelectedWaterGuns = new GridObjectReferenceList<WaterGunObject>();
}

public class WaterWiltedFlowersQuestBehaviour : QuestBehaviour<WaterWiltedFlowersQuest>
{
    /// <summary>
    /// The target is every selected wilted flower, so all of them must turn into flowers.
    /// </summary>
    public int NumberToWater => QuestAsset.SelectedWiltedFlowers.List.Count;
    /// <summary>
    /// A wilted flower counts only once its TransformedInto exists and has the flower type id;
    /// transforming into anything else does not count.
    /// </summary>
    public int NumNonWiltedFlowers => ActualWiltedFlowers.CountNonAlloc(it => {
        GridObject transformedInto = it.TransformedInto;
        return transformedInto != null && transformedInto.TypeId == TypeIds.Flower;
    });

    public readonly List<WiltedFlowerObject> ActualWiltedFlowers = new List<WiltedFlowerObject>();
    public readonly List<WaterGunObject> ActualWaterGuns = new List<WaterGunObject>();

    /// <summary>
    /// For example, 3 of 4 selected flowers turned into flowers gives 0.75, and all 4 gives 1.
    /// </summary>
    protected override float CalculateProgress() {
        return NumNonWiltedFlowers / (float) NumberToWater;
    }

    public override void OnInitialize() {
        base.OnInitialize();

        QuestAsset.SelectedWiltedFlowers.GetObjects(Level.Grid, ActualWiltedFlowers);
        QuestAsset.SelectedWaterGuns.GetObjects(Level.Grid, ActualWaterGuns);
    }

    /// <summary>
    /// No counter needs clearing here because progress is recomputed from the tracked objects.
    /// </summary>
    public override void OnReset() {
        // First remove all actual wilted flowers
        foreach (WiltedFlowerObject wiltedFlower in ActualWiltedFlowers) {
            // A flower that already transformed is replaced on the grid by its result, so that
            // result is removed instead if it still exists.
            if (wiltedFlower is {WasDestroyedOrTransformed: true}) {
                if (wiltedFlower.TransformedInto is {WasDestroyedOrTransformed: false} transformedInto) {
                    transformedInto.DestroyImmediate();
                }
            } else if (wiltedFlower is {WasDestroyedOrTransformed: false}) {
                wiltedFlower.DestroyImmediate();
            }
        }
        ActualWiltedFlowers.Clear();

        // Then reclone the original wilted flowers
        using PooledList<WiltedFlowerObject> list = PooledList<WiltedFlowerObject>.Acquire(out List<WiltedFlowerObject> wiltedFlowers);
        QuestAsset.SelectedWiltedFlowers.GetObjects(Island.OriginalGrid, wiltedFlowers);
        foreach (WiltedFlowerObject wiltedFlowerObject in wiltedFlowers) {
            WiltedFlowerObject clonedWiltedFlower = new WiltedFlowerObject {
                VariantId = wiltedFlowerObject.VariantId
            };

            // Same placement fallback as the guns below; a clone that cannot be placed leaves the
            // list short, which RequiresQuestReset detects.
            if (Grid.PlaceOnImmediate(clonedWiltedFlower, wiltedFlowerObject.Transform) ||
                TryFixOverlaps(clonedWiltedFlower, wiltedFlowerObject.Cell) &&
                Grid.PlaceOnImmediate(clonedWiltedFlower, wiltedFlowerObject.Transform)) {
                ActualWiltedFlowers.Add(clonedWiltedFlower);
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

        if (Progress.IsGreaterThanOrApproxEqualTo(1f)) {
            // No character is credited, because progress comes from object state rather than from
            // intents.
            Complete(null);
        }
    }

    public override bool RequiresQuestReset() {
        // If characters are helpless the quest can't be completed
        if (Characters.TrueForAll(it => it is not null && it.Character is { IsHelpless: true })) {
            return true;
        }

        // If any of the wilted flowers was destroyed without turning into something that still exists things have gone wrong
        // If we don't have all wilted flowers things have gone wrong
        if (ActualWiltedFlowers.Count < NumberToWater ||
            !ActualWiltedFlowers.TrueForAll(it => it is {WasDestroyedOrTransformed: false}
                                              or {TransformedInto: {WasDestroyedOrTransformed: false}})) {
            // Reached when a clone failed to place, or when a tracked flower was destroyed
            // outright instead of becoming something that still exists.
            return true;
        }

        // If any of the water guns are destroyed reset the quest
        // or if we are missing any water guns
        if (ActualWaterGuns.Count < QuestAsset.SelectedWaterGuns.List.Count ||
            ActualWaterGuns.TrueForAll(it => it is {WasDestroyedOrTransformed: true})) {
            return true;
        }

        // All objects are fine and we can still possible complete the quest
        return false;
    }
}
