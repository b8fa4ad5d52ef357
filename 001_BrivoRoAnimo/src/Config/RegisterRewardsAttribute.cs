using System;

namespace BrivoRo.Animo.Config
{
    /// <summary>
    /// Marks a <see cref="Rewards.RewardCategory"/> class for <see cref="RewardRegistry"/>, which
    /// creates one instance of it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegisterRewardsAttribute : Attribute
    {
    }
}
