/*
 * Counts nested modification scopes on a shared DatabaseNotifier. Each construction raises
 * PendingNotifiers and each Dispose lowers it. Only the outermost Dispose flushes the collected
 * PendingNotifications. Notify wraps an item and this scope's table in a Modification.
 */
using System;
using BrivoRo.Animo.Data.Database.Tables;

namespace BrivoRo.Animo.Data.Database.Internal
{
    internal readonly struct ModificationNotifier : IDisposable
    {
        ITable Table { get; }
        DatabaseNotifier DatabaseNotifier { get; }

        public ModificationNotifier(DatabaseNotifier notifier, ITable table = null)
        {
            Table = table;
            DatabaseNotifier = notifier;
            DatabaseNotifier.PendingNotifiers++;
        }

        public void Dispose()
        {
            DatabaseNotifier.PendingNotifiers--;
            if (DatabaseNotifier.PendingNotifiers > 0)
                return;

            // Reached only when the count is zero or below. A negative count means one Dispose too
            // many.
            if (DatabaseNotifier.PendingNotifiers < 0)
                throw new Exception("Notifier has been disposed more than once;");

            DatabaseNotifier.FlushModifications(DatabaseNotifier.PendingNotifications);
        }

        public void Notify(object item, ModificationType modificationType) => DatabaseNotifier.Notify(new Modification(Table, item, modificationType));
    }
}
