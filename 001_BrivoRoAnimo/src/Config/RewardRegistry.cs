using System;
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Config
{
    /// <summary>
    /// Holds one instance of every <see cref="RewardCategory"/> marked with
    /// <see cref="RegisterRewardsAttribute"/> in this assembly, found by reflection.
    /// </summary>
    public sealed class RewardRegistry
    {
        public static RewardRegistry Instance { get; } = new RewardRegistry();

        private readonly List<RewardCategory> _categories = new List<RewardCategory>();
        private readonly Dictionary<string, RewardCategory> _categoriesById = new Dictionary<string, RewardCategory>();

        /// <summary>
        /// Every registered category, in the order the assembly declares them.
        /// </summary>
        public IReadOnlyList<RewardCategory> Categories => _categories;

        private RewardRegistry()
        {
            foreach (var type in typeof(RewardCategory).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(RewardCategory).IsAssignableFrom(type)) continue;
                if (!type.IsDefined(typeof(RegisterRewardsAttribute), false)) continue;

                // Two categories with the same CategoryId make Add throw.
                var category = (RewardCategory)Activator.CreateInstance(type);
                _categories.Add(category);
                _categoriesById.Add(category.CategoryId, category);
            }
        }

        /// <summary>
        /// Finds a category by its CategoryId. A null or unknown id returns null.
        /// </summary>
        public RewardCategory Get(string categoryId)
        {
            if (categoryId == null) return null;
            return _categoriesById.TryGetValue(categoryId, out var category) ? category : null;
        }
    }
}
