/*
 * Drives an island where defeating snowpals unlocks a character. While the character is locked,
 * BeforeStep zeroes each snowpal's HitCount before every step. AfterStep manages the quest's
 * manual lock and, once the quest is completed and the character is absent, spawns it at a
 * leftover snowpal, a created large snowball, or a cell next to the first quest marker. Once the
 * character is unlocked, the first selected snowpal is removed from the level and its
 * original-grid entry gets PostUnlockVariantId.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Tools;
using UnityEngine;
using Numerics = BrivoRo.Animo.Numerics;
using Constants = BrivoRo.Animo.Constants;

public class SnowQuestIslandController : QuestIslandController
{
    public DefeatSnowpalQuest DefeatSnowpalQuest;
    public CharacterAsset CharacterToUnlock;
    public int PostUnlockVariantId;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);

        if (CharacterToUnlock.IsUnlocked)
        {
            // Removes the first selected snowpal from the live level by InstanceId, then sets its
            // entry in the island's original grid to PostUnlockVariantId.
            Level.Controller.TryRemoveObjectFromGridAndLevel(DefeatSnowpalQuest.SelectedSnowpals.List[0].InstanceId, true, false);
            DefeatSnowpalQuest.SelectedSnowpals.List[0].GetObject(IslandController.IslandAsset.OriginalGrid).VariantId = PostUnlockVariantId;
        }
    }
    
    public override void BeforeStep(Level level)
    {
        base.BeforeStep(level);

        if (CharacterToUnlock.IsUnlocked)
        {
            return;
        }
        
        // Skips the reset when the quest behaviour is missing or is not a
        // DefeatSnowpalQuestBehaviour.
        if (GetQuestBehaviour(DefeatSnowpalQuest.QuestId) is not DefeatSnowpalQuestBehaviour defeatSnowpalQuestBehaviour)
        {
            return;
        }

        foreach (var snowpal in defeatSnowpalQuestBehaviour.ActualSnowpals)
        {
            snowpal.HitCount = 0;
        }
    }

    public override void AfterStep(Level level)
    {
        base.AfterStep(level);

        // Branch order: unlocked clears the manual lock and keeps the variant set, and uncompleted
        // also clears it. Completed with the character already on the grid resets it. Only the
        // remaining case spawns the character.
        if (CharacterToUnlock.IsUnlocked)
        {
            DefeatSnowpalQuest.Options.UnlockCondition.ClearManualLock(DefeatSnowpalQuest.QuestId);
            DefeatSnowpalQuest.SelectedSnowpals.List[0].GetObject(IslandController.IslandAsset.OriginalGrid).VariantId = PostUnlockVariantId;
            return;
        }
        
        if (!DefeatSnowpalQuest.HasBeenCompleted)
        {
            DefeatSnowpalQuest.Options.UnlockCondition.ClearManualLock(DefeatSnowpalQuest.QuestId);
            return;
        }
        
        if (Grid.GetCharacter(CharacterToUnlock.Id) != null)
        {
            DefeatSnowpalQuest.Options.UnlockCondition.ResetManualLock(DefeatSnowpalQuest.QuestId);
            return;
        }

        var questBehaviour = GetQuestBehaviour(DefeatSnowpalQuest.QuestId) as DefeatSnowpalQuestBehaviour;
                    
        // The first choice of spawn spot is the first remaining snowpal that still exists.
        GridObject leftoverSnowpal = questBehaviour?.ActualSnowpals.FirstOrDefault();
        if (leftoverSnowpal == null || leftoverSnowpal.WasDestroyedOrTransformed)
        {
            // in this case, the leftover got pushed off, so have the animo spawn where the snowpals stood.

            leftoverSnowpal = questBehaviour?.CreatedLargeSnowBalls.FirstOrDefault();
        }

        GridTransform characterTransform;
        
        // With no snowpal or snowball left, the first position adjacent to the first marker for a
        // character-typed object is used. The pooled list is returned when this block ends.
        if (leftoverSnowpal == null || leftoverSnowpal.WasDestroyedOrTransformed)
        {
            using var scope = PooledList<Numerics.Vec2Int>.Acquire(out var reusableList);
            GridUtils.GetAdjacentPositionsForObject(Level.Grid, questBehaviour.Markers[0].GridObject.Position, 1, Constants.TypeIds.Character, reusableList);

            // With no free cell, nothing spawns this step. The character is still absent, so the
            // next AfterStep tries again.
            if (reusableList.Count == 0)
            {
                return;
            }

            characterTransform = reusableList[0].ToSurfaceTransform(Grid);
            
            DefeatSnowpalQuest.SelectedSnowpals.List[0].GetObject(IslandController.IslandAsset.OriginalGrid).VariantId = PostUnlockVariantId;
        }
        else
        {
            // The leftover is destroyed first, and its transform is then reused for the character.
            leftoverSnowpal.DestroyImmediate();
            characterTransform = leftoverSnowpal.Transform;
        }
        
        Level.Controller.TryAddCharacterToGridAndLevel(CharacterToUnlock.Id, characterTransform, false);
    }
}
