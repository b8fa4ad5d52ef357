/*
 * Grid object whose only added behavior is to log an error when it is placed on a grid, after the
 * base add handling has already run, so placement itself still happens.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.FakeAgent {
    public class FakeAgentObject : GridObject
    {
        protected override void OnAddedToGrid(List<Intent> outIntents)
        {
            base.OnAddedToGrid(outIntents);

            AnimoLogger.LogError($"This item should never be instantiated.");
        }
    }
}
