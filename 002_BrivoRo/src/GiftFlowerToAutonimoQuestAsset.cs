using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Objects.WiltedFlower;
using BrivoRo.Animo.Tools;
using UnityEngine.Scripting;

/// <summary>
/// This is a quest where the player must gift a flower to an Autonimo.
/// </summary>
[Preserve]
public class GiftFlowerToAutonimoQuest : QuestAsset<GiftFlowerToAutonimoQuestBehaviour>
{
    #region Serialized Fields

    // Don't verbalize this as part of the goal,
    // because we don't know for 100% sure where it'll be located.
    public GridObjectReferenceList<WiltedFlowerObject> SelectedWiltedFlowers = new();
    
    // Don't verbalize this as part of the goal,
    // because it doesn't make sense.
    public GridObjectReferenceList<WaterGunObject> SelectedWaterGuns = new();
    public GridObjectReference<CharacterObject> SelectedAutonimo;
    
    #endregion
}

/// <summary>
/// Data class that accumulates information about the Gift Flower to Autonimo quest for the current episode.
/// </summary>
public class GiftFlowerToAutonimoQuestBehaviour : QuestBehaviour<GiftFlowerToAutonimoQuest>
{
    #region Public Properties & Fields
    
    public CharacterObject ActualAutonimo { get; private set; }

    #endregion

    #region QuestBehaviour Methods

    /// <inheritdoc />
    protected override float CalculateProgress()
    {
        // An empty character list, or a null first slot, counts as no progress instead of
        // throwing.
        if (Characters.Count == 0)
            return 0f;

        var mainCharacter = Characters[0];
        if (mainCharacter == null)
            return 0f;

        // Progress tops out at 0.5 while the first character holds a flower; the other half only
        // comes when OnAfterStep sees the gift land and completes the quest.
        return mainCharacter.Character.HeldObject is FlowerObject ? 0.5f : 0f;
    }
    
    
    /// <inheritdoc />
    public override void OnInitialize()
    {
        base.OnInitialize();
        QuestAsset.SelectedWiltedFlowers.GetObjects(Grid, ActualWiltedFlowers);
        QuestAsset.SelectedWaterGuns.GetObjects(Grid, ActualWaterGuns);
        ActualAutonimo = QuestAsset.SelectedAutonimo.GetObject(Grid);
    }

    public override void OnComplete()
    {
        base.OnComplete();

        // After the quest is completed and our goal is met, we defeat the Autonimo.
        Level.Controller.GetCharacterBehaviour(ActualAutonimo)?.Defeat();
    }

