/*
 * Registers the ten ball rewards as one category, keyed "BallRewards" and tied to the Ball type.
 * Each reward is a shared static instance built with that category id and its own reward id, and
 * SupportedRewards hands them to the category base class.
 */
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.Ball
{
    [RegisterRewards]
    public class BallRewards : RewardCategory
    {
        public const string name = "BallRewards";
        public override TypeIds? AssociatedObject => TypeIds.Ball;
        public override string CategoryId => name;
        /// <summary>
        /// This instance initializer reads the static fields below. The runtime sets those before
        /// any instance exists, so it does not matter that they are declared after this line.
        /// </summary>
        protected override Reward[] SupportedRewards { get; } = {
            Kick, Towards, AwayFrom, Throw, Catch, HitTarget, BallFlyOverTarget, LandOn, GettingHit, Destroy
        };
        
        public static readonly BallKickReward Kick = new BallKickReward(name, nameof(Kick));
        /// <summary>
        /// Three ids are literal strings that differ from their field names (LaunchTowards,
        /// LaunchAway, FlyOverTarget); the others use nameof, so renaming those fields changes
        /// their ids.
        /// </summary>
        public static readonly LaunchBallTowardsReward Towards = new LaunchBallTowardsReward(name, "LaunchTowards");
        public static readonly LaunchBallAwayFromReward AwayFrom = new LaunchBallAwayFromReward(name, "LaunchAway");
        public static readonly BallThrowReward Throw = new BallThrowReward(name, nameof(Throw));
        public static readonly BallCatchReward Catch = new BallCatchReward(name, nameof(Catch));
        public static readonly BallHitTargetReward HitTarget = new BallHitTargetReward(name, nameof(HitTarget));
        public static readonly BallFlyOverTargetReward BallFlyOverTarget = new BallFlyOverTargetReward(name, "FlyOverTarget");
        public static readonly BallLandOnReward LandOn = new BallLandOnReward(name, nameof(LandOn));
        public static readonly GettingHitReward GettingHit = new GettingHitReward(name, nameof(GettingHit));
        public static readonly ObjectDestroyedReward Destroy = new ObjectDestroyedReward(name, nameof(Destroy), TypeIds.Ball);
    }
}
