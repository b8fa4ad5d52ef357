/*
 * Runs a tutorial chapter in which the player watches a first quest attempt, builds a cloud level
 * with terrain and crystals, sets rewards, trains until an accuracy target is reached, and then
 * reattempts the quest. PlayAsync awaits each step in order, using helpers from the
 * TutorialChapter base class. Initialize must run first, because PlayAsync reads QuestBehaviour.
 * WaitForTilesSetAsync polls once per yielded frame. On each pass it rebuilds the set of reachable
 * tiles through the breadth-first GetTraversableTiles, counts the crystals on them, and reports
 * the first validation rule that fails. The tile cache and adjacency array are reused on every
 * pass, and the static queue is shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

[Serializable]
public class FjordTutorialChapter : TutorialChapter
{
    [Header("Cloud Setup")]
    [SerializeField] private int StartCloudGridSize = 3;
    
    [Header("Building")]
    [SerializeField] private float TimeBeforeShowingDoItButton = 30;
    [SerializeField] private int MinimumTilesPlaced = 25;
    [SerializeField] private int MinimumStraitTilesPlaced = 8;
    
    [Header("Crystals")]
    [SerializeField] private int MinimumCrystalCount = 8;
    [SerializeField] private int MaximumCrystalCount = 12;
    [SerializeField] [Range(0, 1)] private float TargetAccuracy = 0.8f;
    public List<AccuracyGatedDialogue> AccuracyDialogues = new(); // Highest to lowest

    /// <summary>
    /// Copied into the training cloud's step limit once the rewards are set correctly in
    /// WaitForRewardsSetAsync.
    /// </summary>
    [SerializeField] private int MaxStepCount = 200;
    [SerializeField] private int MinCheckpointsBeforeSkipping = 8;
    [SerializeField] private int MaxCheckpointsBeforeSkipping = 30;
    [SerializeField] private int MaxReattempts = 4;
    public List<AccuracyGatedDialogue> AttemptProgressDialogues = new(); // Highest to lowest
    [DrawScriptField] public QuestAsset Quest;
    
    [Header("First Attempt")]
    [SerializeField] private Dialogue IntroduceQuestDialogue;
    [SerializeField] private int StepsForFirstAttempt;
    [SerializeField] private Dialogue FirstAttemptResetDialogue;
    [SerializeField] private Dialogue FirstAttemptEndDialogue;

    [SerializeField] private Dialogue IntroduceCloudDialogue;
    [SerializeField] private TextAsset PrebuiltLevel;
    [SerializeField] private Dialogue TooSmallDialogue;
    [SerializeField] private GameObject TooSmallReminder;
    [SerializeField] private Dialogue NotEnoughHolesDialogue;
    [SerializeField] private GameObject NotEnoughHolesReminder;
    [SerializeField] private Dialogue HasLedgesDialogue;
    [SerializeField] private GameObject HasLedgesReminder;
    [SerializeField] private Dialogue TooFewDialogue;
    [SerializeField] private GameObject TooFewReminder;
    [SerializeField] private Dialogue TooManyDialogue;
    [SerializeField] private GameObject TooManyReminder;
    [SerializeField] private Dialogue TooCloseDialogue;
    [SerializeField] private GameObject TooCloseReminder;
    
    [Header("State")]
    [SerializeField] [ReadOnly] private int TileCount;
    [SerializeField] [ReadOnly] private int StraitCount;
    [SerializeField] [ReadOnly] private bool HasLedges;
    [SerializeField] [ReadOnly] private int CrystalCount;
    [SerializeField] [ReadOnly] private bool AreCrystalsTouching;
    
    [Header("Training")]
    [SerializeField] private Dialogue SetRewardsDialogue;
    [SerializeField] private GameObject SetRewardsReminder;
    [SerializeField] private Dialogue TrainingDialogue;
    /// <summary>
    /// Only mirrors the value passed to OnAccuracyUpdate, so it can be seen in the inspector.
    /// </summary>
    [SerializeField] [ReadOnly] [Range(0, 1)] private float CurrentAccuracy;
    [SerializeField]private Dialogue AccuracyAchievedDialogue;
    
    [Header("Reattempt")]
    [SerializeField] private GameObject WakeupAnimoReminder;
    [SerializeField] private Dialogue ReattemptStartDialogue;
    [SerializeField] private Dialogue ReattemptEncouragementDialogue;
    [SerializeField] private Dialogue CelebrateSuccessDialogue;

    /// <summary>
    /// Maps each reachable cell to its breadth-first depth from the root. It must be cleared before
    /// each traversal, because GetTraversableTiles adds the root with Add, which throws on a
    /// duplicate key.
    /// </summary>
    private readonly Dictionary<Vec2Int, int> _traversableTileCache = new();
    /// <summary>
    /// Indexed by how many neighbouring cells of a reachable tile have a floor, so the five slots
    /// cover counts 0 to 4.
    /// </summary>
    private readonly int[] _adjCounts = new int[5];
    /// <summary>
    /// Shared by all instances. Each traversal dequeues until the queue is empty, so the queue
    /// starts empty on the next call.
    /// </summary>
    private static readonly Queue<Vec2Int> QueueCache = new();
    
    private CrystalQuestBehaviour QuestBehaviour { get; set; }

    public override void Initialize(TutorialQuestController tutorial)
    {
        if (Quest == null)
        {
            throw new Exception("Quest Not Set");
        }
        
        // The `as` cast leaves QuestBehaviour null if the quest's behaviour is not a
        // CrystalQuestBehaviour.
        QuestBehaviour = tutorial.GetQuestBehaviour(Quest.QuestId) as CrystalQuestBehaviour;

        base.Initialize(tutorial);
    }

    public async Task PlayAsync(CharacterBehaviour islandChar)
    {
        // The first marker's position is captured before any attempt runs, and GoToIslandAsync
        // later returns the character there. Markers must hold at least one entry.
        var startPos = QuestBehaviour.Markers[0].GridObject.Position;

        await TriggerAndWaitForDialogueEndAsync(IntroduceQuestDialogue);

        QuestBehaviour.Unlock();
        await WaitForQuestStartAsync(QuestBehaviour);
        await InteractQuestFirstAttemptAsync(StepsForFirstAttempt, islandChar.Level, QuestBehaviour, FirstAttemptResetDialogue);
        await TriggerAndWaitForDialogueEndAsync(FirstAttemptEndDialogue);
        
        await SetUpCloudAsync(IntroCharacter, StartCloudGridSize);
        await TriggerAndWaitForDialogueEndAsync(IntroduceCloudDialogue);

        // Editing tools are enabled only while the player builds. Afterwards the UI goes back to
        // the character bar and the Select tool.
        Tutorial.State.AreToolsEnabled = true;
        // The crystal count returned here is what the accuracy step is given as crystalsPlaced.
        var crystalsPlaced = await WaitForTilesSetAsync();
        AnimoUI.Instance.SetBar(Bars.Character);
        LevelEditor.SetTool(LevelEditorTools.Select);
        Tutorial.State.AreToolsEnabled = false;

        await TriggerAndWaitForDialogueEndAsync(SetRewardsDialogue);
        await WaitForRewardsSetAsync(islandChar.Character.CharacterId);
       
        await WaitForCheckpointAccuracyAsync(TrainingDialogue, 
            islandChar.Character.CharacterId,
            crystalsPlaced,
            TargetAccuracy,
            AccuracyDialogues,
            AccuracyAchievedDialogue, 
            MinCheckpointsBeforeSkipping,
            MaxCheckpointsBeforeSkipping);

        await GoToIslandAsync(QuestBehaviour, islandChar, startPos.XZ);
        await ReattemptQuestAsync(
            islandChar,
            QuestBehaviour,
            ReattemptStartDialogue,
            ReattemptEncouragementDialogue,
            AttemptProgressDialogues,
            WakeupAnimoReminder,
            MaxReattempts);
        
        await TriggerAndWaitForDialogueEndAsync(CelebrateSuccessDialogue);

        // The chapter does not finish until the character panel has been closed.
        while (AnimoUI.Instance.CharacterPanel.IsShowing)
        {
            await YieldAndLogPhase("WaitForCosmeticsClose");
        }
    }

    /// <summary>
    /// Loops once per yielded frame. Each condition that CheckConditionAsync reports on returns a
    /// value, which is stored as that condition's accumulated time and skips the remaining checks
    /// for this pass. Priority order is ledges, too small, too few straits, too few crystals, too
    /// many crystals, then crystals too close. The method returns the crystal count only on a pass
    /// where every check comes back null.
    /// </summary>
    private async Task<int> WaitForTilesSetAsync()
    {
        // realtimeSinceStartup ignores the time scale. With the default of 30, the do-it button
        // appears once 30 real seconds have passed since the building started.
        var startTime = Time.realtimeSinceStartup;
        var totalTooSmallTime = 0f;
        var totalNotEnoughHolesTime = 0f;
        var totalHasLedgesTime = 0f;
        var totalTooFewTime = 0f;
        var totalTooManyTime = 0f;
        var totalTooCloseTime = 0f;
        while (true)
        {
            Tutorial.DoItForMeButton.gameObject.SetActive(Time.realtimeSinceStartup - startTime > TimeBeforeShowingDoItButton);
            if (Tutorial.WasDoItForMeButtonClicked())
            {
                // The prebuilt level is validated on this same pass, like any player-built level.
                LoadLevel(PrebuiltLevel);
            }

            await YieldAndLogPhase("WaitForTilesSet");

            // Traverse from the centre to discover accessible tiles,
            // and keep track of staircases
            _traversableTileCache.Clear();
            TileCount = GetTraversableTiles(CloudLevel.Grid, CloudLevelCentre, _traversableTileCache, _adjCounts, out HasLedges);
            // Strait tiles are reachable tiles with exactly one or two floored neighbours. For
            // example, a tile in a straight one-wide corridor has two, and a dead end has one.
            StraitCount = _adjCounts[1] + _adjCounts[2];
            var tooSmall = TileCount < MinimumTilesPlaced;
            var notEnoughStraits = StraitCount < MinimumStraitTilesPlaced;

            // Count valid objects
            using (var crystalPool = PooledList<CrystalObject>.Acquire())
            {
                foreach (var prop in CloudLevel.Grid.Objects)
                {
                    // A crystal only counts if it is on the grid and sits on a cell reached from
                    // the centre. Crystals on cut-off areas are ignored.
                    if (prop is CrystalObject crystal && crystal.IsOnGrid && _traversableTileCache.ContainsKey(crystal.Cell))
                    {
                        crystalPool.List.Add(crystal);
                    }
                }

                CrystalCount = crystalPool.List.Count;
                // This is also true while a drag is in progress, so the too-close rule holds the
                // loop until the drop.
                AreCrystalsTouching = IsAnyCrystalPairTooClose(crystalPool.List);
            }

            // Validation conditions
            var totalHasLedgesTimeOrNull = await CheckConditionAsync(
                totalHasLedgesTime,
                HasLedgesReminder,
                HasLedgesDialogue,
                HasLedges && (tooSmall || notEnoughStraits));
            if (totalHasLedgesTimeOrNull.HasValue)
            {
                totalHasLedgesTime = totalHasLedgesTimeOrNull.Value;
                foreach (var button in AnimoUI.Instance.ToolBar.ToolButtons)
                {
                    button.SetHighlight(button.Tool == LevelEditorTools.Terrain);
                }
                continue;
            }
            
            var totalTooSmallTimeOrNull = await CheckConditionAsync(
                totalTooSmallTime,
                TooSmallReminder,
                TooSmallDialogue,
                tooSmall);
            if (totalTooSmallTimeOrNull.HasValue)
            {
                totalTooSmallTime = totalTooSmallTimeOrNull.Value;
                foreach (var button in AnimoUI.Instance.ToolBar.ToolButtons)
                {
                    button.SetHighlight(button.Tool == LevelEditorTools.Terrain);
                }
                continue;
            }
            
            var totalNotEnoughHolesTimeOrNull = await CheckConditionAsync(
                totalNotEnoughHolesTime,
                NotEnoughHolesReminder,
                NotEnoughHolesDialogue,
                notEnoughStraits);
            if (totalNotEnoughHolesTimeOrNull.HasValue)
            {
                totalNotEnoughHolesTime = totalNotEnoughHolesTimeOrNull.Value;
                foreach (var button in AnimoUI.Instance.ToolBar.ToolButtons)
                {
                    button.SetHighlight(button.Tool == LevelEditorTools.Terrain);
                }
                continue;
            }
            
            var totalTooFewTimeOrNull = await CheckConditionAsync(
                totalTooFewTime,
                TooFewReminder,
                TooFewDialogue,
                CrystalCount < MinimumCrystalCount);
            if (totalTooFewTimeOrNull.HasValue)
            {
                totalTooFewTime = totalTooFewTimeOrNull.Value;
                foreach (var button in AnimoUI.Instance.ToolBar.ToolButtons)
                {
                    // The Item tool is highlighted for too few crystals. The two crystal checks
                    // that follow leave the highlights as they are.
                    button.SetHighlight(button.Tool == LevelEditorTools.Item);
                }
                continue;
            }
            
            var totalTooManyTimeOrNull = await CheckConditionAsync(
                totalTooManyTime,
                TooManyReminder,
                TooManyDialogue,
                CrystalCount > MaximumCrystalCount);
            if (totalTooManyTimeOrNull.HasValue)
            {
                totalTooManyTime = totalTooManyTimeOrNull.Value;
                continue;
            }

            var totalTooCloseTimeOrNull = await CheckConditionAsync(
                totalTooCloseTime,
                TooCloseReminder,
                TooCloseDialogue,
                AreCrystalsTouching);
            if (totalTooCloseTimeOrNull.HasValue)
            {
                totalTooCloseTime = totalTooCloseTimeOrNull.Value;
                continue;
            }

            // Reaching this point means every validation rule passed on this pass.
            Tutorial.DeactivateReminder(null);
            Tutorial.DoItForMeButton.gameObject.SetActive(false);
            return CrystalCount;
        }
    }
    
    /// <summary>
    /// Breadth-first search from root. A neighbour is entered only if it has a floor height within
    /// 1 of the current cell's surface height. For example, from surface height 2, a floor at 3 is
    /// entered, while a floor at 4 sets hasLedges. The root is added without any height check.
    /// adjacencyCounts is zeroed, then counts reachable tiles by number of floored neighbours,
    /// ledge neighbours included. The return value is the number of reachable tiles, root included.
    /// </summary>
    public static int GetTraversableTiles(
        VoxelGrid grid,
        Vec2Int root,
        Dictionary<Vec2Int, int> traversableTileCache,
        int[] adjacencyCounts,
        out bool hasLedges)
    {
        // Traverse from the centre to discover accessible tiles,
        // and keep track of staircases
        traversableTileCache.Add(root, 0);
        QueueCache.Enqueue(root);

        hasLedges = false;
        for (var i = 0; i < adjacencyCounts.Length; ++i)
        {
            adjacencyCounts[i] = 0;
        }

        while (QueueCache.Count != 0)
        {
            var position = QueueCache.Dequeue();
            var currentHeight = grid.GetSurfaceHeight(position);
            var currentDepth = traversableTileCache[position];

            // Get all valid neighbors
            // Keep track of the staircase tracking
            var neighborCount = 0;

            foreach (var direction in Vec2Int.UnitDirections)
            {
                var neighbor = position + direction;
                var neighborHeight = grid.GetFloorHeight(neighbor);
                if (!neighborHeight.HasValue)
                {
                    continue;
                }

                neighborCount++;
                if (Mathf.Abs(neighborHeight.Value - currentHeight) > 1)
                {
                    hasLedges = true;
                    continue;
                }

                var neighborDepth = currentDepth + 1;
                if (!traversableTileCache.TryGetValue(neighbor, out var previousDepth))
                {
                    traversableTileCache.Add(neighbor, neighborDepth);
                    QueueCache.Enqueue(neighbor);
                }
                else if (previousDepth > neighborDepth)
                {
                    traversableTileCache[neighbor] = neighborDepth;
                }
            }

            // neighborCount includes neighbours skipped as ledges, so it counts floored cells, not
            // only steppable ones.
            adjacencyCounts[neighborCount]++;
        }

        return traversableTileCache.Count;
    }
    
    protected override void OnAccuracyUpdate(float accuracy)
    {
        CurrentAccuracy = accuracy;
    }
    
    /// <summary>
    /// Replaces the character's rewards with a single large positive crystal-collect reward and
    /// limits the reward editor to two rewards. It then polls until both a correct collect reward
    /// and a correct deep-water reward exist and a training session is on cloud 0. Each reward
    /// check is tried with 0 and then 1 as its second argument, and either one passing counts.
    /// </summary>
    private async Task WaitForRewardsSetAsync(int characterId)
    {
        var data = AnimoSystem.Database.Agents.Get(characterId);
        data.CurrentRewards.Clear();
        data.CurrentRewards.Add(new RewardFunction
        {
            RewardAmount = RewardAmounts.XBigPos,
            Reward = CrystalRewards.Collect,
        });
        
        // Limits the reward editor to state and crystal categories, and to the Become and Collect
        // interactions with InDeepWater as the only state target.
        Tutorial.State.CategoryFilter = it => it is StateRewards or CrystalRewards;
        Tutorial.State.InteractionFilter = it => it == StateRewards.Become || it == CrystalRewards.Collect;
        Tutorial.State.TargetFilter = it => it.Type != RewardTargetTypes.States || it.StateTarget == CharacterObject.States.InDeepWater;
        Tutorial.State.MaxRewardCount = 2;
        LevelEditor.GridSelection.SelectCharacter(characterId);
        Tutorial.ActivateReminder(SetRewardsReminder);
        while (true)
        {
            var collectSet = IsCollectRewardSetCorrectly(data, 0, 10, 100) || IsCollectRewardSetCorrectly(data, 1, 10, 100);
            var fearSet = IsFearWaterSetCorrectly(data, 0, -10, -1) || IsFearWaterSetCorrectly(data, 1, -10, -1);

            // Both lines assume the reward list shows at least two elements. Each add button stays
            // highlighted while its reward is still missing.
            AnimoUI.Instance.AgentSessionPanel.RewardList.RewardElements[0].AddButton.SetHighlight(!collectSet);
            AnimoUI.Instance.AgentSessionPanel.RewardList.RewardElements[1].AddButton.SetHighlight(!fearSet);
            
            var areRewardsSetCorrectly = collectSet && fearSet;
            AnimoUI.Instance.TrainingSettingsBar.PlayPauseButton.SetHighlight(areRewardsSetCorrectly);
            // Rechecked every frame, so the training settings are disabled again if the player
            // breaks a reward after setting it.
            Tutorial.State.AreTrainingSettingsEnabled = areRewardsSetCorrectly;

            if (areRewardsSetCorrectly)
            {
                // Pause the training at 200 steps
                var endCondition = LevelManager.TrainingCloud.CloudLevels[0].LevelData.EndConditions;
                endCondition.StepLimit = MaxStepCount;
                // A crystal is added as a required object only when the list is empty, so repeated
                // frames do not add duplicates.
                if (endCondition.RequiredObjects.Count <= 0)
                {
                    endCondition.RequiredObjects.Add(TypeIds.Crystal);
                }

                // The loop ends only on a frame where the rewards are correct and a session
                // already exists on cloud 0.
                if (TrainingSessionManager.Instance.GetSessionOnCloud(0) != null)
                {
                    break;
                }
            }

            await YieldAndLogPhase("WaitForSessionCreate");
        }

        Tutorial.DeactivateReminder(SetRewardsReminder);
    }

    /// <summary>
    /// Returns true while the dragger is active. Otherwise it checks every ordered pair of crystals
    /// in the X and Z plane. For example, crystals at (3,4) and (3,5) have a distance of 1 and
    /// count as too close. Crystals at (3,4) and (4,5) have a distance of 2 and are allowed, so
    /// diagonal neighbours pass.
    /// </summary>
    private bool IsAnyCrystalPairTooClose(List<CrystalObject> crystals)
    {
        // Wait for the dragging action to complete
        if (LevelEditor.Dragger.IsDragging)
        {
            return true;
        }

        // It's in a valid position we verified
        // Now validate none of the crystals are too close (manhattan distance == 1)
        for (var i = 0; i < crystals.Count; ++i)
        {
            var position = crystals[i].Transform.Position;
            for (var j = 0; j < crystals.Count; ++j)
            {
                if (i == j)
                {
                    continue;
                }

                var other = crystals[j].Transform.Position;
                if (Mathf.Abs(position.X - other.X) + Mathf.Abs(position.Z - other.Z) == 1)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
