/*
 * Base for tutorial chapters: it keeps the TutorialQuestController passed to Initialize and offers
 * awaitable steps that poll shared game singletons each frame until a condition holds. The steps
 * cover dialogue, character position, quest state, cloud setup and level loading, reward checks,
 * training accuracy and quest reattempts. Every loop yields through YieldAndLogPhase, which
 * forwards to Tutorial, so Initialize must run before any step. Subclasses chain these steps and
 * can observe accuracy through OnAccuracyUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using CharacterObject = BrivoRo.Animo.Objects.Character.CharacterObject;

public abstract class TutorialChapter
{
    public TutorialQuestController Tutorial { get; private set; }
    
    protected DialogueManager DialogueManager => DialogueManager.Instance;
    protected LevelEditor LevelEditor => LevelEditor.Instance;
    protected LevelManager LevelManager => LevelEditor.LevelManager;
    protected TrainingCloud TrainingCloud => LevelManager.TrainingCloud;
    protected Level IslandLevel => LevelManager.Overworld.Level;
    /// <summary>
    /// Always cloud index 0, matching the session lookups on cloud 0 below.
    /// </summary>
    protected CloudLevel CloudLevel => LevelManager.TrainingCloud.CloudLevels[0];
    
    protected AnimoDatabase Database => AnimoSystem.Database;
    
    /// <summary>
    /// Integer halving, so a 15-wide grid gives centre 7.
    /// </summary>
    protected Vec2Int CloudLevelCentre => CloudLevel.Grid.Size / 2;
    
    public CharacterAsset IntroCharacter => Tutorial.IntroCharacter;

    public virtual void Initialize(TutorialQuestController tutorial)
    {
        Tutorial = tutorial;
    }

    /// <summary>
    /// Shows the highlight on the target cell, polls until the character is on the grid at the same
    /// X/Z (height ignored), then hides the highlight.
    /// </summary>
    public async Task HighlightAndWaitForCharacterPositionAsync(CharacterObject introChar, Vec3Int startPosition)
    {
        var startingPosition = IslandLevel.View.GridToWorldPosition(startPosition);
        Tutorial.PositionHighlight.transform.position = startingPosition;
        Tutorial.PositionHighlight.SetActive(true);

        while (!introChar.IsOnGrid || introChar.Position.WithY(0) != startPosition.WithY(0))
        {
            await YieldAndLogPhase("HighlightAndWaitForCharacterPositionAsync");
        }
                
        Tutorial.PositionHighlight.SetActive(false);
    }

    /// <summary>
    /// Also hides the position highlight once the quest is in progress.
    /// </summary>
    public async Task WaitForQuestStartAsync(QuestBehaviour quest)
    {
        while (quest.State != QuestStates.InProgress)
        {
            await YieldAndLogPhase("WaitForQuestStartAsync");
        }
        
        Tutorial.PositionHighlight.SetActive(false);
    }

    public async Task WaitForDialogueActionAsync(PhraseActions actionTrigger)
    {
        while (true)
        {
            // If the action is not queued at all, the wait ends with an error log instead of
            // polling forever.
            if (!DialogueManager.IsActionEnqueued(actionTrigger))
            {
                Debug.LogError("Waiting for Non-existent action");
                break;
            }
            if (DialogueManager.CurrentPhrase.Action == actionTrigger)
            {
                break;
            }
            await YieldAndLogPhase("WaitForDialogueActionAsync");
        }
    }

    /// <summary>
    /// Triggers first, then waits until the dialogue is no longer queued.
    /// </summary>
    public Task TriggerAndWaitForDialogueEndAsync(Dialogue dialogue)
    {
        DialogueManager.TriggerDialogue(dialogue);
        return WaitForDialogueEndAsync(dialogue);
    }
    
    public async Task WaitForDialogueEndAsync(Dialogue dialogue)
    {
        while (DialogueManager.IsDialogueEnqueued(dialogue))
        {
            await YieldAndLogPhase("WaitForDialogueEndAsync");
        }
    }

    /// <summary>
    /// Calls function for each cell of a length×length square centred on the grid. Example: size 16
    /// gives centre 8; with length 7 the offset is 3, so cells 5..11 on both axes. For even lengths
    /// the offset rounds down, so length 4 covers centre−1..centre+2.
    /// </summary>
    public void IterateOnGrid(VoxelGrid grid, int length, Action<VoxelGrid, Vec2Int> function)
    {
        var gridCentre = grid.Size / 2;
        var offset = (length - 1) / 2;
        var origin = gridCentre - new Vec2Int(offset, offset);
        for (var x = 0; x < length; x++)
        {
            for (var z = 0; z < length; z++)
            {
                var gridPosition = origin + new Vec2Int(x, z);
                function(grid, gridPosition);
            }
        }
    }

    /// <summary>
    /// Unlocks the quest, moves the character at once to the X/Z start cell, reopens the overworld
    /// and waits for the mode switch.
    /// </summary>
    protected async Task GoToIslandAsync(QuestBehaviour questBehaviour, CharacterBehaviour islandChar, Vec2Int startPosition)
    {
        questBehaviour.Unlock();
        islandChar.Character.TryMoveImmediate(startPosition);
        LevelManager.ReopenOverworld();
        while (LevelManager.Mode != LevelManagerModes.Overworld)
        {
            await YieldAndLogPhase("GoToIsland");
        }
    }

    /// <summary>
    /// Parses a level from JSON and removes every character except the intro character. It adds the
    /// intro character at the grid centre if it was absent, then installs the grid as the cloud's
    /// saved grid and resets the cloud.
    /// </summary>
    protected void LoadLevel(TextAsset prebuiltLevel)
    {
        var data = AnimoSerializer.FromJson<LevelData>(prebuiltLevel.text);
        var grid = data.SavedGrid;
        var found = false;
        // ToList takes a snapshot so characters can be removed from the grid while looping.
        foreach (var gridObject in grid.Characters.ToList())
        {
            if (gridObject.CharacterId == Tutorial.IntroCharacter.Id)
            {
                found = true;
                continue;
            }
            grid.RemoveFromGridImmediate(gridObject);
        }

        if (!found)
        {
            var centre = grid.Size / 2;
            var character = new CharacterObject(IntroCharacter.Id, IntroCharacter.HuskId);
            character.TryAddToGridImmediate(grid, centre, true);
            if (character is null)
            {
                throw new Exception("Could not spawn a character required for tutorial");
            }
        }
        
        CloudLevel.LevelData.SavedGrid = grid;
        CloudLevel.PerformReset();
    }

    /// <summary>
    /// Counts step changes seen from frame to frame, so several steps taken between two polls count
    /// as one. The wait ends when the count exceeds maxSteps (with 5, on the sixth change). The
    /// first failure plays resetDialogue once and restarts the count at zero.
    /// </summary>
    protected async Task InteractQuestFirstAttemptAsync(int maxSteps, Level level, QuestBehaviour quest, Dialogue resetDialogue)
    {
        var numSteps = 0;
        quest.Unlock();
        var hasTriggeredReset = false;
        var currentStepCount = level.StepCount;
        while (true)
        {
            if (!hasTriggeredReset && quest.Result == QuestResults.Failed)
            {
                hasTriggeredReset = true;
                await TriggerAndWaitForDialogueEndAsync(resetDialogue);
                numSteps = 0;
            }

            if (level.StepCount != currentStepCount)
            {
                numSteps++;
                currentStepCount = level.StepCount;
            }

            if (numSteps > maxSteps)
            {
                break;
            }
            
            await YieldAndLogPhase("WaitForFirstAttemptTimeout");
        }
    }

    /// <summary>
    /// Replaces the cloud's saved grid with a flat grid of the prefab cloud size and raises a
    /// centred platform to height 1. It places the character at the centre and gives the live level
    /// a copy of the grid. It then stores the level data in the database, opens cloud 0 and waits
    /// for the mode switch.
    /// </summary>
    protected async Task SetUpCloudAsync(CharacterAsset characterAsset, int platformSize)
    {
        var cloudSize = PrefabLibrary.Instance.CloudLevelSize.ToAnimo().XZ;
        var levelData = CloudLevel.LevelData;
        
        levelData.SavedGrid = VoxelGrid.CreateFlat(cloudSize);
        var savedGrid = levelData.SavedGrid;
        IterateOnGrid(savedGrid, platformSize, (grid, position) => grid.TrySetFloorHeightImmediateAt(position, 1));

        var gridCentre = cloudSize / 2;
        
        var introCharacter = new CharacterObject(characterAsset.Id, characterAsset.HuskId);
        introCharacter.TryAddToGridImmediate(savedGrid, gridCentre, true);
        CloudLevel.Level.SetGrid(levelData.SavedGrid.Copy());
        if (introCharacter is null)
        {
            throw new Exception("Could not spawn a character required for tutorial");
        }
        
        AnimoSystem.Database.Levels.Update(levelData);
        
        LevelManager.OpenCloud(0);
        while (LevelManager.Mode != LevelManagerModes.TrainingCloud)
        {
            await YieldAndLogPhase("SetUpCloud");
        }
    }

    /// <summary>
    /// No-op hook, called once for each new checkpoint with the accuracy computed there.
    /// </summary>
    protected virtual void OnAccuracyUpdate(float accuracy)
    {

    }

    /// <summary>
    /// Waits for training to start, then handles each newly selected checkpoint newer than the
    /// session start. Accuracy is collect-reward occurrences divided by episodes, then by
    /// crystalsPlaced: 40 collections over 5 episodes with 10 crystals gives 0.8. The loop exits
    /// when accuracy exceeds the target after minCheckpoints, when maxCheckpoints is reached, or
    /// when training stops. It then stops the cloud and plays the achieved dialogue.
    /// </summary>
    protected async Task WaitForCheckpointAccuracyAsync(Dialogue trainingDialogue, int characterId, int crystalsPlaced, float targetAccuracy, List<AccuracyGatedDialogue> accuracyGatedDialogues, Dialogue accuracyAchievedDialogue, int? minCheckpoints = null, int? maxCheckpoints = null)
    {
        var session = TrainingSessionManager.Instance.GetSessionOnCloud(0);
        Tutorial.State.AreTrainingSettingsEnabled = false;
        await TriggerAndWaitForDialogueEndAsync(trainingDialogue);
        while (session.State == TrainingSession.States.Stopped)
        {
            await YieldAndLogPhase("WaitForTrainingStart");
        }
        LevelEditor.GridSelection.SelectCharacter(characterId);
        var startTime = session.Timestamp;
        var cpCount = 0;
        var lastTimestamp = 0L;
        var charData = Database.Agents.Get(characterId);
        // The collect reward's slot index is looked up once and used to read its occurrence count
        // from every checkpoint.
        var functionIndex = charData.CurrentRewards.FindIndex(it => it.Reward is CollectCrystalReward);
        var lastKnownAccuracy = 0f;
        while (true)
        {
            await YieldAndLogPhase("WaitForAccuracy");
            if (session.State != TrainingSession.States.Training)
            {
                Debug.LogError("Training stopped unexpectedly");
                break;
            }
            var t = charData.SelectedCheckpointTimestamp;
            // Ignores checkpoints from before this session and the same checkpoint seen on later
            // frames.
            if (t <= startTime)
            {
                continue;
            }
            if (t == lastTimestamp)
            {
                continue;
            }
            cpCount++;
            lastTimestamp = t;
            var checkpointData = Database.Checkpoints.Get(charData.Id, t);
            var targetCrystalCount = checkpointData.OccurrencesByIndex[functionIndex];
            var sampleCount = checkpointData.Episodes.Length;
            // Zero episodes or zero crystals yield accuracy 0 instead of dividing by zero.
            var avgCrystalsCollected = sampleCount == 0 ? 0 : (float)targetCrystalCount / sampleCount;
            var currentAccuracy = crystalsPlaced == 0 ? 0 : avgCrystalsCollected / crystalsPlaced;
            OnAccuracyUpdate(currentAccuracy);

            // Gated dialogues fire only when accuracy rises. Every threshold crossed by this rise
            // plays in list order, and each one waits for open panels to close.
            if (currentAccuracy > lastKnownAccuracy)
            {
                foreach (var dialogueInfo in accuracyGatedDialogues)
                {
                    if (lastKnownAccuracy < dialogueInfo.Accuracy && currentAccuracy >= dialogueInfo.Accuracy)
                    {
                        await TriggerAndWaitForDialogueEndAsync(dialogueInfo.Dialogue);
                        while (AnimoUI.Instance.IsPanelOpen)
                        {
                            await YieldAndLogPhase("Panel Open, No Accuracy");
                        }
                    }
                }
                lastKnownAccuracy = currentAccuracy;
            }
            
            if (AnimoUI.Instance.IsPanelOpen)
            {
                await YieldAndLogPhase("Panel Open, No Accuracy");
            }

            // Until minCheckpoints checkpoints have been counted, neither the target nor
            // maxCheckpoints can end the loop.
            if (minCheckpoints is not null && cpCount < minCheckpoints)
            {
                continue;
            }
            
            // Strictly greater: accuracy exactly equal to the target keeps training.
            if (currentAccuracy > targetAccuracy)
            {
                break;
            }

            if (maxCheckpoints is not null && cpCount >= maxCheckpoints)
            {
                break;
            }
        }

        CloudLevel.Stop();
        await TriggerAndWaitForDialogueEndAsync(accuracyAchievedDialogue);
    }

    protected async Task ReattemptQuestAsync(CharacterBehaviour introChar, QuestBehaviour quest, Dialogue startDialogue, Dialogue resetEncouragement, List<AccuracyGatedDialogue> accuracyGatedDialogues, GameObject wakeUpReminder, int? maxAttempts = 4)
    {
        // Shows the wake-up reminder while the character sleeps, then polls until the quest
        // completes or the skip button is used.
        await TriggerAndWaitForDialogueEndAsync(startDialogue);
        var didEncourage = false;
        var progress = 0f;
        var initialAttempts = quest.QuestAsset.Attempts;
        while (introChar.IsAsleep)
        {
            wakeUpReminder.SetActive(true);
            await YieldAndLogPhase("Waiting for Wake Up.");
        }
        wakeUpReminder.SetActive(false);
        
        while (quest.Result != QuestResults.Complete)
        {
            // Encouragement is decided only on the first pass: it plays if the quest has already
            // failed or the character is helpless at that moment, and never later.
            if (!didEncourage)
            {
                if (quest.Result == QuestResults.Failed || introChar.IsHelpless)
                {
                    await TriggerAndWaitForDialogueEndAsync(resetEncouragement);
                }
                didEncourage = true;
            }

            if (quest.Progress > progress)
            {
                foreach (var dialogueInfo in accuracyGatedDialogues)
                {
                    // Exclusive of the previous progress, so a threshold already reached does not
                    // fire again on a later increase.
                    if (dialogueInfo.Accuracy > progress && dialogueInfo.Accuracy <= quest.Progress)
                    {
                        await TriggerAndWaitForDialogueEndAsync(dialogueInfo.Dialogue);
                    }
                }

                progress = quest.Progress;
            }

            // Attempts are counted from the asset's total when this method started. With
            // maxAttempts 4, the skip button appears from the fifth new attempt; with null, the
            // lifted comparison is false, so it never appears.
            var numAttempts = quest.QuestAsset.Attempts - initialAttempts;
            Tutorial.SkipButton.gameObject.SetActive(numAttempts > maxAttempts);
            if (Tutorial.WasSkipButtonClicked())
            {
                // Skipping still unlocks the quest's cosmetic, then leaves the loop.
                CommonSaveData.SetCosmeticUnlocked(quest.Options.UnlockedCosmetic.CosmeticId, true);
                break;
            }
            await YieldAndLogPhase("WaitForQuestComplete");
        }
        Tutorial.SkipButton.gameObject.SetActive(false);
    }

    // Returns null if condition is complete
    protected async Task<float?> CheckConditionAsync(float timeInState, GameObject reminder, Dialogue initialDialogue, bool condition)
    {
        // While the condition holds, the caller's accumulated time grows by each frame's delta.
        // The dialogue plays only when that time is still 0, and the reminder shows once the time
        // exceeds ReminderDelaySecs, for example after more than 5 s with a delay of 5. When the
        // condition clears, the reminder is hidden.
        if (condition)
        {
            if (timeInState == 0)
            {
                await TriggerAndWaitForDialogueEndAsync(initialDialogue);
            }
            
            if (timeInState > Tutorial.ReminderDelaySecs)
            {
                Tutorial.ActivateReminder(reminder);
            }

            timeInState += Time.deltaTime;
            return timeInState;
        }
        
        Tutorial.DeactivateReminder(reminder);
        return null;
    }

    protected static bool IsCollectRewardSetCorrectly(AgentData data, int index, float minScale, float maxScale)
    {
        // The slot must exist, be non-null, hold a collect-crystal reward and have a scale inside
        // the inclusive range.
        return data.CurrentRewards.Count > index && 
               data.CurrentRewards[index] is not null &&
               data.CurrentRewards[index].Reward is CollectCrystalReward &&
               data.CurrentRewards[index].Scale >= minScale && data.CurrentRewards[index].Scale <= maxScale;
    }

    protected static bool IsMoveTowardsRewardSetCorrectly(AgentData data, int index, float minScale, float maxScale)
    {
        if (data.CurrentRewards.Count <= index) return false;

        var reward = data.CurrentRewards[index];
        // A null Target fails the check through the null-conditional, so the reward must aim at
        // crystals.
        return reward.Reward == MovementRewards.MoveTowards &&
               reward.Scale >= minScale && reward.Scale <= maxScale &&
               reward.Target?.ObjectTypeTarget == TypeIds.Crystal;
    }

    protected static bool IsFearWaterSetCorrectly(AgentData data, int index, float minScale, float maxScale)
    {
        if (data.CurrentRewards.Count <= index) return false;

        var reward = data.CurrentRewards[index];
        if (reward is null)
        {
            return false;
        }

        // Matches a Become reward targeting the in-deep-water state, with its scale inside the
        // inclusive range.
        return reward.Reward == StateRewards.Become &&
               reward.Scale >= minScale && reward.Scale <= maxScale &&
               reward.Target?.StateTarget == CharacterObject.States.InDeepWater;
    }

    /// <summary>
    /// Virtual so chapters can change how they yield; by default it forwards the phase label to the
    /// controller.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected virtual UnityYieldAwaitable YieldAndLogPhase(string debugPhase)
    {
        return Tutorial.YieldAndLogPhase(debugPhase);
    }
}
