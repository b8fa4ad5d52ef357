/*
 * Collects reward occurrences and episode lengths for an agent and turns them into a
 * CheckpointData summary. AddReward buffers occurrences for the episode in progress.
 * OnEpisodeEnded moves them into the completed set and records the episode's step count.
 * OnCheckpointCreated builds a checkpoint from the completed episodes only, then resets the
 * counters so the unfinished episode carries over as episode 0 of the next checkpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Tools
{
    public class AgentCheckpointAccumulator
    {
        /// <summary>
        /// Occurrences from completed episodes since the last checkpoint; these go into the next
        /// checkpoint.
        /// </summary>
        private readonly List<RewardOccurrenceData> _pastOccurrences = new();
        /// <summary>
        /// Occurrences in the episode still running; they stay here through checkpoints until
        /// OnEpisodeEnded.
        /// </summary>
        private readonly List<RewardOccurrenceData> _pendingOccurrences = new();
        private readonly List<int> _episodeLengths = new();
        /// <summary>
        /// Index of the running episode, counted from the last checkpoint.
        /// </summary>
        private int _episode = 0;
        
        public void AddReward(int index, int stepCount)
        {
            _pendingOccurrences.Add(new RewardOccurrenceData
            {
                Episode = _episode,
                RewardIndex = index,
                Step = stepCount,
            });
        }

        public void OnEpisodeEnded(int stepCount)
        {
            _pastOccurrences.AddRange( _pendingOccurrences );
            _pendingOccurrences.Clear();
            _episodeLengths.Add(stepCount);
            _episode++;
        }

        public CheckpointData OnCheckpointCreated(long checkpointTimestamp, int agentId, string sessionId, List<RewardFunction> rewards)
        {
            CheckpointData result = CreateCheckpoint(agentId, checkpointTimestamp, sessionId, rewards, _pastOccurrences, _episodeLengths);
            _pastOccurrences.Clear();
            // Completed episodes are renumbered from 0, so pending occurrences shift down by that
            // count. For example, after 3 finished episodes, a pending occurrence with Episode 3
            // becomes Episode 0 and matches the first entry of the next checkpoint's Episodes.
            int episodeOffset = _episode;
            _episode = 0;
            _episodeLengths.Clear();
            for (int i = 0; i < _pendingOccurrences.Count; i++)
            {
                RewardOccurrenceData occ = _pendingOccurrences[i];
                occ.Episode -= episodeOffset;
                // The element is read, changed and stored back into the list, so the new Episode
                // value is kept in the list.
                _pendingOccurrences[i] = occ;
            }
            return result;
        }

        /// <summary>
        /// Returns null, after printing the stack trace, if anything throws. For example, an
        /// occurrence whose Episode or RewardIndex falls outside the arrays built here causes an
        /// out-of-range exception.
        /// </summary>
        private static CheckpointData CreateCheckpoint(int agentId, long timestamp, string trainingSessionId, List<RewardFunction> rewards, List<RewardOccurrenceData> occurrences, 
            IReadOnlyList<int> episodeLengths)
        {
            try
            {
                CheckpointData data = new(agentId, timestamp, trainingSessionId)
                {
                    RewardOccurrences = occurrences?.ToArray() ?? Array.Empty<RewardOccurrenceData>(),
                    RewardFunctions = rewards ?? new(),
                };
                data.OccurrencesByIndex = new int[data.RewardFunctions.Count];
                int episodeCount = episodeLengths?.Count ?? 0;
                data.Episodes = new EpisodeData[episodeCount];
                for (int e = 0; e < episodeCount; e++)
                {
                    EpisodeData episode = data.Episodes[e] = new();
                    episode.StepCount = episodeLengths[e];
                    episode.OccurrencesByIndex = new int[data.RewardFunctions.Count];
                    for (int i = 0; i < data.RewardFunctions.Count; i++)
                    {
                        episode.OccurrencesByIndex[i] = 0;
                    }
                }

                foreach (RewardOccurrenceData occ in data.RewardOccurrences)
                {
                    EpisodeData episode = data.Episodes[occ.Episode];
                    episode.OccurrencesByIndex[occ.RewardIndex]++;
                    data.OccurrencesByIndex[occ.RewardIndex]++;
                    // Each occurrence adds its reward function's Scale, or 0 when that function is
                    // null. For example, with scale 1.5 occurring twice in episode 0 and once in
                    // episode 1, the totals are 3.0 and 1.5, and MeanReward is 2.25.
                    episode.TotalReward += data.RewardFunctions[occ.RewardIndex]?.Scale ?? 0;
                }
                data.MeanReward = data.Episodes.Length < 1 ? 0f : data.Episodes.Average(episode => episode.TotalReward);
                return data;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                return null;
            }
            
        }
    }
}
