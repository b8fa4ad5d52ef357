using Newtonsoft.Json;
using BrivoRo.Animo.Serialization;

namespace BrivoRo.Animo
{
    /// <summary>
    /// An observation, used to decide on the next action
    /// </summary>
    public abstract class Resolution : GridObject
    {
        /// <summary>
        /// Base priority of this observation.
        /// </summary>
        public abstract int BasePriority { get; }

        [JsonProperty]
        [Reference]
        public GridObject Creator { get; private set; }

        /// <summary>
        /// The creator is set once here. The private setter still lets Json.NET restore it because
        /// of JsonProperty.
        /// </summary>
        protected Resolution(GridObject creator) => Creator = creator;
    }
}
