/*
 * Value key for a checkpoint made of agent id and timestamp, with value equality, hashing,
 * ordering and a string form.
 */
using System;

namespace BrivoRo.Animo.Data
{
	/// <summary>
	/// Immutable identifier for checkpoint.
	/// Something to keep while culling the underling data file,
	/// letting us not store a list per AgentData. 
	/// </summary>
	public readonly struct CheckpointId : IEquatable<CheckpointId>, IComparable<CheckpointId>
	{
		public readonly int AgentId;
		public readonly long Timestamp;
		
		public CheckpointId(int agentId, long timestamp)
		{
			AgentId = agentId;
			Timestamp = timestamp;
		}

		public bool Equals(CheckpointId other)
		{
			return AgentId == other.AgentId && Timestamp == other.Timestamp;
		}

		public override bool Equals(object obj)
		{
			return obj is CheckpointId other && Equals(other);
		}

		public override int GetHashCode()
		{
			// Parsed as (AgentId * 397) ^ Timestamp's hash, so ids that are Equal always hash
			// alike.
			return AgentId * 397 ^ Timestamp.GetHashCode();
		}

		public static bool operator ==(CheckpointId left, CheckpointId right) => left.Equals(right);
		public static bool operator !=(CheckpointId left, CheckpointId right) => !left.Equals(right);

		/// <summary>
		/// For example, agent 3 with timestamp 1700 prints as "3_1700".
		/// </summary>
		public override string ToString() => $"{AgentId}_{Timestamp}";

		/// <summary>
		/// Orders by AgentId first and then by Timestamp, so a sorted list keeps each agent's
		/// checkpoints together in ascending timestamp order.
		/// </summary>
		public int CompareTo(CheckpointId other)
		{
			var agentIDComparison = AgentId.CompareTo(other.AgentId);
			if (agentIDComparison != 0)
				return agentIDComparison;
			
			return Timestamp.CompareTo(other.Timestamp);
		}
	}
}
