/*
 * Grid object that grows into a tree when splashed. A Splash effect queues a TransformObjectIntent
 * targeting Tree and returns true; every other effect is left to the base handler.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.TreeSprout
{
    public class TreeSproutObject : GridObject
    {
        public override bool OnEffect(Effects effect, GridObject source, List<Intents.Intent> outIntents)
        {
            if (effect != Effects.Splash)
            {
                return base.OnEffect(effect, source, outIntents);
            }

            TransformObjectIntent transformIntent = LeaseIntent<TransformObjectIntent>();
            transformIntent.TargetType = TypeIds.Tree;
            outIntents.Add(transformIntent);
            return true;

        }
    }
}
