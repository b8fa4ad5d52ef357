/*
 * Runs one tutorial chapter as a single awaited sequence. The player first tries a crystal quest
 * on the island. Next they build a training cloud holding a bounded, spread-out set of crystals
 * and set two rewards. Then they train until checkpoint accuracy passes a target, and finally
 * retry the quest. Initialize must run before PlayAsync, because it resolves the quest behaviour
 * that the first-attempt and reattempt steps use. Every wait polls once per frame, and the crystal
 * count accepted in the cloud step becomes the denominator of the training accuracy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Learning;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

[Serializable]
public class SparseTutorialChapter : TutorialChapter
{
    /// <summary>
    /// Side length of the square platform raised around the cloud centre; with 7, a 7×7 block is
    /// lifted to floor height 1.
    /// </summary>
    [SerializeField]
    private int StartCloudGridSize = 7;
    /// <summary>
    /// Inclusive lower bound on counted crystals; with 8, a cloud holding 7 keeps the placement
    /// loop waiting and triggers the too-few feedback.
    /// </summary>
    [SerializeField]
    private int MinimumCrystalCount = 8;
    /// <summary>
    /// Inclusive upper bound; 12 crystals pass, 13 trigger the too-many feedback.
    /// </summary>
    [SerializeField]
    private int MaximumCrystalCount = 12;
    /// <summary>
    /// Training ends only when accuracy is strictly above this; with 0.8 and 10 crystals, the
    /// average collected per episode must exceed 8.
    /// </summary>
    [Range(0, 1)]
    [SerializeField]
    private float TargetAccuracy = 0.8f;

    /// <summary>
    /// Thresholds compared against training accuracy while checkpoints arrive.
    /// </summary>
    public List<AccuracyGatedDialogue> AccuracyDialogues = new();
    /// <summary>
    /// Thresholds compared against quest progress during the reattempt, not against training
    /// accuracy.
    /// </summary>
    public List<AccuracyGatedDialogue> AttemptProgressDialogues = new();
    
    [DrawScriptField]
    public QuestAsset Quest;

    [Header("First Attempt")]
    [SerializeField]
    private Dialogue IntroduceQuestDialogue;
    [SerializeField]
    [GridPosition]
    private Vector3Int StartPosition;
    [SerializeField]
    private int StepsForFirstAttempt;
    [SerializeField]
    private Dialogue FirstAttemptResetDialogue;
    [SerializeField]
    private Dialogue FirstAttemptEndDialogue;

    [Header("Cloud Setup")]
    [SerializeField]
    private Dialogue IntroduceCloudDialogue;
    [SerializeField]
    private Dialogue TooFewDialogue;
    [SerializeField]
    private GameObject TooFewReminder;
    [SerializeField]
    private Dialogue TooManyDialogue;
    [SerializeField] 
    private GameObject TooManyReminder;
    [SerializeField]
    private Dialogue TooCloseDialogue;
    [SerializeField]
    private GameObject TooCloseReminder;

    [Header("Training")]
    [SerializeField]
    private Dialogue SetRewardsDialogue;
    [SerializeField]
    private GameObject SetRewardsReminder;
    [SerializeField]
    private Dialogue TrainingDialogue;
    /// <summary>
    /// Written by OnAccuracyUpdate for display only; nothing in this class reads it back.
    /// </summary>
    [Range(0f, 1f)]
    [ReadOnly]
    [SerializeField]
    private float CurrentAccuracy;
    [SerializeField]
    private Dialogue AccuracyAchievedDialogue;

    [Header("Reattempt")]
    [SerializeField]
    private GameObject WakeupAnimoReminder;
    [SerializeField]
    private Dialogue ReattemptStartDialogue;
    [SerializeField]
    private Dialogue ReattemptEncouragementDialogue;
    [SerializeField]
    private Dialogue CelebrateSuccessDialogue;

    /// <summary>
    /// Null whenever the behaviour found for the quest id is not a CrystalQuestBehaviour, because
    /// it is assigned through an `as` cast.
    /// </summary>
    private CrystalQuestBehaviour QuestBehaviour { get; set; }
    
    public override void Initialize(TutorialQuestController tutorial)
    {
        // The check runs before base.Initialize, so a missing Quest throws while Tutorial is still
        // unassigned.
        if (Quest == null)
        {
            throw new Exception("Quest Not Set");
        }
        
        QuestBehaviour = tutorial.GetQuestBehaviour(Quest.QuestId) as CrystalQuestBehaviour;
        
        base.Initialize(tutorial);
    }
    
    public async Task PlayAsync(CharacterBehaviour islandChar)
    {
        // Initial quest
        await TriggerAndWaitForDialogueEndAsync(IntroduceQuestDialogue);
        // Waits until the character stands on the highlighted start cell; only X and Z are
        // compared, so height does not matter.
        await HighlightAndWaitForCharacterPositionAsync(islandChar.Character, StartPosition.ToAnimo());
        // The first attempt ends once more than StepsForFirstAttempt level steps have been
        // observed, whether or not the quest succeeded.
        await InteractQuestFirstAttemptAsync(StepsForFirstAttempt, islandChar.Level, QuestBehaviour, FirstAttemptResetDialogue);
        await TriggerAndWaitForDialogueEndAsync(FirstAttemptEndDialogue);

        // Cloud
        await SetUpCloudAsync(IntroCharacter, StartCloudGridSize);
        await TriggerAndWaitForDialogueEndAsync(IntroduceCloudDialogue);
        // Only crystals that passed every placement check are counted, and this count is later the
        // divisor of the accuracy ratio.
        var crystalsPlaced = await WaitForCrystalsSetAsync();
        
        // Training
        await TriggerAndWaitForDialogueEndAsync(SetRewardsDialogue);
        // The cloud step does not use islandChar; the rewards and training are set on islandChar's
        // CharacterId.
        await WaitForRewardsSetAsync(islandChar.Character.CharacterId);
        await WaitForCheckpointAccuracyAsync(TrainingDialogue, islandChar.Character.CharacterId, crystalsPlaced, TargetAccuracy, AccuracyDialogues, AccuracyAchievedDialogue);

        // Reattempt
        await GoToIslandAsync(QuestBehaviour, islandChar, StartPosition.ToAnimo().XZ);
        await ReattemptQuestAsync(islandChar, QuestBehaviour, ReattemptStartDialogue, ReattemptEncouragementDialogue, AttemptProgressDialogues, WakeupAnimoReminder);
        await TriggerAndWaitForDialogueEndAsync(CelebrateSuccessDialogue);
        // The chapter does not finish until the character panel has been closed.
        while (AnimoUI.Instance.CharacterPanel.IsShowing)
        {
            await YieldAndLogPhase("WaitForCosmeticsClose");
        }
    }
    
    /// <summary>
    /// Checks run in a fixed order each frame: too few, then too many, then too close. Only the
    /// first failing check acts on that frame and advances its own timer. Timers are never reset,
    /// so each condition's introductory dialogue plays only on its first occurrence, and its
    /// reminder appears after its accumulated time passes the delay.
    /// </summary>
    private async Task<int> WaitForCrystalsSetAsync()
    {
        var totalTooFewTime = 0f;
        var totalTooManyTime = 0f;
        var totalTooCloseTime = 0f;
        
        // Enables the placement tools so the player can add crystals during this wait.
        Tutorial.State.AreToolsEnabled = true;
        while (true)
        {
            await YieldAndLogPhase("WaitForCrystalsSet");
            // `using var` returns the pooled list at the end of each iteration, including on
            // continue; the count is read before disposal on return.
            using var crystalPool = PooledList<CrystalObject>.Acquire();
            foreach (var gridObject in CloudLevel.Grid.Objects)
            {
                // Non-crystals, objects not on the grid and crystals sitting on lava cells are
                // left out of the count.
                if (gridObject is not CrystalObject crystal || !gridObject.IsOnGrid || gridObject.Grid.GetGroundMaterialAt(gridObject.Cell) == GroundMaterials.Lava) continue;
                crystalPool.List.Add(crystal);
            }
                    
            var maybeTooFewTime = await CheckConditionAsync(totalTooFewTime, TooFewReminder, TooFewDialogue, crystalPool.List.Count < MinimumCrystalCount);
            if (maybeTooFewTime is not null)
            {
                 totalTooFewTime = maybeTooFewTime.Value;
                 continue;
            }
            
            var maybeTooManyTime = await CheckConditionAsync(totalTooManyTime, TooManyReminder, TooManyDialogue, crystalPool.List.Count > MaximumCrystalCount);
            if (maybeTooManyTime is not null)
            {
                totalTooManyTime = maybeTooManyTime.Value;
                continue;
            }

            var maybeTooCloseTime = await CheckConditionAsync(totalTooCloseTime, TooCloseReminder, TooCloseDialogue, AreCrystalsTooClose(crystalPool.List));
            if (maybeTooCloseTime is not null)
            {
                 totalTooCloseTime = maybeTooCloseTime.Value;
                 continue;
            }
                    
            // Reached only on a frame where all three checks return null.
            Tutorial.DeactivateReminder();
            return crystalPool.List.Count;
        }
    }

    /// <summary>
    /// Mirrors each new accuracy into the inspector field after the base hook runs.
    /// </summary>
    protected override void OnAccuracyUpdate(float accuracy)
    {
        base.OnAccuracyUpdate(accuracy);
        CurrentAccuracy = accuracy;
    }

    private bool AreCrystalsTooClose(List<CrystalObject> crystals)
    {
        // A drag in progress counts as too close, so the loop cannot accept a layout while a
        // crystal is still being moved.
        if (LevelEditor.Dragger.IsDragging)
        {
            // Player still deciding where to place it
            return true;
        }
        
        // Every ordered pair is compared, including a crystal with itself, which gives distance 0
        // and so never matches.
        foreach (var crystal1 in crystals)
        {
            var pos1 = crystal1.Transform.Position;
            foreach (var crystal2 in crystals)
            {
                var pos2 = crystal2.Transform.Position;
                // Manhattan distance 1 means orthogonal neighbours. For example, (3,5) and (4,5)
                // give 1 and fail, while diagonal (3,5) and (4,6) give 2 and pass.
                if (Mathf.Abs(pos1.X - pos2.X) + Mathf.Abs(pos1.Z - pos2.Z) == 1)
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Seeds the agent with a maximum crystal-collect reward plus an empty slot, limits the reward
    /// editor and shows a reminder. It then polls until one of the first two slots holds a collect
    /// reward scaled 10–100 and the other a MoveTowards-crystal reward of scale exactly 1. It also
    /// requires a training session to exist on cloud 0.
    /// </summary>
    private async Task WaitForRewardsSetAsync(int characterId)
    {
        var data = AnimoSystem.Database.Agents.Get(characterId);
        data.CurrentRewards.Clear();
        data.CurrentRewards.Add(new RewardFunction
        {
            RewardAmount = RewardAmounts.Maximum,
            Reward = CrystalRewards.Collect,
        });
        // Restricts the editor to crystal and movement categories; the next two lines narrow
        // interactions to MoveAway/MoveTowards and cap the list at two rewards.
        Tutorial.State.CategoryFilter = it => it is CrystalRewards or MovementRewards;
        Tutorial.State.InteractionFilter = it => it == MovementRewards.MoveAway || it == MovementRewards.MoveTowards;
        Tutorial.State.MaxRewardCount = 2;
        // The empty reward fills the second slot, which the player must turn into the movement
        // reward.
        data.CurrentRewards.Add(new RewardFunction());
        LevelEditor.GridSelection.SelectCharacter(characterId);
        Tutorial.ActivateReminder(SetRewardsReminder);
        while (true)
        {
            var isCrystalRewardCorrect = IsCollectRewardSetCorrectly(data, 0, 10f, 100f) || IsCollectRewardSetCorrectly(data, 1, 10f, 100f);
            // Passing 1 as both bounds means the scale must be exactly 1.
            var isMovementRewardCorrect = IsMoveTowardsRewardSetCorrectly(data, 0, 1f, 1f) || IsMoveTowardsRewardSetCorrectly(data, 1, 1f, 1f);
            var areRewardsSetCorrectly = isCrystalRewardCorrect && isMovementRewardCorrect;
            // Training settings stay enabled only while both rewards are correct, so they switch
            // off again if the player breaks a reward.
            Tutorial.State.AreTrainingSettingsEnabled = areRewardsSetCorrectly;
            if (areRewardsSetCorrectly)
            {
                // This runs on every correct frame. The count check keeps Crystal from being added
                // more than once, and StepLimit is simply overwritten with 100.
                var endConditions = LevelManager.TrainingCloud.CloudLevels[0].LevelData.EndConditions;
                endConditions.StepLimit = 100;
                if (endConditions.RequiredObjects.Count <= 0)
                {
                    endConditions.RequiredObjects.Add(TypeIds.Crystal);
                }
                
                // The loop ends only after the rewards are correct and the player has created a
                // session on cloud 0.
                if (TrainingSessionManager.Instance.GetSessionOnCloud(0) is not null)
                {
                    break;
                }
            }
            await YieldAndLogPhase("WaitForSessionCreate");
        }
        Tutorial.DeactivateReminder(SetRewardsReminder);
    }
}
