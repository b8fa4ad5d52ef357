/*
 * Defines the crystal reward category and its single reward. CollectCrystalReward is checked
 * against an intent a character caused. It passes only when that intent is a crystal collection
 * whose Collector is the character being evaluated. CrystalRewards exposes that reward under the
 * category id "CrystalRewards" and ties the category to the crystal type.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Crystal
{
    /// <summary>
    /// A reward for when the character collects the crystal.
    /// </summary>
    public class CollectCrystalReward : Reward
    {
        // --------------------------------------------------
        // CONSTRUCTORS
        // --------------------------------------------------
        
        public CollectCrystalReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }
        
        // --------------------------------------------------
        // FUNCTIONS
        // --------------------------------------------------
        
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            // Any other intent type fails at once, so the target argument is never consulted.
            if (intentCausedByCharacter is not CollectCrystalIntent crystalIntent)
                return false;
            // The comparison uses ==, so a crystal picked up by a different character yields false
            // for this one.
            return crystalIntent.Collector == character;
        }
    }
    
    /// <summary>
    /// All of the potential rewards for collecting a <see cref="CrystalObject"/>.
    /// </summary>
    [Config.RegisterRewards]
    public class CrystalRewards : RewardCategory
    {
        // --------------------------------------------------
        // MEMBERS
        // --------------------------------------------------
        
        public const string name = nameof(CrystalRewards);
        
        /// <summary>
        /// nameof yields the ids "CrystalRewards" and "Collect", which keeps this reward's category
        /// id equal to the name constant that CategoryId returns.
        /// </summary>
        public static readonly CollectCrystalReward Collect = new CollectCrystalReward(nameof(CrystalRewards), nameof(Collect));

        // --------------------------------------------------
        // PROPERTIES
        // --------------------------------------------------
        
        public override TypeIds? AssociatedObject => TypeIds.Crystal;
        
        public override string CategoryId => name;
        
        protected override Reward[] SupportedRewards { get; } = 
        {
            Collect
        };
    }
}
