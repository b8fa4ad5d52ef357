using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Config
{
    /// <summary>
    /// Settings shared by every grid, built from the registered object infos.
    /// </summary>
    public class AnimoConfig
    {
        public static AnimoConfig Instance { get; } = new AnimoConfig();

        private readonly Dictionary<float, IntentConflictResolver> _conflictResolvers = new Dictionary<float, IntentConflictResolver>();

        /// <summary>
        /// ConflictResolvers by priority, collected from every registered info's
        /// <see cref="ObjectInfo.RegisterConflictResolvers"/>.
        /// </summary>
        public IReadOnlyDictionary<float, IntentConflictResolver> ConflictResolvers => _conflictResolvers;

        private AnimoConfig()
        {
            foreach (var info in ObjectRegistry.Infos)
            {
                var resolvers = info.RegisterConflictResolvers();
                if (resolvers == null) continue;

                foreach (var (priority, resolver) in resolvers)
                {
                    if (_conflictResolvers.TryGetValue(priority, out var existing))
                    {
                        // Several infos may register the same method for a priority; two
                        // different methods for one priority cannot both run, so that throws.
                        if (existing == resolver) continue;
                        throw new InvalidOperationException(
                            $"{info.GetType().Name} registers a second, different conflict resolver for priority {priority}");
                    }

                    _conflictResolvers.Add(priority, resolver);
                }
            }
        }
    }
}
