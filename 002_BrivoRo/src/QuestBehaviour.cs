/*
 * Runs one quest on an island level. Characters and Markers are parallel lists indexed like
 * QuestAsset.QuestMarkers: AddCharacter fills a marker's slot, and once every slot is filled
 * RestartQuest puts the quest in progress; until then it waits for a partner. Update rebinds
 * missing markers, derives Locked or Active from the unlock condition and the discovery phase, and
 * fails an in-progress quest when the subclass reports it impossible or a character falls asleep.
 * Complete and FailQuest notify the characters, empty the slots and return the quest to Active.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;
using UnityEngine;
using Random = UnityEngine.Random;

public abstract class QuestBehaviour : MonoBehaviour
{
    public List<QuestMarkerBehaviour> Markers = new List<QuestMarkerBehaviour>();

    public List<CharacterBehaviour> Characters = new List<CharacterBehaviour>();

    public IslandController IslandController;

    /// <summary>
    /// Set by AfterStep and cleared by Initialize, so the island is rebuilt on restart only after
    /// at least one step has run since initialization.
    /// </summary>
    bool _eligibleForReset;

    public bool FailedQuietly;

    public Level Level;
    public QuestResults Result;
    public QuestStates State;
    /// <summary>
    /// The frame on which a start was refused because RequiresQuestReset still held; null after a
    /// start that goes through.
    /// </summary>
    public int? NeedsIslandResetFrame;
    public QuestAsset QuestAsset { get; set; }

    public IslandAsset Island => IslandController.IslandAsset;

    public string QuestId => QuestAsset.QuestId;
    public QuestOptions Options => QuestAsset.Options;
    protected VoxelGrid Grid => Level.Grid;

    public float Progress
    {
        // Quests not in progress report zero, so subclasses compute progress only during an
        // attempt.
        get { return State != QuestStates.InProgress ? 0 : CalculateProgress(); }
    }

    public int MarkerCount => QuestAsset.QuestMarkers.List.Count;

    public void Initialize(IslandController islandController, Level level)
    {
        _eligibleForReset = false;
        Characters.Clear();
        // Sized to the marker count so AddCharacter can store each character by its marker index.
        Characters.SetSize(QuestAsset.QuestMarkers.List.Count);
        Markers.Clear();
        QuestAsset.QuestMarkers.GetBehaviours(level, Markers);
        foreach (var marker in Markers)
        {
            if (marker == null)
            {
                Debug.LogWarning($"Unset Marker on Quest", QuestAsset);
                continue;
            }

            // A marker already owned by another quest is skipped and keeps its first owner.
            if (marker.QuestBehaviour != null && marker.QuestBehaviour != this)
            {
                Debug.LogError($"QuestMarker assigned to 2 quests at a time", QuestAsset);
                continue;
            }

            marker.QuestBehaviour = this;
        }
        // Level and IslandController are assigned before OnInitialize, so subclass setup can use
        // Grid and Island.
        Level = level;
        IslandController = islandController;
        OnInitialize();
    }

    public virtual void Update()
    {
        Characters.SetSize(MarkerCount);
        Markers.SetSize(MarkerCount);
        // Markers missing at Initialize are looked up again every frame by instance id and claimed
        // once they exist.
        for (int i = 0; i < MarkerCount; i++)
        {
            var marker = Markers[i];
            var markerInstanceId = QuestAsset.QuestMarkers.List[i].InstanceId;
            if (marker == null)
            {
                marker = Level.Controller.GetObjectBehaviour(markerInstanceId, false) as QuestMarkerBehaviour;
                if (marker == null)
                    continue;

                var anotherQuest = marker.QuestBehaviour;
                if (anotherQuest != null && anotherQuest != this)
                {
                    Debug.LogError($"QuestMarker assigned to 2 quests at a time");
                    continue;
                }

                marker.QuestBehaviour = this;
                Markers[i] = marker;
            }
        }

        // Locking overrides every other state, including InProgress, and a quest leaves Locked
        // only for Active.
        if (!Options.UnlockCondition.IsMet(QuestAsset.QuestId) || IslandController.IsInDiscoveryPhase)
        {
            State = QuestStates.Locked;
        }
        else if (State == QuestStates.Locked)
        {
            State = QuestStates.Active;
        }

        if (State == QuestStates.InProgress)
        {
            // The | operator evaluates both sides, so RequiresQuestReset runs every frame even
            // when a sleeping character already forces the reset.
            bool needsReset = RequiresQuestReset()
                              | Characters.Exists(it => it != null && it.IsAsleep);

            // Fails quietly, so no animation or dialogue plays.
            if (needsReset)
                FailQuest(true);
        }

        // The cheat passes no responsible character, so the camera focuses on the character in the
        // first slot.
        if (CheatCodes.CompleteQuest && State == QuestStates.InProgress)
            Complete();
    }

    /// <summary>
    /// Marks the quest as failed.
    /// </summary>
    /// <param name="quietly">Never play animations or start dialogues.</param>
    public void FailQuest(bool quietly)
    {
        // Once Result is Failed, further calls do nothing until a restart or a completion sets
        // another result.
        if (Result == QuestResults.Failed)
            return;

        OnQuestFail();
        foreach (var character in Characters)
        {
            if (character != null)
                character.OnQuestFail();
        }

        // The slots are emptied and kept at marker count, so characters must be placed on the
        // markers again.
        Characters.Clear();
        Characters.SetSize(MarkerCount);
        FailedQuietly = quietly;
        Result = QuestResults.Failed;
        State = QuestStates.Active; // quest is available after fail
    }

    public void Unlock()
    {
        if (Options.UnlockCondition.ManuallyLocked)
        {
            Options.UnlockCondition.ClearManualLock(QuestAsset.QuestId);
        }
        Analytics.QuestUnlocked(QuestId);
    }

    public void Complete(CharacterBehaviour responsibleChar = null)
    {
        foreach (var character in Characters)
        {
            if(character != null)
                character.OnQuestComplete();
        }

        // Read before Characters is cleared below. When no character is passed, at least one
        // marker slot must exist.
        var focusedChar = responsibleChar != null ? responsibleChar : Characters[0];

        Result = QuestResults.Complete;
        Analytics.QuestCompeted(QuestId);
        // NOTE: Quests are guaranteed to unlock cosmetics
        // set this before OnComplete callback in case the quest depends on it
        CommonSaveData.SetQuestCompleted(QuestId, Characters, true);
        CommonSaveData.SetCosmeticUnlocked(Options.UnlockedCosmetic.CosmeticId, true);
        Characters.Clear();
        // Returns to Active so the quest can be attempted again.
        State = QuestStates.Active;
        if (focusedChar != null)
        {
            LevelEditor.Instance?.CameraController.Focus(focusedChar);
        }

        if (Options.CompletionDialogue && DialogueManager.Instance)
        {
            DialogueManager.Instance.TriggerDialogue(Options.CompletionDialogue);
        }

        OnComplete();
    }

    public void OnAnimoPickup(CharacterBehaviour charBehaviour, bool isUserSource)
    {
        // Picking up a character that is waiting on a marker frees its slot and takes it out of
        // the quest without failing anything.
        if (State == QuestStates.WaitingForPartner)
        {
            for (var i = 0; i < Characters.Count; i++)
            {
                if (Characters[i] == charBehaviour)
                    Characters[i] = null;
            }
            charBehaviour.RemoveFromQuest();
        }

        if (State != QuestStates.InProgress)
            return;

        // A pickup during an attempt fails the quest, quietly unless the user picked the character
        // up.
        FailQuest(!isUserSource);
    }

    private void RestartQuest()
    {
        // RestartIsland calls Initialize, which clears _eligibleForReset, so the island can't be
        // rebuilt again until another step has run.
        if (QuestAsset.ResetIslandOnRestart && _eligibleForReset)
        {
            RestartIsland();
            // Putting the characters back on the markers has restarted the quest already.
            if (State == QuestStates.InProgress)
                return;
        }

        // Setting Reset before a possible FailQuest below keeps an earlier Failed result from
        // blocking that call.
        Result = QuestResults.Reset;
        Analytics.QuestProgressReset(QuestId);
        NeedsIslandResetFrame = null;
        OnReset();
        if (RequiresQuestReset())
        {
            NeedsIslandResetFrame = Time.frameCount;
            Debug.LogWarning("Could not start quest as character is blocking placement of an item required for quest");
            FailQuest(true);
            return;
        }

        // The count is read before it is incremented. The first attempt sees 0 and gets
        // OnAttemptDialogue; later attempts get OnReattemptDialogue.
        bool isFirstAttempt = CommonSaveData.GetQuestAttempts(QuestId) == 0;
        CommonSaveData.IncrementQuestAttempts(QuestId);
        foreach (var character in Characters)
        {
            if (character != null)
                character.OnQuestStart();
        }

        State = QuestStates.InProgress;

        if (isFirstAttempt)
        {
            if (Options.OnAttemptDialogue)
            {
                DialogueManager.Instance.TriggerDialogue(Options.OnAttemptDialogue, true);
                return;
            }
        }
        else if (Options.OnReattemptDialogue)
        {
            DialogueManager.Instance.TriggerDialogue(Options.OnReattemptDialogue);
            return;
        }
    }

    private void RestartIsland()
    {
        // Restarting island will destroy current quest instance and create new ones
        // We cannot store the quest reference here (it should be obtained through Level and/or LevelController)
        using var _ = PooledList<int>.Acquire(out var currentCharacterIds);
        // Only character ids survive the rebuild, kept in slot order.
        foreach (var character in Characters)
        {
            if (character!=null)
                currentCharacterIds.Add(character.Character.CharacterId);
        }
        Characters.Clear();

        // A copy is used so the island's original grid stays unchanged for later restarts.
        var resetGrid = Island.OriginalGrid.Copy();
        using var charactersInGrid = resetGrid.Characters.GetPooledCopy();
        foreach (var character in charactersInGrid.List)
        {
            // Destroy unlocked characters so that the controller doesn't import (and override) levelcontroller save for them
            if (CommonSaveData.IsCharacterUnlocked(character.CharacterId)
                && !character.ForceHeuristicBehaviour)
                character.DestroyImmediate();
        }
        Level.SetGrid(resetGrid);

        // Re-resolves the markers in the new grid and resizes the empty slots.
        Initialize(IslandController, Level);

        // Add back over saved characters to the level
        // SetGrid resets Node.Controller
        for (int i = 0; i < currentCharacterIds.Count; i++)
        {
            if (i >= currentCharacterIds.Count)
                break;

            if (i >= Characters.Count)
                return;

            // The i-th saved id goes back on the i-th marker. Empty slots added no id, so later
            // characters move down past any gap.
            int currentCharacterId = currentCharacterIds[i];
            QuestMarkerBehaviour questMarker = Markers[i];
            Level.Controller.TryAddCharacterToGridAndLevel(currentCharacterId, questMarker.GridObject.Transform, true);
        }
    }
    public int AddCharacter(QuestMarkerBehaviour questMarker, CharacterBehaviour character)
    {
        // The slot index is the marker's position in the asset's marker list, which keeps
        // Characters aligned with Markers.
        var markerIndex = QuestAsset.QuestMarkers.IndexOf(questMarker.GridObject.InstanceId);
        Characters[markerIndex] = character;

        // With two markers, the first placement sets WaitingForPartner; the second fills the last
        // null slot and starts the attempt.
        if (Characters.TrueForAll(it => it != null))
        {
            RestartQuest();
        }
        else
        {
            State = QuestStates.WaitingForPartner;
        }

        return markerIndex;
    }

    public void AfterStep()
    {
        _eligibleForReset = true;
        OnAfterStep();
    }

    public void BeforeStep()
    {
        OnBeforeStep();
    }

    public virtual void OnBeforeStep() {}
    public virtual void OnAfterStep() {}
    public virtual void OnQuestFail() {}
    public virtual void OnComplete() {}
    public virtual void OnInitialize() {}

    public CharacterBehaviour GetCharacterAtMarkerIndex(int markerIndex) =>
        Characters.TryGetClass(markerIndex);

    public QuestMarkerBehaviour GetMarkerBehaviour(int markerIndex) =>
        Markers.TryGetClass(markerIndex);

    protected abstract float CalculateProgress();

    public abstract void OnReset();

    /// <summary>
    /// Checks if the current state of the island makes the quest impossible.
    ///
    /// This includes things like:
    ///  - solution requiring overlaps that are no longer valid
    ///  - solution requiring a specific object mandatorily to be present when it isn't
    /// </summary>
    public abstract bool RequiresQuestReset();

    /// <summary>
    /// Does whatever it takes to make sure the grid object fits in the desired cell.
    /// Overlappable objects will be destroyed.
    /// </summary>
    protected bool TryFixOverlaps(GridObject gridObject, Vec2Int cell)
    {
        // Objects are destroyed only when a direct placement is not possible.
        if (Grid.CanPlace(gridObject, cell))
            return true;

        // in case we are trying to place a non overlapping object in an occupied tile, fail without trying further
        if (Grid.GetObjectAt<CharacterObject>(cell) != null
            && !Grid.CanOverlap(gridObject.TypeId, TypeIds.Character))
            return false;

        // A pooled copy is iterated so that destroying objects can't change the collection being
        // looped over.
        using var objectsInCell = Grid.GetObjectsAt(cell).GetPooledCopy();
        foreach (var gridObjectToDestroy in objectsInCell.List)
        {
            // Only objects that can't overlap the placed object are removed; compatible ones stay.
            if (!Grid.CanOverlap(gridObjectToDestroy.TypeId, gridObject.TypeId))
            {
                gridObjectToDestroy.DestroyImmediate();
            }
        }

        return true;
    }
}
