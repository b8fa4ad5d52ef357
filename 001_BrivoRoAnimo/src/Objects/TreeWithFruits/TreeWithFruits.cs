/*
 * Handles shaking a tree that bears fruit. ShakeTreeWithFruitsIntent checks that the user faces
 * the tree, then queues a SpawnTreeFruitsIntent to drop fruit around it and a
 * TransformObjectIntent that turns it back into a plain tree. The spawn intent places a random
 * number of fruits on shuffled free neighbouring cells and records the ones that were placed. Both
 * intents are pooled, so OnRecycle clears their per-use state before reuse.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo;
using BrivoRo.Animo;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.TreeFruit;
using BrivoRo.Animo.Objects.WiltedFlower;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;


namespace BrivoRo.Animo.Objects.TreeWithFruits
{
    public class ShakeTreeWithFruitsIntent : UseIntent
    {
        private bool _didSucceed;

        public override float Priority => IntentPriorities.ShakeTreeWithFruits;
        public override bool DidSucceed => _didSucceed;


        protected override void OnRecycle()
        {
            base.OnRecycle();
            _didSucceed = false;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells) =>
            outAffectedCells.Add(Source.Cell);

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // Only a user whose front cell is the tree's cell can shake it. Otherwise nothing is
            // queued and DidSucceed stays false.
            if (User.Transform.FrontCell != Source.Cell) return;

            // Fruit spawning needs a TreeWithFruitsObject as its source. Any other source is still
            // turned into a tree, but without fruit.
            if (Source is TreeWithFruitsObject obj)
                outChildIntents.Add(Intent.LeaseFromPool<SpawnTreeFruitsIntent>(Grid, obj));

            var intent = Intent.LeaseFromPool<TransformObjectIntent>(Grid, Source);
            intent.TargetType = TypeIds.Tree;
            outChildIntents.Add(intent);

            _didSucceed = true;
        }
    }


    public class SpawnTreeFruitsIntent : Intent
    {
        public readonly List<TreeFruitObject> SpawnedTreeFruits = new List<TreeFruitObject>();

        public override float Priority => IntentPriorities.SpawnTreeFruits;

        protected override void OnRecycle()
        {
            base.OnRecycle();
            SpawnedTreeFruits.Clear();
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(Source.Cell);
            foreach (var dir in Vec2Int.AdjacentDirections)
                outAffectedCells.Add(Source.Cell + dir);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // Random.Next excludes its upper bound, hence the +1. For example, with a minimum of 1
            // and a maximum of 3, the count is 1, 2 or 3.
            var count = Grid.Random.Next(TreeFruitObject.TreeFruitsToSpawnMin, TreeFruitObject.TreeFruitsToSpawnMax + 1);

            using (PooledList<Vec2Int>.Acquire(out var freeCells)) {
                foreach (var dir in Vec2Int.AdjacentDirections) {
                    var pos = Source.Cell + dir;
                    if (!Grid.CanPlace(TypeIds.TreeFruit, pos)) {
                        continue;
                    }

                    freeCells.Add(pos);
                }

                // Shuffling spreads the fruits over random neighbours. The loop stops at count or
                // at the number of free cells, whichever comes first, so a tree with no placeable
                // neighbour spawns nothing.
                freeCells.Shuffle();

                for (var i = 0; i < count && i < freeCells.Count; i++) {
                    var fruit = new TreeFruitObject();
                    fruit.VariantId = Source.VariantId;
                    var success = fruit.TryAddToGrid(Grid, freeCells[i], true, outChildIntents);
                    // A fruit is recorded only if TryAddToGrid reports success, so
                    // SpawnedTreeFruits can hold fewer than count.
                    if (success) SpawnedTreeFruits.Add(fruit);
                }
            }
        }
    }
}
