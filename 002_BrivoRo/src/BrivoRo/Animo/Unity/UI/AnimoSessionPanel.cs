/*
 * Shows one stored training session for an agent: a title, a training graph, the session's
 * rewards, and its total steps and length. Each frame it passes SessionId and AgentId to the
 * graph, and the reward list follows the graph's TargetCheckpoint. Rewards, steps and length are
 * reloaded from the checkpoint database only when the agent or session changes. The progress panel
 * reads the step and length fields.
 */
using System;
using TMPro;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoSessionPanel : AnimoPanelElement
    {
        [Header("References")]
        public TextMeshProUGUI Title;
        public int StepCount;
        public TextMeshProUGUI StepCountText;
        public int SessionLengthSecs;
        public TextMeshProUGUI SessionLengthText;
        public TrainingGraph TrainingGraph;
        public RewardList RewardList;

        [Header("Animator")]
        [AnimatorParameter]
        public int Anim_RewardEditMode;

        [Header("State")]
        public string SessionName;
        public string SessionId;
        public int? AgentId;

        AnimoDatabase _db => AnimoSystem.Database;

        string _lastSessionName;
        string _lastSessionId;
        int? _lastAgentId;

        protected override void Update()
        {
            base.Update();
            UpdateTitle();
            UpdateTrainingGraph();
            UpdateRewardList();
        }

        void UpdateTitle()
        {
            if (SessionName == _lastSessionName)
                return;

            Title.text = "Session " + SessionName;
        }

        void UpdateTrainingGraph()
        {
            TrainingGraph.SessionId = SessionId;
            TrainingGraph.AgentId = AgentId;
            TrainingGraph.IsShowing = true;
        }

        void UpdateRewardList()
        {
            RewardList.TargetCheckpoint = TrainingGraph.TargetCheckpoint;
            RewardList.ShowCheckpointResult = true;

            // Comparing against the last loaded pair limits the database reads to one per change.
            // If either value is null, the rewards stay cleared while StepCount and
            // SessionLengthSecs keep their previous values.
            if (AgentId != _lastAgentId || SessionId != _lastSessionId)
            {
                _lastSessionId = SessionId;
                _lastAgentId = AgentId;
                RewardList.Rewards.Clear();
                if (SessionId != null && AgentId != null)
                {
                    _db.Checkpoints.GetAgentRewardsForSession(SessionId, AgentId.Value, RewardList.Rewards);

                    using var _ = PooledList<CheckpointData>.Acquire(out var checkpoints);

                    StepCount = 0;
                    _db.Checkpoints.GetAgentCheckpointsForSession(AgentId.Value, SessionId, checkpoints);

                    // Length is the span from the first to the last checkpoint in list order;
                    // fewer than two checkpoints give 0. For example, checkpoints at 10:00:00 and
                    // 10:05:30 give 330 seconds.
                    if (checkpoints.Count >= 2)
                    {
                        var firstCheckpoint = checkpoints[0];
                        var lastCheckpoint = checkpoints[checkpoints.Count - 1];
                        // Timestamps are UTC ticks, as the sessions and the trainer write them.
                        var firstTimestamp = new DateTime(firstCheckpoint.Timestamp, DateTimeKind.Utc);
                        var lastTimestamp = new DateTime(lastCheckpoint.Timestamp, DateTimeKind.Utc);
                        SessionLengthSecs = Mathf.RoundToInt((float)(lastTimestamp - firstTimestamp).TotalSeconds);
                    }
                    else
                    {
                        SessionLengthSecs = 0;
                    }

                    // Steps are summed over every episode of every checkpoint in the session.
                    foreach (var checkpoint in checkpoints)
                    {
                        foreach (var episode in checkpoint.Episodes)
                        {
                            StepCount += episode.StepCount;
                        }
                    }

                    StepCountText.text = StepCount.ToString();
                    // The c format prints the constant TimeSpan form, so 330 seconds shows as
                    // 00:05:30.
                    if (SessionLengthText)
                        SessionLengthText.text = TimeSpan.FromSeconds(SessionLengthSecs).ToString("c");
                }
            }
        }
    }
}
