/*
 * Moves an actor one cell forward and resolves a batch of simultaneous walks. A single walk
 * records its start and end positions and classifies the move by its height change. ResolveWalk
 * cancels non-walks and walks sharing a target cell, then runs walks into unoccupied cells at
 * once. It costs the rest by how many walks block them in a chain and cancels those caught in or
 * chained into loops. The remainder execute in an order sorted by those costs.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using System.Linq;

namespace BrivoRo.Animo.Intents
{
    public class WalkIntent : Intent
    {
        public Actor Source => (Actor)base.Source;
        public override float Priority => IntentPriorities.CharacterWalk;
        public MoveResults MoveResult { get; private set; }
        
        public Vec3Int StartPosition;
        public Vec3Int EndPosition;
        public Vec3Int MoveDelta => EndPosition - StartPosition;
        
        /// <summary>
        /// Computed on each read from the actor's current cell and facing, not stored; ResolveWalk
        /// uses it to match walks against each other.
        /// </summary>
        public Vec2Int TargetCell => Source.Transform.FrontCell;

        protected override void OnRecycle()
        {
            base.OnRecycle();
            MoveResult = MoveResults.Fail;
            StartPosition = Vec3Int.Zero;
            EndPosition = Vec3Int.Zero;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(Source.Position.XZ);
            outAffectedCells.Add(Source.Transform.FrontCell);
        }

        /// <summary>
        /// A cancelled walk sets both positions to its current one, so its MoveDelta is zero.
        /// </summary>
        protected override void OnCancel()
        {
            base.OnCancel();
            StartPosition = Source.Position;
            EndPosition = Source.Position;
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            StartPosition = Source.Position;

            var canWalk = Source.CanWalkForward();
            MoveResult = MoveResults.Fail;
            if (canWalk)
            {
                var frontCell = Source.Transform.FrontCell;

                var tryMove = Source.TryMove(frontCell, outChildIntents);

                // Example: starting at Y = 2, a move to Y = 3 gives ClimbUp, one to Y = 2 gives
                // Success, and one to Y = 1 gives ClimbDown.
                MoveResult = tryMove
                    ? ((Source.Position.Y - StartPosition.Y) switch
                    {
                        > 0 => MoveResults.ClimbUp,
                        0 => MoveResults.Success,
                        _ => MoveResults.ClimbDown
                    })
                    : MoveResults.Fail;

                EndPosition = Source.Position;
            }
        }

        /// <summary>
        /// Static table shared by all calls: ResolveWalk clears and refills CostDict, then sorts
        /// with this comparer, which is built over that same dictionary.
        /// </summary>
        private static readonly DictionaryComparer<WalkIntent, int> CostComparer =
            new DictionaryComparer<WalkIntent, int>(new Dictionary<WalkIntent, int>(), int.MaxValue);

        public static void ResolveWalk(List<Intent> originalIntents)
        {
            using var walkIntentsPooledSet = PooledSet<WalkIntent>.Acquire(out var walkIntents);

            foreach (var intent in originalIntents)
            {
                // Any intent that is not a walk is cancelled outright; only walks take part in the
                // resolution.
                if (!(intent is WalkIntent walkIntent))
                {
                    intent.Cancel();
                }
                else
                    walkIntents.Add(walkIntent);
            }

            using var walkIntentsToCancel = PooledSet<WalkIntent>.Acquire(out var intentsToCancel);

            using var targetedIntentsDictPooled =
                PooledDict<Vec2Int, WalkIntent>.Acquire(out var targetedIntentsDict);

            foreach (var walkIntent in walkIntents)
            {
                // Example: walks A and B both facing cell (3, 4) are both cancelled, and a third
                // walk facing that cell is cancelled too because it also meets the stored one.
                if (targetedIntentsDict.TryGetValue(walkIntent.TargetCell, out var alreadyTargeted))
                {
                    intentsToCancel.Add(walkIntent);
                    intentsToCancel.Add(alreadyTargeted);
                }
                else
                {
                    targetedIntentsDict[walkIntent.TargetCell] = walkIntent;
                }
            }

            foreach (var intent in intentsToCancel)
                intent.Cancel();

            walkIntents.RemoveWhere(it => it.IntentState == States.Cancelled);

            using var depDictPooled = PooledDict<WalkIntent, WalkIntent>.Acquire(out var depDict);

            // The dictionary is reused with a new meaning: each surviving walk's current cell maps
            // to that walk, and Add requires those cells to be distinct.
            targetedIntentsDict.Clear();

            foreach (var intent in walkIntents)
                targetedIntentsDict.Add(intent.Source.Cell, intent);

            foreach (var targetingIntent in walkIntents)
            {
                // A walk whose target cell holds no surviving walker executes immediately;
                // otherwise it is recorded as depending on the walk standing in that cell.
                if (!targetedIntentsDict.TryGetValue(targetingIntent.TargetCell,
                    out var targetedByIntent))
                {
                    targetingIntent.Execute();
                }
                else
                    depDict.Add(targetingIntent, targetedByIntent);
            }

            using var visitedSetPooled = PooledSet<WalkIntent>.Acquire(out var visitedSet);
            using var loopSetPooled = PooledSet<WalkIntent>.Acquire(out var loopSet);
            CostComparer.CostDict.Clear();

            // Costs are cached across roots, but the visited set is per root. Every walk in or
            // chained into a loop is cancelled once all chains have been walked.
            foreach (var walkIntent in depDict.Keys)
            {
                visitedSet.Clear();
                // Example: A faces B's cell and B faces C's cell, and C already executed into an
                // unoccupied cell; B gets cost 0 and A gets cost 1.
                DependencyCost(walkIntent, depDict, CostComparer.CostDict, visitedSet, loopSet);
            }
            foreach (var loopIntent in loopSet)
                loopIntent.Cancel();

            // Only walks with a resolved cost are in CostDict, so looped walks are left out;
            // already executed walks never enter it because they get no dependency entry.
            using var processingOrder = CostComparer.CostDict.Keys.GetPooledCopy();

            processingOrder.List.Sort(CostComparer);

            // Execute
            foreach (var walkIntent in processingOrder.List)
            {
                walkIntent.Execute();
            }

            walkIntents.RemoveWhere(it =>
                it.IntentState == States.Cancelled || it.IntentState == States.Executed);

            if (walkIntents.Count > 0)
            {
                throw new Exception("There should not be any remaining intents after conflict resolved");
            }
        }

        // Finds the dependency cost by iterating over the chain backup, no intent is cheaper than 0;
        // If the intent can't be resolved, a value will not be found.
        // visitedSet is to detect loops, loopSet is to get all intents in a loop
        private static int? DependencyCost(WalkIntent walkIntent,
            Dictionary<WalkIntent, WalkIntent> keyDepDict, 
            Dictionary<WalkIntent, int> depCostDict,
            HashSet<WalkIntent> visitedSet, HashSet<WalkIntent> loopSet)
        {
            // A cached cost returns at once, so later roots reuse chains that earlier roots
            // already measured.
            if (depCostDict.TryGetValue(walkIntent, out var foundCost)) return foundCost;
            
            // Meeting a walk again on the same root's path means a loop. Every walk on that path
            // returns null and goes into loopSet.
            if(visitedSet.Contains(walkIntent))
            {
                // if it gets circular and can't get back to a free intent, then it can't be saved
                loopSet.Add(walkIntent);
                return null;
            }
            visitedSet.Add(walkIntent);
            var dependantIntent = keyDepDict[walkIntent];
            int myCost;
            // A dependency that already executed or was cancelled no longer blocks, so the chain
            // ends here with cost 0.
            if (dependantIntent.IntentState is States.Cancelled or States.Executed)
                myCost = 0;
            else
            {
                var dependantCost = DependencyCost(dependantIntent, keyDepDict, depCostDict, visitedSet,loopSet);
                if (dependantCost == null)
                {
                    // A loop found further down the chain marks this walk as looped too, and no
                    // cost is cached for it.
                    loopSet.Add(walkIntent);
                    return null;
                }

                myCost = dependantCost.Value + 1;
            }
            
            depCostDict[walkIntent] = myCost;

            return myCost;
        }
    }
}
