using System;
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo
{
    /// <summary>
    /// Contains all the logic for Step execution.
    /// </summary>
    public class SimulationRunner
    {
        private readonly List<Intent> _usedIntents = new();
        private VoxelGrid Grid { get; }
        public readonly List<ISimulationObserver> observers = new();
        
        public SimulationRunner(VoxelGrid grid) => Grid = grid;

        public bool HasStrayIntents => StrayIntents.Count > 0;

        /// <summary>
        /// These are intents added outside a step. They run at the start of the next Simulate or on
        /// FlushStrayIntents.
        /// </summary>
        public List<Intent> StrayIntents { get; } = new();
        public ReadOnlyList<Intent> Intents => _usedIntents;

        /// <summary>
        /// Calculates and executes all the intents for the current step.
        /// </summary>
        public void Simulate()
        {
            // Stray intents run before the object snapshot, so objects they destroy or transform
            // get no calls this step.
            ExecuteIntents(StrayIntents);
            // Get the list of grid objects in the grid
            using var _ = PooledList<GridObject>.Acquire(out var objectList);
            // The same snapshot is used for PrepareForStep, CalculateMainIntents and OnAfterStep.
            // Objects created during the step get none of these calls until the next step.
            foreach (var o in Grid.ObjectsOnGrid)
                if (!o.WasDestroyedOrTransformed)
                    objectList.Add(o);

            // Call PrepareForStep in each grid object in the grid
            foreach (var gridObject in objectList)
                gridObject.PrepareForStep();

            // Get the list of main intents
            foreach (var intent in _usedIntents)
                intent.Recycle();
            _usedIntents.Clear();

            using var _2 = PooledList<Intent>.Acquire(out var mainIntents);
            foreach (var gridObject in objectList)
            {
                gridObject.CalculateMainIntents(mainIntents);
            }

            // Execute the main intents
            ExecuteIntents(mainIntents);

            // Call OnAfterStep in each grid object in the grid
            foreach (var gridObject in objectList)
            {
                gridObject.OnAfterStep();
            }

            // Notify the observers
            foreach (var observer in observers)
            {
                observer.OnStepCompleted(Grid);
            }
        }

        /// <summary>
        /// Execute intents that were added from outside a simulation step.
        /// </summary>
        public void FlushStrayIntents()
        {
            ExecuteIntents(StrayIntents);
        }

        public void ExecuteIntents(List<Intent> intentQueue)
        {
            while (intentQueue.Count > 0)
            {
                // The queue is sorted again on every pass because child intents are appended at
                // the end and must run in priority order.
                intentQueue.Sort(IntentPriorities.EarlyToLateComparer);
                var priority = intentQueue[0].Priority;
                using var _ = PooledSet<Intent>.Acquire(out var priorityBatch);
                var i = 0;
                for (; i < intentQueue.Count; i++)
                {
                    var intent = intentQueue[i];
                    if (intent.Priority != priority) break;

                    if (intent.IntentState == Intent.States.Cancelled)
                    {
                        // Cancelled intents skip execution but still go into _usedIntents, so the
                        // Find and Get queries see them until the next step recycles them.
                        _usedIntents.Add(intent);
                    }
                    else
                    {
                        priorityBatch.Add(intent);
                    }
                }

                // Hard delete all the processed intents
                intentQueue.RemoveRange(0, i);

                ExecutePriorityBatch(priorityBatch, intentQueue);

                foreach (var intent in priorityBatch)
                    _usedIntents.Add(intent);
            }
        }

        private void ExecutePriorityBatch(
            HashSet<Intent> priorityBatch, List<Intent> intentQueue)
        {
            if (priorityBatch.Count == 0) return;

            // Every intent in the batch has the same Priority, so one member's value stands for
            // all.
            var intentPriority = priorityBatch.SingleOrDefault().Priority;
            if (priorityBatch.Count == 1)
            {
                ExecuteIntent(priorityBatch.SingleOrDefault(), intentQueue);
            }
            else
            {
                using var _ = PooledDict<Intent, HashSet<Intent>>.Acquire(out var conflictingActions);
                AllocateConflictSets(priorityBatch, conflictingActions);
                // Intents that share no cell with another run on their own, before any conflict
                // set.
                if (conflictingActions.Count != priorityBatch.Count)
                {
                    foreach (var intent in priorityBatch)
                    {
                        if (!conflictingActions.ContainsKey(intent))
                            ExecuteIntent(intent, intentQueue);
                    }
                }

                if (conflictingActions.Count == 0) return;

                using var _2 = PooledSet<HashSet<Intent>>.Acquire(out var conflictSets);
                // Many intents map to the same set, so the sets are deduplicated first. Otherwise
                // a set would be resolved and returned to the pool more than once.
                foreach (var (_, intentConflictSet) in conflictingActions)
                {
                    conflictSets.Add(intentConflictSet);
                }

                foreach (var intentConflictSet in conflictSets)
                {
                    ExecuteConflictSet(intentPriority, intentQueue, intentConflictSet);
                }

                // Return the hash sets to the pool:
                foreach (var intentConflictSet in conflictSets)
                {
                    PooledSet<Intent>.Return(intentConflictSet);
                }
            }
        }

        private void ExecuteConflictSet(
            float priority, List<Intent> intentQueue, HashSet<Intent> conflictSet)
        {
            // Resolvers are keyed by the exact float priority of the batch.
            var conflictResolver = Grid.Config.ConflictResolvers.TryGetValue(priority, out var resolver)
                ? resolver
                : null;

            if (conflictResolver == null)
            {
                // Without a resolver, every intent in the set is cancelled. The warning is skipped
                // only for priority -4.
                if (priority != IntentPriorities.TerminalPriority)
                {
                    AnimoLogger.LogWarning($"Conflicting intent has no resolver for priority {priority}");
                }
                foreach (var intent in conflictSet)
                    intent.Cancel();
                return;
            }

            // The resolver receives a pooled list copy of the set.
            using var pooledCopy = conflictSet.GetPooledCopy(null);
            var list = pooledCopy.List;
            conflictResolver(list);
            foreach (var intent in list)
            {
                if (intent.IntentState == Intent.States.Executed)
                {
                    foreach (var observer in observers)
                    {
                        // Each observer is guarded on its own, so one throwing observer does not
                        // stop the rest or the queuing of children.
                        try
                        {
                            observer.OnIntentExecuted(intent);
                        }
                        catch (Exception e)
                        {
                            AnimoLogger.LogException(e);
                        }
                    }
                }
            }

            using var _2 = PooledSet<Intent>.Acquire(out var childIntents);
            foreach (var intent in list)
            {
                // The resolver must leave every intent executed or cancelled. An intent still in
                // Reset is an error.
                if (intent.IntentState == Intent.States.Reset)
                    throw new InvalidOperationException("Resolver failed to execute or cancel " +
                                                        "some of the conflicts");
                foreach (var childIntent in intent.ChildIntents)
                {
                    // A child must have a strictly lower priority value than its parent. This
                    // means the queue always shrinks towards later priorities and cannot loop at
                    // one level.
                    if (childIntent.Priority >= priority)
                        throw new Exception($"Intent `{childIntent}` (priority: {childIntent.Priority}) is an invalid child of" +
                                            $" intent with priority {priority}, as it must have a lower priority");
                    childIntents.Add(childIntent);
                }
            }

            // Children go through a set, so a child shared by several intents is queued only once.
            foreach (var childIntent in childIntents)
            {
                intentQueue.Add(childIntent);
            }
        }

        /// <summary>
        /// Executes the given intent and adds its child intents to the queue.
        /// </summary>
        /// <param name="intent">The intent to execute.</param>
        /// <param name="intentQueue">The intent queue.</param>
        private void ExecuteIntent(Intent intent, List<Intent> intentQueue)
        {
            if (intent.IntentState == Intent.States.Cancelled) return;
            var priority = intent.Priority;
            if (intent.Source == null)
                AnimoLogger.LogError($"Intent source is not set up in intent {intent.GetType().Name}");
            // An exception from Execute or from any observer is logged, and this intent's children
            // are then never queued.
            try
            {
                intent.Execute();
                foreach (var observer in observers)
                {
                    observer.OnIntentExecuted(intent);
                }
            }
            catch (Exception e)
            {
                AnimoLogger.LogException(e);
                return;
            }

            foreach (var childIntent in intent.ChildIntents)
            {
                if (childIntent == null) continue;
                if (childIntent.Priority >= priority)
                    throw new Exception($"Intent `{childIntent}` (priority: {childIntent.Priority}) is an invalid child of" +
                                        $" `{intent}` (priority: {intent.Priority}), as it must have a lower priority");
                intentQueue.Add(childIntent);
            }
        }

        private void AllocateConflictSets(
                        HashSet<Intent> priorityBatch, 
                        Dictionary<Intent, HashSet<Intent>> outConflictSets)
        {
            // The first intent to claim a cell keeps it in the map, and later ones merge with it.
            // Merging is transitive. If A covers (0,0) and (1,0), B covers (1,0), and C covers
            // (0,0) and (2,0), then all three end in one set.
            using var _ = PooledDict<Vec2Int, Intent>.Acquire(out var cellToIntentMap);
            using var _2 = PooledList<Vec2Int>.Acquire(out var list);
            foreach (var intent in priorityBatch)
            {
                // Get a list of affected cells
                list.Clear();
                intent.CalculateAffectedCells(list);

                // Iterate through each cell
                foreach (var vec2Int in list)
                {
                    // Do we already have an intent in this cell?
                    var found = cellToIntentMap.TryGetValue(vec2Int, out var existingIntent);

                    // If not, map this intent to the cell and continue
                    if (!found) cellToIntentMap[vec2Int] = intent;
                    else
                    {
                        // We already have an intent in this cell. We need to create or update conflict sets
                        MergeOrAllocateConflictSet(existingIntent, intent, outConflictSets);
                    }
                }
            }
        }

        /// <summary>
        /// Adds two intents to the same conflict set. If the conflict sets for each intent are separate, they
        /// will get merged otherwise.
        /// </summary>
        private static void MergeOrAllocateConflictSet(
            Intent intentA, Intent intentB,
            Dictionary<Intent, HashSet<Intent>> outConflictSets)
        {
            var setA = outConflictSets.TryGetValue(intentA, out var hashSetA) ? hashSetA : null;
            var setB = outConflictSets.TryGetValue(intentB, out var hashSetB) ? hashSetB : null;

            switch (setA, setB)
            {
                // If both sets don't exist, allocate a new set and
                // set them both as conflict sets
                case (null, null):
                {
                    var set = PooledSet<Intent>.Get();

                    set.Add(intentA);
                    set.Add(intentB);

                    outConflictSets[intentA] = set;
                    outConflictSets[intentB] = set;
                    return;
                }

                // If the set for a exists, add b to the set and 
                // set B conflict set
                case (_, null):
                {
                    setA.Add(intentB);
                    outConflictSets[intentB] = setA;
                    return;
                }

                // If the set for b exists, add a to the set and 
                // set A conflict set
                case (null, _):
                {
                    setB.Add(intentA);
                    outConflictSets[intentA] = setB;
                    return;
                }

                // If the sets are the same, do nothing
                case ({ } q, { } w) when q == w:
                    return;

                // If the sets are different, merge them
                case ({ } q, { } w):
                {
                    // q is folded into w and every member is remapped to w before q goes back to
                    // the pool. This leaves no dictionary entry pointing at a returned set.
                    foreach (var intent in q) w.Add(intent);
                    foreach (var intent in w) outConflictSets[intent] = w;

                    PooledSet<Intent>.Return(q);
                    break;
                }
            }
        }

        /// <summary>
        /// Gets all the intents currently issued by a grid object.
        /// </summary>
        public void GetIntentsIssuedBy(GridObject gridObject, List<Intent> outIntents)
        {
            foreach (var intent in _usedIntents)
            {
                if (intent.Source == gridObject) outIntents.Add(intent);
            }
        }

        /// <summary>
        /// Gets all the intents that are currently caused by a grid object.
        /// </summary>
        public void GetIntentsCausedBy(GridObject gridObject, List<Intent> outIntents)
        {
            foreach (var intent in _usedIntents)
            {
                if (intent.WasCausedBy(gridObject)) outIntents.Add(intent);
            }
        }

        /// <summary>
        /// Returns the first match in execution order, or null when none match.
        /// </summary>
        public T FindIntent<T>(Func<T,bool> selector = null) where T : Intent
        {
            foreach (var intent in _usedIntents)
            {
                if (intent is not T a) continue;
                if (selector != null && !selector.Invoke(a)) continue;
                return a;
            }

            return default;
        }

        /// <summary>
        /// outIntents may be null to only count the matches.
        /// </summary>
        public int FindIntents<T>(List<T> outIntents, Func<T,bool> selector = null) where T : Intent
        {
            int count = 0;
            foreach (var intent in _usedIntents)
            {
                if (intent is not T a) continue;
                if (selector != null && !selector.Invoke(a)) continue;
                count++;
                outIntents?.Add(a);
            }

            return count;
        }
    }
}
