/*
 * Registers the four bat rewards as the category "BatRewards", tied to the Bat type. Each is a
 * shared static instance whose reward id is the nameof of its field, so renaming a field changes
 * the id.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.Bat
{
    [RegisterRewards]
    public class BatRewards : RewardCategory
    {
        public const string name = "BatRewards";
        public override TypeIds? AssociatedObject => TypeIds.Bat;
        public override string CategoryId => name;
        protected override Reward[] SupportedRewards { get; } = {
            SmackTarget, SmackTargetOnto, SmackMiss, Destroyed
        };
        
        public static readonly SmackTargetReward SmackTarget = new SmackTargetReward(name, nameof(SmackTarget));
        public static readonly SmackTargetOntoReward SmackTargetOnto = new SmackTargetOntoReward(name, nameof(SmackTargetOnto));
        public static readonly SmackMissReward SmackMiss = new SmackMissReward(name, nameof(SmackMiss));
        /// <summary>
        /// Passing TypeIds.Bat makes the shared destruction reward track bats.
        /// </summary>
        public static readonly ObjectDestroyedReward Destroyed = new ObjectDestroyedReward(name, nameof(Destroyed), TypeIds.Bat);
    }
}
