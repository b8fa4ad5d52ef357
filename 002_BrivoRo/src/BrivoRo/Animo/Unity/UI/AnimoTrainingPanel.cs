/*
 * Drives the training view for the selected character. It picks a reward edit mode, points the
 * training graph at the current or last session, and copies the agent's stored rewards into the
 * reward list. Update recomputes all of this each frame and sets the Animator from the mode. Edits
 * made in the reward list come back through its events, which write the agent's CurrentRewards and
 * save the agent through the agents table.
 */
using System.Linq;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Rewards;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoTrainingPanel : AnimoPanelElement
    {
        [Header("References")]
        public TrainingGraph TrainingGraph;
        public RewardList RewardList;

        [Header("Animator")]
        [AnimatorParameter]
        public int Anim_RewardEditMode;

        [Header("State")]
        public RewardEditMode Mode;
        public int? AgentId;
        public string SessionId;
        public bool IsShowingTrainingGraph;

        AnimoDatabase _db => AnimoSystem.Database;
        TrainingSessionManager _tsm => TrainingSessionManager.Instance;
        AnimoUI _ui => AnimoUI.Instance;

        protected override void Awake()
        {
            base.Awake();

            RewardList.RewardAdded += OnRewardAdded;
            RewardList.RewardEdited += OnRewardEdited;
            RewardList.RewardRemoved += OnRewardRemoved;
        }

        protected override void Update()
        {
            base.Update();
            AgentId = _ui.SelectedCharacterId;
            if (AgentId.HasValue)
            {
                // A session the training manager holds for this agent takes priority. Otherwise
                // the last stored session for the agent is shown.
                SessionId = _tsm.GetSessionWithAgent(AgentId);
                if (SessionId == null)
                {
                    SessionId = _db.Checkpoints.GetLastSessionForAgent(AgentId.Value);
                }
            }
            else
            {
                SessionId = null;
            }

            var agent = AgentId != null ? _db.Agents.Get(AgentId) : null;
            var isTraining = AgentId != null ? _tsm.IsAgentTraining(AgentId) : false;
            int? levelIndex = AgentId.HasValue ? LevelManager.GetAgentLocation(AgentId.Value).Item2 : null;
            var atTrainingLevel = LevelManager.Mode == LevelManagerModes.TrainingCloud && levelIndex == LevelManager.TrainingCloud.CurrentIndex;
            // Hidden unless the agent exists and is in the training cloud's current level. There
            // the mode is TrainingRewards while the agent trains and ConfigRewards otherwise.
            Mode = !atTrainingLevel || agent == null
                ? RewardEditMode.Hidden
                : !isTraining
                    ? RewardEditMode.ConfigRewards
                    : RewardEditMode.TrainingRewards;

            // The graph stays visible after training for as long as a past session exists for the
            // agent.
            IsShowingTrainingGraph = isTraining || SessionId != null;

            Animator.TrySetInteger(Anim_RewardEditMode, (int)Mode);

            UpdateTrainingGraph();
            UpdateRewardList();
        }

        void UpdateTrainingGraph()
        {
            TrainingGraph.SessionId = SessionId;
            TrainingGraph.AgentId = AgentId;
            TrainingGraph.IsShowing = IsShowingTrainingGraph;
        }

        void UpdateRewardList()
        {
            RewardList.Mode = Mode;
            RewardList.TargetCheckpoint = TrainingGraph.TargetCheckpoint;
            RewardList.ShowCheckpointResult = TrainingGraph.TargetCheckpoint != null;
            // The list is rebuilt from the stored agent every frame. With no agent found it stays
            // empty.
            RewardList.Rewards.Clear();
            var agentData = _db.Agents.Get(AgentId);
            if (agentData != null)
                RewardList.Rewards.AddRange(agentData.CurrentRewards);
        }

        void OnRewardAdded(int rewardIndex, RewardFunction reward)
        {
            var agent = _db.Agents.Get(AgentId);
            // Pads CurrentRewards with nulls so the slot at rewardIndex exists. For example, a
            // count of 1 and an index of 3 adds slots 1 to 3.
            for (int i = 0; i <= rewardIndex; i++)
            {
                if (agent.CurrentRewards.Count <= i)
                    agent.CurrentRewards.Add(null);
            }
            agent.CurrentRewards[rewardIndex] = reward;
            _db.Agents.Update(agent);
        }

        void OnRewardEdited(int rewardIndex, RewardFunction reward)
        {
            var agent = _db.Agents.Get(AgentId);
            // Uses the same padding as for an added reward, so an edit past the end also creates
            // the slot.
            for (int i = 0; i <= rewardIndex; i++)
            {
                if (agent.CurrentRewards.Count <= i)
                    agent.CurrentRewards.Add(null);
            }
            agent.CurrentRewards[rewardIndex] = reward;
            _db.Agents.Update(agent);
        }

        void OnRewardRemoved(int rewardIndex, RewardFunction reward)
        {
            var agent = _db.Agents.Get(AgentId);
            // Removal sets the slot to null instead of shrinking the list, so the other rewards
            // keep their indexes.
            agent.CurrentRewards[rewardIndex] = null;
            _db.Agents.Update(agent);
        }
    }
}
