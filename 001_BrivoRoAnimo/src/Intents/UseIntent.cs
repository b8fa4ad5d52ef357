/*
 * Base for intents where an actor uses something: it requires a User at validation, clears it on
 * recycle and adds it as a secondary causer. Subclasses decide success and continued use.
 */
using System.Collections.Generic;

namespace BrivoRo.Animo.Intents
{
    public abstract class UseIntent : Intent
    {
        public Actor User { get; set; }

        public virtual bool WillContinueUsing { get; } = false;

        public abstract bool DidSucceed { get; }

        protected override void OnValidate()
        {
            base.OnValidate();
            if (User == null) throw new InvalidIntentException(this, nameof(User));
        }

        protected override void OnRecycle()
        {
            base.OnRecycle();
            User = null;
        }

        protected override void AddSecondaryCausers(HashSet<GridObject> outCausers)
        {
            outCausers.Add(User);
        }
    }
}
