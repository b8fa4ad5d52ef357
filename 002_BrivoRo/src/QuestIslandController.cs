/*
 * Base class for per-island quest logic driven by an IslandController. Initialize stores the
 * controller and initializes each quest behaviour with it and its level. BeforeStep and AfterStep
 * are empty hooks that subclasses override around each level step. UpdateCharacterTransition and
 * InitializedLockedAutonimo let subclasses swap a quest's autonimo for the character it unlocks,
 * or remove that autonimo.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;

public class QuestIslandController : MonoBehaviour
{
    public IslandController IslandController;
    /// <summary>
    /// Grid and Level both read through IslandController, so that field must be set, normally by
    /// Initialize, before they are used.
    /// </summary>
    public VoxelGrid Grid => Level.Grid;
    public Level Level => IslandController.Level;

    public virtual void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        IslandController = controller;

        foreach (var questBehaviour in questBehaviours)
        {
            questBehaviour.Initialize(controller, controller.Level);
        }
    }

    public QuestBehaviour GetQuestBehaviour(string id)
    {
        return IslandController.GetQuestBehaviour(id);
    }

    public virtual void BeforeStep(Level level)
    {
    }

    public virtual void AfterStep(Level level)
    {
    }

    /// <summary>
    /// Returns the object that stands for characterToUnlock this step, or null. The check order
    /// matters: an unlocked character needs nothing, and one already on the grid is returned as is.
    /// No swap happens while the level is not playing or while the unlock quest is missing or still
    /// in progress.
    /// </summary>
    protected CharacterObject UpdateCharacterTransition(CharacterAsset characterToUnlock, QuestAsset unlockQuest,
        Func<QuestBehaviour, CharacterObject> autonimoGetter)
    {
        if (characterToUnlock.IsUnlocked)
        {
            return null;
        }

        var characterOnGrid = Level.Grid.GetCharacter(characterToUnlock.Id);
        if (characterOnGrid != null)
        {
            return characterOnGrid;
        }

        if (!Level.IsPlaying)
        {
            return null;
        }

        var unlockQuestBehaviour = GetQuestBehaviour(unlockQuest.QuestId);
        if (unlockQuestBehaviour == null || unlockQuestBehaviour.State == QuestStates.InProgress)
        {
            return null;
        }

        var autonimo = autonimoGetter(unlockQuestBehaviour);

        var levelController = IslandController.Level.Controller;
        
        if (autonimo == null || autonimo.WasDestroyedOrTransformed)
        {
            return null;
        }

        // The autonimo's transform is read before the autonimo is removed, so the unlocked
        // character can be added in the same place.
        var transform = autonimo.Transform;

        var autonimoBehaviour = levelController.GetCharacterBehaviour(autonimo);

        if (autonimoBehaviour == null)
        {
            return null;
        }

        // DestroyOnDefeat is cleared before any Defeat call below.
        autonimoBehaviour.DestroyOnDefeat = false;
        
        // Only an autonimo in husk mode and not in defeat is swapped. Otherwise, if the quest is
        // completed and not in progress, an autonimo not yet in defeat is defeated, and the method
        // returns null.
        if (!autonimoBehaviour.IsInHuskMode || autonimoBehaviour.IsInDefeat)
        {
            if (unlockQuestBehaviour.State != QuestStates.InProgress && unlockQuest.HasBeenCompleted && !autonimoBehaviour.IsInDefeat)
            {
                autonimoBehaviour.Defeat();
            }
            
            return null;
        }
        
        // Removes the autonimo, then adds characterToUnlock at its former transform in husk mode.
        // A failed add returns null with the autonimo already gone.
        levelController.RemoveObjectFromGridAndLevel(autonimoBehaviour, true, false);

        var newBehaviour = levelController.TryAddCharacterToGridAndLevel(characterToUnlock.Id, transform, false);
        if (newBehaviour == null)
        {
            return null;
        }
        
        newBehaviour.IsInHuskMode = true;

        return newBehaviour.Character;
    }
    
    /// <summary>
    /// Acts only when the character is already unlocked and the unlock quest exists and is not in
    /// progress. In that case it removes that quest's autonimo from the grid and the level.
    /// </summary>
    protected void InitializedLockedAutonimo(CharacterAsset characterToUnlock, QuestAsset unlockQuest,
        Func<QuestBehaviour, CharacterObject> autonimoGetter)
    {
        if (!characterToUnlock.IsUnlocked)
        {
            return;
        }
        
        var unlockQuestBehaviour = GetQuestBehaviour(unlockQuest.QuestId);
        if (unlockQuestBehaviour == null || unlockQuestBehaviour.State == QuestStates.InProgress)
        {
            return;
        }

        var autonimo = autonimoGetter(unlockQuestBehaviour);

        var levelController = IslandController.Level.Controller;
        
        var autonimoBehaviour = levelController.GetCharacterBehaviour(autonimo);
        levelController.RemoveObjectFromGridAndLevel(autonimoBehaviour, true, false);
    }
}
