/*
 * Sprays water from a held water gun into the cell in front of the user, applying Splash to each
 * object there that is no more than one level above the gun, and records which objects were hit.
 * Success is marked by storing the reached surface position on the gun.
 */
#nullable enable
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.WaterGun
{
    public class SprayWaterIntent : HeldUseIntent
    {
        public readonly List<GridObject> SprayedObjects = new List<GridObject>();

        public new WaterGunObject Source => (WaterGunObject) base.Source!;

        public override float Priority => IntentPriorities.Watering;
        public override bool DidSucceed => Source.EndPosition != null;
        /// <summary>
        /// Picks among the sprayed objects by UsePriority in ascending order, and is null when
        /// nothing was sprayed.
        /// </summary>
        public override GridObject? UseTarget => SprayedObjects.FirstByOrDefault(it => it.Info.UsePriority, EnumerableExtensions.Orders.Ascending);


        protected override void OnRecycle()
        {
            base.OnRecycle();
            SprayedObjects.Clear();
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            outAffectedCells.Add(User.Transform.FrontCell);
            outAffectedCells.Add(User.Cell);
        }

        protected override void OnHeldUseExecute(List<Intent> outChildIntents)
        {
            var front = User.Transform.FrontCell.ToSurface(Grid);
            // A surface more than one level above the user blocks the spray. For example, with the
            // user at Y 2, a surface at Y 4 aborts here, leaving EndPosition null and DidSucceed
            // false.
            if (front.Y > User.Position.Y + 1) return;


            Source.EndPosition = front;
            using var list = Grid.GetObjectsAt(User.Transform.FrontCell).GetPooledCopy();
            foreach (var it in list.List) {
                // Objects are filtered against the gun's height, not the user's.
                if (it.Position.Y > Source.Position.Y + 1) continue;
                SprayedObjects.Add(it);
                it.OnEffect(Effects.Splash, Source, outChildIntents);
            }
        }
    }
}
