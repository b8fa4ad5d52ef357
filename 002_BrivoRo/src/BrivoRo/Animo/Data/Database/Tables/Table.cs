/*
 * Generic in-memory table keyed by the id that each subclass extracts with GetId. Update, Delete
 * and Clear change the dictionary inside a notifier scope from the owning AnimoDatabase and report
 * each change with its kind. The database later persists the batch and calls back through
 * ITable.OnModification, which raises TableModified for subscribers. Validate is the subclass hook
 * run on every Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrivoRo.Animo.Data.Database.Internal;

namespace BrivoRo.Animo.Data.Database.Tables
{
    public abstract class Table<TKey, TValue> : IEnumerable<TValue>, ITable where TKey : IEquatable<TKey> where TValue : class
    {
        protected abstract TKey GetId(TValue value);
        
        public AnimoDatabase Database { get; }
        public event ModificationSubscriber<TValue> TableModified;

        public IReadOnlyDictionary<TKey, TValue> Items => _itemDict;
        private readonly Dictionary<TKey, TValue> _itemDict;

        protected Table(AnimoDatabase database)
        {
            this.Database = database;
            _itemDict = new Dictionary<TKey, TValue>();
        }

        public virtual TValue Get(TKey id)
        {
            // For value-type keys this check is always false. A missing id returns null rather
            // than throwing.
            if (id == null)
                return null;
            if (!_itemDict.TryGetValue(id, out TValue value))
                return null;
            return value;
        }
        
        public virtual TValue Update(TValue newItem)
        {
            using var notifier = GetNotifier();
            var oldItem = Get(GetId(newItem));
            // The kind is decided by reference. The same object already stored is an in-place
            // Update, no stored item is an Insert, and a different object under the same id is a
            // Replace. For example, storing X, changing one of its fields and calling Update(X)
            // again gives Update.
            var modificationType = oldItem == newItem ? ModificationType.Update : (oldItem == null ? ModificationType.Insert : ModificationType.Replace);
            // Validate runs on every change, including in-place updates where the map is left
            // alone, and before the map changes, so an item that fails it is not stored.
            Validate(newItem);
            if (modificationType != ModificationType.Update)
            {
                _itemDict[GetId(newItem)] = newItem  ;
            }
            notifier.Notify(newItem, modificationType);
            return newItem;
        }

        public virtual TValue Delete(TKey id)
        {
            using var notifier = GetNotifier();
            var item = Get(id);
            // A missing id returns null and reports nothing.
            if (item == null)
                return null;
            _itemDict.Remove(id);
            notifier.Notify(item, ModificationType.Delete);
            return item;
        }

        public virtual void Validate(TValue data)
        {
            // Nothing by default
        }

        public virtual void Clear()
        {
            using var notifier = GetNotifier();
            // Every stored item is reported as deleted before the map is emptied, so the database
            // also deletes its files and listeners hear each removal.
            foreach (var item in this)
            {
                notifier.Notify(item, ModificationType.Delete);
            }
            _itemDict.Clear();
        }

        private protected ModificationNotifier GetNotifier()
        {
            return Database.GetNotifier(this);
        }

        void ITable.OnModification(object item, ModificationType modificationType)
        {
            if (TableModified == null)
                return;
            foreach (var listener in TableModified.GetInvocationList())
            {
                try
                {
                    (listener as ModificationSubscriber<TValue>)?.Invoke((TValue)item, modificationType);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    // After logging, the exception is rethrown, so later listeners are not invoked
                    // and the database's listener loop, which has no catch, stops as well.
                    throw;
                }
            }
        }


        /// <summary>
        /// Returning the struct enumerator lets foreach over a table avoid an allocation; the
        /// interface versions below box the same enumerator.
        /// </summary>
        public Dictionary<TKey, TValue>.ValueCollection.Enumerator GetEnumerator()
        {
            return _itemDict.Values.GetEnumerator();
        }

        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
        {
            return _itemDict.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _itemDict.Values.GetEnumerator();
        }
    }
}
