using System.Collections.Generic;
using System.Linq.Expressions;
using BrivoRo.Animo.Data.Database.Tables;

namespace BrivoRo.Animo.Data.Database.Internal
{
    // This system exists to ensure data doesn't become desynced in case on incomplete block
    // should the user make a change to a table, with the intent of changing another table 
    // before the notifier is flushed, and a Database save is triggered, the first table changed
    // will be saved to disk to ensure consistency

    internal class DatabaseNotifier
    {
        private readonly AnimoDatabase _database;
        /// <summary>
        /// Counts the open notifier scopes; the changes are meant to flush only when the outermost
        /// scope closes.
        /// </summary>
        internal int PendingNotifiers;
        internal readonly List<Modification> PendingNotifications = new();
        public DatabaseNotifier(AnimoDatabase database)
        {
            _database = database;
        }
        
        /// <summary>
        /// The shared list is cleared after the flush. If the caller passes that same list, it must
        /// not be kept past this call.
        /// </summary>
        internal void FlushModifications(List<Modification> pendingNotifications)
        {
            _database.OnNotifierFlushed(pendingNotifications);
            PendingNotifications.Clear();
        }

        internal void Notify(Modification modification)
        {
            PendingNotifications.Add(modification);
        }
    }

    /// <summary>
    /// One queued change: the table it came from, which may be null, the item, and the kind of
    /// change.
    /// </summary>
    internal readonly struct Modification
    {
        public ITable Table { get; }
        public object Item { get; }
        public ModificationType ModificationType { get; }

        public Modification(ITable table, object item, ModificationType modificationType)
        {
            Table = table;
            Item = item;
            ModificationType = modificationType;
        }
    }
}
