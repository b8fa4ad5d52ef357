using System.Linq;

namespace BrivoRo.MicroMLAgents.Actuators
{
    /// <summary>
    /// A discrete action space: one branch for each entry of <see cref="BranchSizes"/>, each with
    /// that many choices.
    /// </summary>
    public struct ActionSpec
    {
        public int[] BranchSizes { get; }

        /// <summary>
        /// The number of discrete branches, so the number of actions decided at once.
        /// </summary>
        public int NumDiscreteActions => BranchSizes.Length;

        /// <summary>
        /// The number of choices over all branches, so the length of the masks and of the model's
        /// logits.
        /// </summary>
        public int SumOfDiscreteBranchSizes => BranchSizes.Sum();

        private ActionSpec(int[] branchSizes)
        {
            BranchSizes = branchSizes;
        }

        public static ActionSpec MakeDiscrete(params int[] branchSizes)
        {
            return new ActionSpec(branchSizes);
        }
    }
}
