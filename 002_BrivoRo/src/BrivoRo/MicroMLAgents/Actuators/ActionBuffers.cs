namespace BrivoRo.MicroMLAgents.Actuators
{
    /// <summary>
    /// The actions decided for an agent: one chosen index for each discrete branch.
    /// </summary>
    public class ActionBuffers
    {
        public int[] DiscreteActions { get; }

        public ActionBuffers(int[] discreteActions)
        {
            DiscreteActions = discreteActions;
        }
    }
}
