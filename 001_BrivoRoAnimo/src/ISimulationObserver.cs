using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo
{
    /// <summary>
    /// Receives the events of a <see cref="SimulationRunner"/> it is added to.
    /// </summary>
    public interface ISimulationObserver
    {
        /// <summary>
        /// Called once at the end of every step.
        /// </summary>
        void OnStepCompleted(VoxelGrid grid);

        /// <summary>
        /// Called after each intent is executed.
        /// </summary>
        void OnIntentExecuted(Intent intent);
    }
}
