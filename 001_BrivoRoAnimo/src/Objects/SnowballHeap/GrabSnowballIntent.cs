/*
 * A grid-use intent that takes a snowball from a heap. It creates a new SmallSnowballObject, and
 * if the user can grab it, records it and has the user grab it, queueing any resulting child
 * intents. Nothing in this code changes the heap.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.SmallSnowball;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.SnowballHeap
{
    public class GrabSnowballIntent : UseIntent
    {
        public override float Priority => IntentPriorities.TakeSnowball;
        public override bool DidSucceed => GrabbedSnowball != null;

        /// <summary>
        /// Non-null marks success through DidSucceed, which GrabSnowballReward checks.
        /// </summary>
        public SmallSnowballObject GrabbedSnowball { get; set; }
        
        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Cell);
            outAffectedCells.Add(User.Transform.FrontCell);
        }

        /// <summary>
        /// The snowball is created before the CanGrab check, so when the grab is refused it is
        /// simply discarded and GrabbedSnowball stays unset.
        /// </summary>
        protected override void OnExecute(List<Intent> outChildIntents)
        {
            //Create a new snowball
            var snowball = new SmallSnowballObject();

            //if the user can't grab it, don't add the grab
            if (!User.CanGrab(snowball, false))
                return;

            //record this for rewards
            GrabbedSnowball = snowball;

            User.Grab(snowball, outChildIntents);
        }
    }
}
