using System.Collections.Generic;
using BrivoRo.Animo.Objects.Ball;
using Quest.Quests;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Keeps the island's scoreboard, goal animations and ball in step with the football quest after
/// every simulation step.
/// </summary>
public class FootballQuestIslandController : QuestIslandController
{
    /// <summary>
    /// The cell at which an object is considered left of <see cref="LeftOfBlueGoalPlayAreaEdge"/>. This is used to determine when the ball is outside the play area and should reset.
    /// This is defined on this island and not in the quest to support footballs quests where teams are placed on different islands.
    /// </summary>
    [GridPosition] public Vector3Int LeftOfRedGoalPlayAreaEdge;


    /// <summary>
    /// The cell at which an object is considered left of <see cref="LeftOfRedGoalPlayAreaEdge"/>. This is used to determine when the ball is outside the play area and should reset.
    /// This is defined on this island and not in the quest to support footballs quests where teams are placed on different islands.
    /// </summary>
    [GridPosition] public Vector3Int LeftOfBlueGoalPlayAreaEdge;

    public IslandScoreboard IslandScoreboard;

    public FootBallQuest FootBallQuest;

    public GridObjectReference<BallObject> SelectedBall;

    public Animator Animator;
    [AnimatorParameter] public int Anim_OnRedScore;
    [AnimatorParameter] public int Anim_OnRedLosePoint;
    [AnimatorParameter] public int Anim_OnBlueScore;
    [AnimatorParameter] public int Anim_OnBlueLosePoint;

    private BallObject _actualBall;
    private int _knownAttempts;
    private FootBallQuestBehaviour _footBallQuestBehaviour;
    private Vec3Int _leftOfRedGoalPlayAreaEdge;
    private Vec3Int _leftOfBlueGoalPlayAreaEdge;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);

        _footBallQuestBehaviour = GetQuestBehaviour(FootBallQuest.QuestId) as FootBallQuestBehaviour;
        _actualBall = SelectedBall.GetObject(Grid);

        _leftOfRedGoalPlayAreaEdge = LeftOfRedGoalPlayAreaEdge.ToAnimo();
        _leftOfBlueGoalPlayAreaEdge = LeftOfBlueGoalPlayAreaEdge.ToAnimo();
    }

    public override void AfterStep(Level level)
    {
        base.AfterStep(level);

        bool playingTowardsKnownScore = false;
        int knownBlueScore = IslandScoreboard.BlueScore;
        int knownRedScore = IslandScoreboard.RedScore;

        // A rising attempt count marks a restart, so a score drop on that step is a reset rather
        // than a lost point and fires no lose-point animation.
        bool isNewAttempt = FootBallQuest.Attempts > _knownAttempts;
        _knownAttempts = FootBallQuest.Attempts;

        if (_footBallQuestBehaviour != null)
        {
            IslandScoreboard.BlueScore = _footBallQuestBehaviour.NumBlueGoals;
            IslandScoreboard.RedScore = _footBallQuestBehaviour.NumRedGoals;
            playingTowardsKnownScore = true;

            // The island and the quest can each hold a ball; when they differ, the quest's live
            // ball wins and the island's copy is removed so only one stays on the grid.
            if (!ReferenceEquals(_actualBall, _footBallQuestBehaviour.ActualBall))
            {
                if (_footBallQuestBehaviour.ActualBall != null && !_footBallQuestBehaviour.ActualBall.WasDestroyedOrTransformed)
                {
                    if (_actualBall != null && !_actualBall.WasDestroyedOrTransformed)
                    {
                        Level.Controller.RemoveObjectFromGridAndLevel(_actualBall, true, false);
                    }
                    _actualBall = _footBallQuestBehaviour.ActualBall;
                }
                else if (_actualBall != null && !_actualBall.WasDestroyedOrTransformed)
                {
                    _footBallQuestBehaviour.ActualBall = _actualBall;
                }
            }
        }

        bool hasActualBall = _actualBall != null && !_actualBall.WasDestroyedOrTransformed;
        // Red's edge bounds the high X and low Z side and Blue's edge bounds the low X and high Z
        // side. For example, with Red at (10,0,0) and Blue at (0,0,8), a ball at X 11 or Z 9 is
        // outside.
        bool outsidePlayArea = hasActualBall && (_actualBall.Cell.X > _leftOfRedGoalPlayAreaEdge.X || _actualBall.Cell.X < _leftOfBlueGoalPlayAreaEdge.X || _actualBall.Cell.Z < _leftOfRedGoalPlayAreaEdge.Z || _actualBall.Cell.Z > _leftOfBlueGoalPlayAreaEdge.Z);
        if (!hasActualBall || outsidePlayArea ) { ResetBall(); }

        // Without a quest behaviour, goals are counted here from this step's ball roll intents, so
        // the score only ever grows.
        if (!playingTowardsKnownScore)
        {
            using var _ = PooledList<BallRollIntent>.Acquire(out var ballIntents);
            Level.Grid.SimulationRunner.FindIntents(ballIntents);
            foreach (var intent in ballIntents)
            {
                var (red, blue) = FootBallQuestBehaviour.GetGoals(Level.Grid, intent);
                if (blue) { IslandScoreboard.BlueScore++; }
                if (red) { IslandScoreboard.RedScore++; }
            }
        }

        // The known scores were read before this step's update, so any difference is a change made
        // by this step.
        if (IslandScoreboard.BlueScore > knownBlueScore) { Animator.TrySetTrigger(Anim_OnBlueScore); }
        if (IslandScoreboard.RedScore > knownRedScore) { Animator.TrySetTrigger(Anim_OnRedScore); }
        if (IslandScoreboard.BlueScore < knownBlueScore && !isNewAttempt) { Animator.TrySetTrigger(Anim_OnBlueLosePoint); }
        if (IslandScoreboard.RedScore < knownRedScore && !isNewAttempt) { Animator.TrySetTrigger(Anim_OnRedLosePoint); }
    }

    /// <summary>
    /// Removes any live ball and spawns a new one with the variant and transform of the selected
    /// ball in the island's original grid.
    /// </summary>
    public void ResetBall()
    {
        if (_actualBall != null && !_actualBall.WasDestroyedOrTransformed)
        {
            Level.Controller.RemoveObjectFromGridAndLevel(_actualBall, true, false);
        }

        var originalBall = SelectedBall.GetObject(IslandController.IslandAsset.OriginalGrid);
        var ballToSpawn = new BallObject { VariantId = originalBall.VariantId };

        // The spawned ball is only tracked if placement succeeds; otherwise the old reference
        // stays and the next step tries again.
        if (Grid.PlaceOnImmediate(ballToSpawn, originalBall.Transform))
        {
            _actualBall = ballToSpawn;
        }
    }
}
