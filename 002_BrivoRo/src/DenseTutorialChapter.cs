/*
 * Runs one tutorial chapter as a single awaited sequence. The player first tries a crystal quest
 * on the island. A training cloud is then grown and filled with crystals, and a crystal reward is
 * configured. Training runs until a target accuracy is reached, and finally the quest is
 * reattempted. Every step waits on a dialogue, a dialogue phrase action or a condition polled each
 * yield, so Initialize must resolve QuestBehaviour before PlayAsync runs. The crystal count
 * returned by IntroduceCloudAsync feeds the accuracy checkpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Learning;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

[Serializable]
public class DenseTutorialChapter : TutorialChapter
{
    [DrawScriptFieldAttribute]
    public QuestAsset Quest;

    [Header("First Attempt")]
    [SerializeField] private GameObject CameraControlsReminder;
    [SerializeField] private Dialogue IntroduceQuestDialogue;
    /// <summary>
    /// Step budget passed to InteractQuestFirstAttemptAsync for the player's first try at the
    /// quest.
    /// </summary>
    [SerializeField] private int StepsForFirstAttempt;
    [SerializeField] private Dialogue FirstAttemptResetDialogue;
    [SerializeField] private Dialogue FirstAttemptEndDialogue;

    [Header("Cloud Setup")]
    [SerializeField] private Dialogue IntroduceCloudDialogue;
    /// <summary>
    /// Cloud size used by SetUpCloudAsync. GrownCloudGridSize sets the area whose floor is raised
    /// and where random crystals are searched for.
    /// </summary>
    [SerializeField] private int StartCloudGridSize = 3;
    [SerializeField] private int GrownCloudGridSize = 7;

    [FormerlySerializedAs("crystalPlacement")]
    [Header("Crystal Spawning")]
    [SerializeField] private CrystalPlacements CrystalPlacement = CrystalPlacements.PrebuiltLevel;
    [SerializeField] private TextAsset CrystalPrebuiltLevel;
    /// <summary>
    /// Used only by the Square branch. CrystalRandomCount is used only by the Random branch, as an
    /// upper bound.
    /// </summary>
    [SerializeField] private int CrystalSquareSize = 5;
    [SerializeField] private int CrystalRandomCount = 12;

    [Header("Training")]
    [SerializeField] private Dialogue TrainingDialogue;
    [SerializeField] private GameObject SetRewardsReminder;
    /// <summary>
    /// Mirrors the last value received in OnAccuracyUpdate; it is shown read-only in the inspector.
    /// </summary>
    [Range(0f, 1f)][SerializeField][ReadOnly] private float CurrentAccuracy;
    [Range(0f, 1f)][SerializeField] private float TargetAccuracy = 0.8f;
    public List<AccuracyGatedDialogue> AccuracyDialogues = new();
    [SerializeField] private Dialogue AccuracyAchievedDialogue;
    [SerializeField] private Dialogue ReturnToIslandDialogue;

    [Header("Reattempt")]
    [SerializeField] private GameObject WakeupAnimoReminder;
    [SerializeField] private Dialogue ReattemptStartDialogue;
    public List<AccuracyGatedDialogue> AttemptProgressDialogues = new();
    [SerializeField] private Dialogue ReattemptEncouragementDialogue;
    [SerializeField] private Dialogue CelebrateSuccessDialogue;

    /// <summary>
    /// Set by Initialize. Every quest step in PlayAsync goes through it.
    /// </summary>
    private CrystalQuestBehaviour QuestBehaviour { get; set; }

    private enum CrystalPlacements
    {
        Square,
        Random,
        PrebuiltLevel
    }

    // ==============================================================================================


    public override void Initialize(TutorialQuestController tutorial)
    {
        // Throws before base.Initialize runs, so the chapter is never half-initialized without a
        // quest.
        if (Quest == null) throw new Exception("Quest Not Set");
        // The explicit cast throws if the quest's behaviour is not a CrystalQuestBehaviour.
        QuestBehaviour = (CrystalQuestBehaviour)tutorial.GetQuestBehaviour(Quest.QuestId);
        base.Initialize(tutorial);
    }

    public async Task PlayAsync(CharacterBehaviour islandChar)
    {
        await TriggerAndWaitForDialogueEndAsync(IntroduceQuestDialogue);
        Tutorial.ActivateReminder(CameraControlsReminder);

        // Captured before the first attempt. The return trip later targets this start cell shifted
        // two steps by Vec2Int.Right.
        var startPos = QuestBehaviour.Markers[0].GridObject.Position;

        QuestBehaviour.Unlock();
        await WaitForQuestStartAsync(QuestBehaviour);

        await InteractQuestFirstAttemptAsync(StepsForFirstAttempt, islandChar.Level, QuestBehaviour, FirstAttemptResetDialogue);
        Tutorial.DeactivateReminder(CameraControlsReminder);
        await TriggerAndWaitForDialogueEndAsync(FirstAttemptEndDialogue);

        await SetUpCloudAsync(IntroCharacter, StartCloudGridSize);
        // The null-conditional returns null when there is no AudioManager instance, so the cancel
        // is skipped both with no manager and with no active override.
        var audioOverride = AudioManager.Instance?.Override;
        if (audioOverride != null) AudioManager.CancelOverride(audioOverride);

        var crystalsPlaced = await IntroduceCloudAsync();

        // Rewards must be set and a training session must exist before the training graph is
        // enabled and the accuracy checkpoint starts.
        await RewardsSetAsync(islandChar.Character.CharacterId);
        UIState.Instance.IsTrainingGraphEnabled = true;

        // crystalsPlaced is the count returned by IntroduceCloudAsync, whichever placement mode
        // produced it.
        await WaitForCheckpointAccuracyAsync(TrainingDialogue, islandChar.Character.CharacterId, crystalsPlaced, TargetAccuracy, AccuracyDialogues, AccuracyAchievedDialogue);

        // The name field stays highlighted while the loop polls the character panel. If the panel
        // is already closed, the highlight is set and cleared at once.
        AnimoUI.Instance.CharacterPanel.NameField.SetHighlight(true);
        while (AnimoUI.Instance.CharacterPanel.IsShowing) await YieldAndLogPhase("Waiting for Panel.");
        AnimoUI.Instance.CharacterPanel.NameField.SetHighlight(false);

        await TriggerAndWaitForDialogueEndAsync(ReturnToIslandDialogue);
        await GoToIslandAsync(QuestBehaviour, islandChar, startPos.XZ + Vec2Int.Right * 2);

        await ReattemptQuestAsync(islandChar, QuestBehaviour, 
        ReattemptStartDialogue, 
        ReattemptEncouragementDialogue, 
        AttemptProgressDialogues, 
        WakeupAnimoReminder,
        4);

        // After the celebration dialogue, PlayAsync also waits for the character panel to close,
        // so the chapter does not finish with it open.
        await TriggerAndWaitForDialogueEndAsync(CelebrateSuccessDialogue);
        while (AnimoUI.Instance.CharacterPanel.IsShowing) await YieldAndLogPhase("Waiting for Panel.");
    }

    /// <summary>
    /// Triggers the cloud dialogue without awaiting it, then reacts to its phrase actions in order:
    /// play the cloud, expand it, place crystals. Each grid edit follows the same pattern: pause
    /// and reset the level, edit, SaveLevel, then PlayWithoutTraining. Returns how many crystals
    /// are on the cloud.
    /// </summary>
    private async Task<int> IntroduceCloudAsync()
    {
        // Assigned in each placement branch, and the default branch throws, so count is always set
        // before it is returned.
        int count;

        DialogueManager.TriggerDialogue(IntroduceCloudDialogue);

        // Expand to island
        await WaitForDialogueActionAsync(PhraseActions.Dense_PlayCloud);
        CloudLevel.PlayWithoutTraining();

        await WaitForDialogueActionAsync(PhraseActions.Dense_ExpandCloud);

        CloudLevel.Level.Pause();
        CloudLevel.PerformReset();
        // Visits cells for a size of GrownCloudGridSize (7 by default) and sets each cell's floor
        // height to 2, widening the playable cloud before crystals go on it.
        IterateOnGrid(CloudLevel.Grid, GrownCloudGridSize, (grid, i) =>
        {
            grid.TrySetFloorHeightImmediateAt(i, 2);
        });
        CloudLevel.SaveLevel();
        CloudLevel.PlayWithoutTraining();

        await WaitForDialogueActionAsync(PhraseActions.Dense_PlaceCrystals);

        CloudLevel.Level.Pause();
        CloudLevel.PerformReset();

        switch (CrystalPlacement)
        {
            case CrystalPlacements.Square:
                count = 0;
                // Counts only placements that return an object, and skips cells holding a
                // character. A failed placement is not counted.
                IterateOnGrid(CloudLevel.Grid, CrystalSquareSize, (grid, i) =>
                {
                    // Guard against animos
                    if (grid.GetObjectAt<CharacterObject>(i) != null) return;

                    // Place crystals
                    if (grid.PlaceOnImmediate<CrystalObject>(i) != null) count++;
                });
                break;
            case CrystalPlacements.Random:
                count = 0;
                // Find all valid locations
                var locations = new List<Vec2Int>();
                // Collects every cell in the grown area that has no character and passes CanPlace
                // for a crystal. Nothing is placed yet.
                IterateOnGrid(CloudLevel.Grid, GrownCloudGridSize, (grid, i) =>
                {
                    // Guard against animos
                    if (grid.GetObjectAt<CharacterObject>(i) != null) return;

                    // Guard against invalid locations
                    if (grid.CanPlace(TypeIds.Crystal, i)) locations.Add(i);
                });
                // Generate Objects
                var crystalsToSpawn = Mathf.Min(CrystalRandomCount, locations.Count);
                // Ordering by a random key shuffles the candidates, and Take keeps at most
                // crystalsToSpawn of them. For example, 12 requested with 9 valid cells places up
                // to 9.
                foreach (var i in locations.OrderBy(it => Random.Range(0, 1f)).Take(crystalsToSpawn))
                {
                    // A candidate that still fails to place is not counted, so count can be lower
                    // than crystalsToSpawn.
                    if (CloudLevel.Grid.PlaceOnImmediate<CrystalObject>(i) != null) count++;
                }
                break;
            case CrystalPlacements.PrebuiltLevel:
                // The crystal count comes from scanning every object in the loaded grid by TypeId,
                // not from this method's own placements.
                LoadLevel(CrystalPrebuiltLevel);
                count = 0;
                foreach (var obj in CloudLevel.Grid.Objects)
                {
                    if (obj.TypeId == TypeIds.Crystal) count++;
                }
                break;
            default:
                // Reached only by a CrystalPlacements value outside the three named members.
                throw new ArgumentOutOfRangeException();
        }
        CloudLevel.SaveLevel();
        CloudLevel.PlayWithoutTraining();

        // The cloud keeps playing with its crystals until the dialogue ends. It is left paused and
        // reset when the method returns.
        await WaitForDialogueEndAsync(IntroduceCloudDialogue);

        CloudLevel.Level.Pause();
        CloudLevel.PerformReset();
        return count;
    }

    /// <summary>
    /// Keeps the base chapter's handling and only adds the copy for the inspector.
    /// </summary>
    protected override void OnAccuracyUpdate(float accuracy)
    {
        base.OnAccuracyUpdate(accuracy);
        CurrentAccuracy = accuracy; // debug graphing
    }

    /// <summary>
    /// Clears the character's rewards, then restricts the reward UI to a single crystal reward with
    /// an amount above None. It polls every yield until the reward check passes and a training
    /// session exists on cloud 0.
    /// </summary>
    private async Task RewardsSetAsync(int characterId)
    {
        var data = AnimoSystem.Database.Agents.Get(characterId);
        data.CurrentRewards.Clear();
        Tutorial.State.CategoryFilter = (it) => it is CrystalRewards;
        Tutorial.State.MaxRewardCount = 1;
        Tutorial.State.AmountFilter = (it) => it > RewardAmounts.None;

        LevelEditor.GridSelection.SelectCharacter(characterId);
        Tutorial.ActivateReminder(SetRewardsReminder);

        while (true)
        {
            // Checked again on every pass, so settings can be undone and re-enabled while waiting.
            var isSettingCorrect = IsCollectRewardSetCorrectly(data, 0, 1f, 100f);
            // The training settings and the play button highlight both follow the check. They turn
            // off again if the reward becomes wrong.
            Tutorial.State.AreTrainingSettingsEnabled = isSettingCorrect;
            AnimoUI.Instance.TrainingSettingsBar.PlayPauseButton.SetHighlight(isSettingCorrect);
            if (isSettingCorrect)
            {
                // While the reward is correct, cloud 0's end conditions are rewritten on each
                // pass: a 100-step limit, plus Crystal as a required object if the list is empty.
                var condition = LevelManager.TrainingCloud.CloudLevels[0].LevelData.EndConditions;
                condition.StepLimit = 100;
                if (condition.RequiredObjects.Count <= 0) condition.RequiredObjects.Add(TypeIds.Crystal);

                // The only exit from the loop: the reward must be correct and a session must
                // already exist on cloud 0.
                if (TrainingSessionManager.Instance.GetSessionOnCloud(0) != null) break;
            }
            else
            {
                // Points the player at the first reward's add button while the setting is wrong.
                AnimoUI.Instance.AgentSessionPanel.RewardList.RewardElements[0].AddButton.SetHighlight(true);
            }
            await YieldAndLogPhase("WaitForSessionCreate");
        }
        Tutorial.DeactivateReminder(SetRewardsReminder);
    }
}
