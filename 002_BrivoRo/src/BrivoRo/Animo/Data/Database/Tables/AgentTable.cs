/*
 * Table of AgentData keyed by Id that fills missing reward data on each update and removes an
 * agent's checkpoints together with it.
 */
using BrivoRo.Animo.Data.Database.Internal;

namespace BrivoRo.Animo.Data.Database.Tables
{
    public class AgentTable : Table<int, AgentData>
    {
        CheckpointTable Checkpoints => Database.Checkpoints;

        public AgentTable(AnimoDatabase database) : base(database) { }

        /// <summary>
        /// Table.Update calls this before storing, so agents loaded from JSON without rewards get
        /// an empty collection.
        /// </summary>
        public override void Validate(AgentData agentData)
        {
            // Currently only used to make sure null fields are set
            if (agentData.CurrentRewards == null)
                agentData.CurrentRewards = new();
        }
        
        /// <summary>
        /// A null id returns null instead of throwing, so callers can pass optional ids directly.
        /// </summary>
        public AgentData Get(int? id)
        {
            if (id != null)
                return base.Get(id.Value);

            return null;
        }
        
        protected override int GetId(AgentData value)
        {
            return value.Id;
        }

        /// <summary>
        /// One notifier scope spans the agent delete and all of its checkpoint deletes. Returns the
        /// removed agent, or null if none was stored.
        /// </summary>
        public override AgentData Delete(int id)
        {
            using ModificationNotifier _ = GetNotifier();
            // delete data
            var ret = base.Delete(id);
            // delete IO
            Checkpoints.DeleteAgentCheckpoints(id);
            // Also removes any checkpoint keyed with timestamp 0 for this agent; when there is
            // none, Delete just returns null.
            Checkpoints.Delete(new CheckpointId(id, 0));
            return ret;
        }
    }
}
