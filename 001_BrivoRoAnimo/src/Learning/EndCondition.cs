using System.Collections.Generic;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Learning
{
    /// <summary>
    /// When a training level should be reset: after StepLimit steps, when no object of a required
    /// type is left, or when it needs characters and none is left.
    /// </summary>
    public class EndCondition
    {
        /// <summary>
        /// Null trains continuously.
        /// </summary>
        public int? StepLimit { get; set; }

        public HashSet<TypeIds> RequiredObjects { get; set; } = new HashSet<TypeIds>();

        public bool NeedsCharacters { get; set; } = true;

        public bool IsMet(VoxelGrid grid, int stepCount)
        {
            if (StepLimit.HasValue && stepCount >= StepLimit.Value)
                return true;

            if (NeedsCharacters && grid.Characters.Count == 0)
                return true;

            foreach (var requiredType in RequiredObjects)
            {
                if (grid.FindObject(obj => obj.TypeId == requiredType) == null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sets a missing RequiredObjects and drops required types that the saved grid does not
        /// contain, since those would end every episode at once.
        /// </summary>
        public void Validate(VoxelGrid savedGrid)
        {
            RequiredObjects ??= new HashSet<TypeIds>();
            RequiredObjects.RemoveWhere(requiredType => savedGrid.FindObject(obj => obj.TypeId == requiredType) == null);
        }
    }
}
