/*
 * Coordinates two quests on one island that share a single Autonimo character: a forest-freeing
 * quest and a chopping quest. Initialize looks up both quest behaviours and caches the character.
 * If the character to unlock is already unlocked it removes the character from the level;
 * otherwise, if the forest quest is completed, it moves the character to the chop quest's free
 * position. AfterStep keeps both behaviours and the cached field pointing at the same live
 * character. Update sets manual locks so the two quests can't run together, and removes the
 * character once it is unlocked and no chop is in progress.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;

public class HarvestHillQuestController : QuestIslandController
{
    public ChopAutonimoQuest ChopAutonimoQuest;
    public FreeAutonimoInTheForestQuest FreeAutonimoInTheForestQuest;

    public CharacterAsset CharacterToUnlock;

    FreeAutonimoInTheForestQuestBehaviour _freeAutonimoInTheForestQuestBehaviour;
    ChopAutonimoQuestBehaviour _chopAutonimoQuestBehaviour;
    CharacterObject _actualAutonimo;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);
        
        _freeAutonimoInTheForestQuestBehaviour = GetQuestBehaviour(FreeAutonimoInTheForestQuest.QuestId) as FreeAutonimoInTheForestQuestBehaviour;
        _chopAutonimoQuestBehaviour = GetQuestBehaviour(ChopAutonimoQuest.QuestId) as ChopAutonimoQuestBehaviour;
        // The cached character starts as the forest quest's instance; AfterStep later reconciles
        // it with the chop quest's.
        _actualAutonimo = _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo;

        var freeAutonimoInTheForestQuestHasBeenCompleted = FreeAutonimoInTheForestQuest.HasBeenCompleted;

        // The unlocked check comes first, so its early return skips the repositioning below.
        if (CharacterToUnlock.IsUnlocked)
        {
            Level.Controller.RemoveObjectFromGridAndLevel(_actualAutonimo, true, false);
            return;
        }
        
        if (freeAutonimoInTheForestQuestHasBeenCompleted)
        {
            var xz = ChopAutonimoQuest.FreeAutonimoPos.ToAnimo().XZ;
            _actualAutonimo.TryMoveImmediate(xz);
        }
        
    }

    public override void AfterStep(Level level)
    {
        base.AfterStep(level);
        
        // There is nothing to reconcile while both behaviours still reference the cached
        // character.
        if(_actualAutonimo == _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo && _actualAutonimo ==  _chopAutonimoQuestBehaviour.ActualAutonimo)
            return;

        // The forest quest's character wins while it is still alive; otherwise the chop quest's
        // live character is copied across. If neither is alive, both behaviours and the cache are
        // left unchanged.
        if (_freeAutonimoInTheForestQuestBehaviour.ActualAutonimo is { WasDestroyedOrTransformed: false })
        {
            _chopAutonimoQuestBehaviour.ActualAutonimo = _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo;
            _actualAutonimo = _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo;
        }
        else if (_chopAutonimoQuestBehaviour.ActualAutonimo is { WasDestroyedOrTransformed: false})
        {
            _freeAutonimoInTheForestQuestBehaviour.ActualAutonimo = _chopAutonimoQuestBehaviour.ActualAutonimo;
            _actualAutonimo = _chopAutonimoQuestBehaviour.ActualAutonimo;
        }
    }

    void Update()
    {
        UpdateCharacterTransition(CharacterToUnlock, ChopAutonimoQuest, AutonimoGetter);
        var freeAutonimoInTheForestQuestHasBeenCompleted = FreeAutonimoInTheForestQuest.HasBeenCompleted;
        var isCharacterToUnlockUnlocked = CharacterToUnlock.IsUnlocked;
        // For example, completed=true and unlocked=false locks the forest quest whatever the chop
        // state is. The forest quest is also locked while the chop quest is in progress.
        var shouldManuallyLockFreeAutonimoInTheForestQuest = 
            (freeAutonimoInTheForestQuestHasBeenCompleted && !isCharacterToUnlockUnlocked)
            || (_chopAutonimoQuestBehaviour != null && _chopAutonimoQuestBehaviour.State == QuestStates.InProgress);
        
        FreeAutonimoInTheForestQuest.Options.UnlockCondition.ManuallyLocked = shouldManuallyLockFreeAutonimoInTheForestQuest;

        // The chop quest is locked only while the forest quest is in progress, so neither can
        // start while the other runs.
        var shouldManuallyLockChopAutonimoQuest = _freeAutonimoInTheForestQuestBehaviour != null && (
            _freeAutonimoInTheForestQuestBehaviour.State == QuestStates.InProgress);
        
        ChopAutonimoQuest.Options.UnlockCondition.ManuallyLocked = shouldManuallyLockChopAutonimoQuest;
        // This check repeats every frame; the removal runs whenever the chop behaviour's character
        // is still alive.
        if (isCharacterToUnlockUnlocked && _chopAutonimoQuestBehaviour != null &&
            _chopAutonimoQuestBehaviour.State != QuestStates.InProgress)
        {
            if (_chopAutonimoQuestBehaviour.ActualAutonimo is { WasDestroyedOrTransformed: false })
                Level.Controller.RemoveObjectFromGridAndLevel(_actualAutonimo, true, false);
        }
    }

    /// <summary>
    /// Passed to UpdateCharacterTransition; returns null for any behaviour that is not a chop
    /// behaviour.
    /// </summary>
    static CharacterObject AutonimoGetter(QuestBehaviour it) => (it as ChopAutonimoQuestBehaviour)?.ActualAutonimo;
}
