using System.Collections.Generic;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo
{
    /// <summary>
    /// Resolves intents of one priority that touch the same cells. It must leave every intent in
    /// the list executed or cancelled.
    /// </summary>
    public delegate void IntentConflictResolver(List<Intent> conflictingIntents);
}
