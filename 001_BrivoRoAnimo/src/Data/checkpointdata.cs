/*
 * Stores the results of one training checkpoint for an agent: its reward functions, occurrence
 * counts per reward index and per-episode data. It turns these into per-episode mean rewards and
 * occurrences. AgentId, Timestamp and the session id are fixed by the constructor, and Id is
 * derived from the first two.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Data
{
	public class CheckpointData
	{
		public enum MeanTypes
		{
			All,
			Positive,
			Negative
		}

		public CheckpointId Id => new CheckpointId(AgentId, Timestamp);

		public int AgentId { get; private set; }

		public long Timestamp { get; private set; }

		public string TrainingSessionId { get; private set; }

		public float MeanReward { get; set; }

		public List<RewardFunction> RewardFunctions { get; set; }

		public RewardOccurrenceData[] RewardOccurrences { get; set; }

		/// <summary>
		/// Data for each episode.
		/// </summary>
		public EpisodeData[] Episodes { get; set; }

		public int[] OccurrencesByIndex { get; set; }

		public int EpisodeCount => Episodes?.Length ?? 0;

		public CheckpointData(int agentId, long timestamp, string trainingSessionId)
		{
			this.Timestamp = timestamp;
			this.TrainingSessionId = trainingSessionId;
			this.AgentId = agentId;
		}

		/// <summary>
		/// Sums OccurrencesByIndex[i] times Scale over the non-null reward functions and divides by
		/// EpisodeCount; zero-scale functions fall in neither Positive nor Negative. Example:
		/// scales 1 and -2, occurrences 4 and 1, 2 episodes gives All (4-2)/2 = 1, Positive 2,
		/// Negative -1. OccurrencesByIndex must be at least as long as RewardFunctions.
		/// </summary>
		public float GetMeanReward(MeanTypes meanType = MeanTypes.All)
		{
			if (EpisodeCount == 0)
				return 0;

			var total = 0.0f;

			for (int i = 0; i < RewardFunctions.Count; i++)
			{
				var rewardFunction = RewardFunctions[i];
				if (rewardFunction == null)
					continue;

				if (meanType == MeanTypes.Positive && rewardFunction.Scale <= 0)
					continue;
				if (meanType == MeanTypes.Negative && rewardFunction.Scale >= 0)
					continue;

				total += OccurrencesByIndex[i] * rewardFunction.Scale;
			}

			total /= EpisodeCount;
			return total;
		}

		public float MeanRewardByIndex(int i)
		{
			var mean = MeanOccurrencesByIndex(i);

			// When TryGetClass yields null for this index the scale falls back to 0, so the mean
			// reward is 0.
			return mean * (RewardFunctions.TryGetClass(i)?.Scale ?? 0f);
		}

		public float MeanOccurrencesByIndex(int i)
		{
			if (EpisodeCount == 0)
				return 0f;

			// The division happens before ??, so a null from TryGetStruct makes the quotient null
			// and the result 0.
			return OccurrencesByIndex.TryGetStruct(i) / (float)EpisodeCount ?? 0f;
		}
	}
}