    /// <inheritdoc />
    public override void OnReset()
    {
        // A wilted flower that was already transformed (for example, watered into something else)
        // leaves its successor on the grid, so that object is destroyed in its place. This keeps
        // the rebuilt layout from holding two objects for one selection.
        foreach (var flower in ActualWiltedFlowers)
        {
            if(flower != null && flower.WasDestroyedOrTransformed)
            {
                if (flower.TransformedInto is {WasDestroyedOrTransformed: false})
                    flower.TransformedInto.DestroyImmediate();
            }
            else if(flower != null && !flower.WasDestroyedOrTransformed)
                flower.DestroyImmediate();
        }
        
        ActualWiltedFlowers.Clear();
        
        using ( PooledList<WiltedFlowerObject>.Acquire(out var flowers))
        {
            // The copies are built from Island.OriginalGrid, not the live grid, so each reset
            // starts from the authored layout whatever the last attempt changed.
            QuestAsset.SelectedWiltedFlowers.GetObjects(Island.OriginalGrid, flowers);
            foreach (var origFlower in flowers)
            {
                var flower = new WiltedFlowerObject
                {
                    VariantId = origFlower.VariantId
                };

                // If the original spot is blocked, TryFixOverlaps clears it and placement is tried
                // once more. A flower that still can't be placed is left out of
                // ActualWiltedFlowers rather than kept half-placed.
                if (Grid.PlaceOnImmediate(flower, origFlower.Transform) || 
                    TryFixOverlaps(flower, origFlower.Cell) && 
                    Grid.PlaceOnImmediate(flower, origFlower.Transform))
                    ActualWiltedFlowers.Add(flower);
            }
            
            foreach (var waterGun in ActualWaterGuns)
            {
                if (waterGun!=null && !waterGun.WasDestroyedOrTransformed)
                    waterGun.DestroyImmediate();
            }
            
            ActualWaterGuns.Clear();
        
            using ( PooledList<WaterGunObject>.Acquire(out var waterGuns))
            {
                QuestAsset.SelectedWaterGuns.GetObjects(Island.OriginalGrid, waterGuns);
                foreach (var origWaterGun in waterGuns)
                {
                    var waterGun = new WaterGunObject
                    {
                        VariantId = origWaterGun.VariantId
                    };

                    if (Grid.PlaceOnImmediate(waterGun, origWaterGun.Transform) || 
                        TryFixOverlaps(waterGun, origWaterGun.Cell) && 
                        Grid.PlaceOnImmediate(waterGun, origWaterGun.Transform))
                        ActualWaterGuns.Add(waterGun);
                }
            }

            // The old Autonimo is destroyed before the copy is placed, so the copy doesn't overlap
            // its own predecessor on the same cell.
            if (ActualAutonimo is { WasDestroyedOrTransformed: false })
                ActualAutonimo.DestroyImmediate();
            ActualAutonimo = null;
            
            var origAutonimo = QuestAsset.SelectedAutonimo.GetObject(Island.OriginalGrid);
            // Only CharacterId, VariantId and the heuristic settings carry over to the new
            // character. Any other runtime state from the last attempt is dropped.
            var autonimo = new CharacterObject(origAutonimo.CharacterId, origAutonimo.VariantId)
            {
                ForceHeuristicBehaviour = origAutonimo.ForceHeuristicBehaviour,
                HeuristicBehaviour = origAutonimo.HeuristicBehaviour
            };

            if (Grid.PlaceOnImmediate(autonimo, origAutonimo.Transform) || 
                TryFixOverlaps(autonimo, origAutonimo.Cell) && 
                Grid.PlaceOnImmediate(autonimo, origAutonimo.Transform))
                ActualAutonimo = autonimo;
        }
    }

    /// <inheritdoc />
    public override void OnAfterStep()
    {
        base.OnAfterStep();
        
        // We are done, so stop processing.
        if (State != QuestStates.InProgress)
            return;
        
        // This stays null, so Complete is always called without a credited character.
        CharacterBehaviour mainCharacter = null;

        // We're trying to check if any character caused a successful GiftIntent that has the correct Autonimo
        // as the receiver AND a flower as the gift.

        // We iterate over a copy so we can wait until after we finish to send out state change events.
        bool achievedMainGoal = false;

        // A successful gift counts only if its result is ReceiverHadTarget or ReceiverTookGift,
        // the gift is a flower, and the receiver is this exact Autonimo instance. A rebuilt
        // Autonimo is a different object, so a gift to the one it replaced does not count.
        foreach (var character in Characters.ToList())
        {
            if (character == null)
                continue;

            var characterObj = character.Character;
            if(characterObj.Grid == null)
                continue;
            
            var grid = characterObj.Grid;
            var giftIntent = characterObj.FindCausedIntent<GiftIntent>(grid);
            if (giftIntent is {DidSucceed: true, Result: GiftIntent.Results.Exchange or GiftIntent.Results.Give} &&
                giftIntent.Source is { TypeId: TypeIds.Flower} && 
                ReferenceEquals(giftIntent.Receiver, ActualAutonimo))
            {
                achievedMainGoal = true;
                break;
            }
        }

        // We wait until the end to send out state change events so that collections like
        // characterObjects aren't modified in the middle of iteration.
        if (achievedMainGoal)
            Complete(mainCharacter);
    }

    /// <inheritdoc />
    public override bool RequiresQuestReset()
    {
        // TrueForAll returns true on an empty list, so having no characters also asks for a reset.
        if (Characters.TrueForAll(it => it?.Character is { IsHelpless: true })) return true;
        // Reset when the Autonimo is gone, replaced or helpless, because the gift can no longer be
        // given.
        if (ActualAutonimo is null or{ WasDestroyedOrTransformed: true } or {IsHelpless : true}) return true;
        return false;
    }

    #endregion

    #region Episode State Fields

    public readonly List<WiltedFlowerObject> ActualWiltedFlowers = new();
    public readonly List<WaterGunObject> ActualWaterGuns = new();

    #endregion
}
