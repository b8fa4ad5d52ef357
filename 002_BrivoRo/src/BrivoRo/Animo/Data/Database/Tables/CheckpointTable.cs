/*
 * Stores checkpoint records keyed by CheckpointId and keeps two secondary indexes, one per agent
 * and one per training session, each a SortedSet ordered by CheckpointId comparison. Update and
 * Delete keep the main table and both indexes in step inside one notifier scope. The query methods
 * read only from the indexes, walking them in sorted order or in reverse. Records are insert-only:
 * Update refuses an id that is already stored, so replacing a record means Delete and then Update.
 * Query methods append to the caller's list, which may be null when only the returned count is
 * needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Data.Database.Internal;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Data.Database.Tables
{
    public class CheckpointTable : Table<CheckpointId, CheckpointData>
    {
        private AgentTable AgentTable => Database.Agents;
        
        /// <summary>
        /// A key stays in this index only while its set is non-empty, because RemoveFromCache drops
        /// sets that become empty.
        /// </summary>
        private readonly Dictionary<int, SortedSet<CheckpointData>> _checkpointsByAgent =
            new Dictionary<int, SortedSet<CheckpointData>>();
        /// <summary>
        /// Keyed by TrainingSessionId, so one set can hold checkpoints from several agents.
        /// </summary>
        private readonly Dictionary<string, SortedSet<CheckpointData>> _checkpointsBySession =
            new Dictionary<string, SortedSet<CheckpointData>>();

        public CheckpointTable(AnimoDatabase database) : base(database) { }

        public CheckpointData Get(int agentId, long checkpointTimestamp)
        {
            return Get(new CheckpointId(agentId, checkpointTimestamp));
        }
        
        public CheckpointData Get(CheckpointId? id)
        {
            if (id == null)
                return null;
            
            return base.Get(id.Value);
        }

        /// <summary>
        /// Both checks run before base.Update, so a rejected checkpoint changes neither the table
        /// nor the indexes.
        /// </summary>
        public override CheckpointData Update(CheckpointData cp)
        {
            using var _ = GetNotifier();
            if (AgentTable.Get(cp.AgentId) == null)
                throw new ArgumentException("Checkpoint Agent not found");
            if (Get(cp.Id) != null)
                throw new Exception("Checkpoint already exists. Delete first if replacing");
            base.Update(cp);
            
            // Add to agent index
            if (cp.AgentId != 0)
                AddToCache(_checkpointsByAgent, cp.AgentId, cp);
            // Add to session index
            if (!string.IsNullOrEmpty(cp.TrainingSessionId))
                AddToCache(_checkpointsBySession, cp.TrainingSessionId, cp);
            
            return cp;
        }

        public override CheckpointData Delete(CheckpointId checkpointId)
        {
            using var notifier = GetNotifier();
            
            // Delete from main storage
            var item = base.Delete(checkpointId);
            // An id that is not stored returns null and leaves the indexes untouched.
            if (item == null)
                return null;
            
            // Delete from agent index
            if (item.AgentId != 0)
                RemoveFromCache(_checkpointsByAgent, item.AgentId, item);
            // Delete from session index
            if (!string.IsNullOrEmpty(item.TrainingSessionId))
                RemoveFromCache(_checkpointsBySession, item.TrainingSessionId, item);

            return item;
        }

        /// <summary>
        /// base.Clear notifies a Delete for each record before the indexes are emptied.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _checkpointsByAgent.Clear();
            _checkpointsBySession.Clear();
        }

        /// <summary>
        /// Only consecutive duplicates are collapsed while walking the agent's sorted checkpoints.
        /// For example, sessions A, A, B, A yield A, B, A and a count of 3. Leading checkpoints
        /// with a null session are skipped, because lastSess starts as null.
        /// </summary>
        public int GetAgentSessions(int agentId, List<string> outList)
        {
            if (!_checkpointsByAgent.ContainsKey(agentId))
                return 0;
            var count = 0;
            string lastSess = null;
            foreach (var data in _checkpointsByAgent[agentId])
            {
                if (data.TrainingSessionId == lastSess)
                    continue;
                lastSess = data.TrainingSessionId;
                outList?.Add(data.TrainingSessionId);
                count++;
            }    
            return count;
        }

        public int GetSessionCheckpoints(string sessionId, List<CheckpointData> outList)
        {
            // A null id returns 0 here, because Dictionary.ContainsKey throws on a null key.
            if (sessionId == null)
                return 0;
            
            if (!_checkpointsBySession.ContainsKey(sessionId))
                return 0;
            
            var count = 0;
            foreach (var data in _checkpointsBySession[sessionId])
            {
                outList?.Add(data);
                count++;
            }    
            return count;
        }
        
        public int GetAgentCheckpoints(int agentId, List<CheckpointData> outList)
        {
            if (!_checkpointsByAgent.ContainsKey(agentId))
                return 0;
            
            var count = 0;
            foreach (var data in _checkpointsByAgent[agentId])
            {
                outList?.Add(data);
                count++;
            }    
            return count;
        }

        /// <summary>
        /// Scans the whole session set and keeps only this agent's entries.
        /// </summary>
        public int GetAgentCheckpointsForSession(int agentId, string sessionId, List<CheckpointData> outList = null)
        {
            if (sessionId == null)
                return 0;
            
            if (!_checkpointsBySession.ContainsKey(sessionId))
                return 0;
            
            var count = 0;
            foreach (var data in _checkpointsBySession[sessionId])
            {
                if (data.AgentId == agentId)
                {
                    outList?.Add(data);
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Walks the agent's set backwards from its last entry and stops at the first checkpoint
        /// whose session differs. For example, sessions A, B, B give the two B checkpoints and a
        /// count of 2.
        /// </summary>
        public int GetAgentCheckpointsForLastSession(int agentId, List<CheckpointData> outList = null)
        {
            if (!_checkpointsByAgent.ContainsKey(agentId))
                return 0;

            var count = 0;
            string session = null;
            foreach (var data in _checkpointsByAgent[agentId].Reverse())
            {
                session ??= data.TrainingSessionId;
                if (data.TrainingSessionId != session)
                    break;
                outList?.Add(data);
                count++;
            }

            return count;
        }
        
        public string GetLastSessionForAgent(int agentId)
        {
            if (!_checkpointsByAgent.ContainsKey(agentId))
                return null;

            // The session of the last entry in sorted order, or null if that entry has none.
            return _checkpointsByAgent[agentId].LastOrDefault()?.TrainingSessionId;
        }

        /// <returns>Count of RewardFunctions present</returns>
        public int GetAgentRewardsForSession(string sessionId, int agentId, List<RewardFunction> outRewards)
        {
            if (!_checkpointsBySession.ContainsKey(sessionId))
                return 0;
            var count = 0;
            // Only the first matching checkpoint in sorted order supplies the rewards, and the
            // break stops after it. The count is therefore that one checkpoint's RewardFunctions
            // count, not a total over the session.
            foreach (var data in _checkpointsBySession[sessionId])
            {
                if (data.AgentId == agentId)
                {
                    foreach (var reward in data.RewardFunctions)
                    {
                        count++;
                        outRewards?.Add(reward);
                    }
                    break;
                }
            }

            return count;
        }
        
        public bool AgentHasCheckpointsForSession(int agentId, string sessionId)
        {
            if (sessionId == null)
                return false;
            
            if (!_checkpointsBySession.ContainsKey(sessionId))
                return false;

            // Returns true at the first match found from the end of the set.
            foreach (var data in _checkpointsBySession[sessionId].Reverse())
            {
                if (data.AgentId == agentId)
                {
                    return true;
                }
            }

            return false;
        }

        protected override CheckpointId GetId(CheckpointData value)
        {
            return value.Id;
        }
        
        /// <summary>
        /// Scans every stored checkpoint rather than the agent index, so records left out of the
        /// index because their AgentId is 0 are still found when id is 0.
        /// </summary>
        public void DeleteAgentCheckpoints(int id)
        {
            using PooledList<CheckpointId> buffer = PooledList<CheckpointId>.Acquire();
            // Ids are collected first because Delete removes entries from Items, and changing a
            // Dictionary while enumerating it throws InvalidOperationException.
            foreach (var data in Items.Values)
            {
                if (data.AgentId == id)
                    buffer.List.Add(data.Id);
            }

            foreach (var cpId in buffer.List)
            {
                Delete(cpId);
            }
        }

        // INDEXING UTILITIES
        private static readonly Comparer<CheckpointData> CheckpointComparer = Comparer<CheckpointData>.Create((a, b) => a.Id.CompareTo(b.Id));
        /// <summary>
        /// Creates the key's set on first use. SortedSet.Add ignores a value that compares equal to
        /// one already present, so two records with equal ids are indexed only once.
        /// </summary>
        private static void AddToCache<TKey>(Dictionary<TKey, SortedSet<CheckpointData>> cache, TKey key, CheckpointData value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (!cache.TryGetValue(key, out var matching))
                matching = null;
            if (matching == null)
                matching = cache[key] = new SortedSet<CheckpointData>(CheckpointComparer);
            
             matching.Add( value );
        }

        /// <summary>
        /// Removal matches by CheckpointComparer, that is by id.
        /// </summary>
        private static void RemoveFromCache<TKey>(Dictionary<TKey, SortedSet<CheckpointData>> cache, TKey key, CheckpointData value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (!cache.TryGetValue(key, out var matching)) return;
            matching.Remove( value );
            if (matching.Count == 0)
                cache.Remove(key);
        }
    }
}
