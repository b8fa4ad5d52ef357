/*
 * Describes the tree object and how it reacts to water. TreeInfo tells the grid how a tree
 * behaves, TreeObject turns a splash into a request to become a tree with fruits, and TreeRewards
 * scores a character for causing that change or for destroying a tree. A water gun spray calls
 * OnEffect with Splash on each object in front of the user, so a tree hit this way queues a
 * TransformObjectIntent that MakeTreeGrowReward later matches.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.WiltedFlower;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;




namespace BrivoRo.Animo.Objects.Tree
{
    [Register]
    public record TreeInfo : ObjectInfo
    {
        /// <summary>
        /// Filled once in the constructor with the one type a tree can turn into, and returned as
        /// the same array by TransformsInto.
        /// </summary>
        private readonly TypeIds[] _transformsInto;

        public override TypeIds TypeId => TypeIds.Tree;
        public override Type Type => typeof(TreeObject);

        public override TypeIds[]? CreatesObjects => null;
        public override TypeIds[] TransformsInto => _transformsInto;

        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 15;
        
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3;

        /// <summary>
        /// Every effect must be listed here, because any Effects value not named throws
        /// InvalidOperationException instead of returning false. Splash is accepted, which matches
        /// the splash handling in TreeObject.OnEffect.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) => effect switch
        {
            Effects.Slash => true,
            Effects.Burn => true,
            Effects.Push => true,
            Effects.Splash => true,
            Effects.Feed => false,
            Effects.HitByProjectile => false,
            Effects.Bounced => false,
            Effects.Ricocheted => false,
            Effects.Smack => true,
            _ => throw new InvalidOperationException()
        };

        public override GridObject CreateObject() => new TreeObject();

        public TreeInfo()
        {
            _transformsInto = new[]
            {
                TypeIds.TreeWithFruits
            };
        }
    }


    public class TreeObject : GridObject
    {
        public override bool OnEffect(Effects effect, GridObject? source, List<Intent> outIntents)
        {
            // A splash is handled entirely here. A transform intent is leased from the object's
            // pool with only TargetType set, it is queued in outIntents, and true is returned
            // without calling the base handler.
            if (effect == Effects.Splash) {
                var intent = LeaseIntent<TransformObjectIntent>();
                intent.TargetType = TypeIds.TreeWithFruits;
                outIntents.Add(intent);

                return true;
            }
            // Every other effect, including slash, burn and push, falls through to the shared
            // GridObject handling.
            return base.OnEffect(effect, source, outIntents);

        }
    }




    [RegisterRewards]
    public class TreeRewards : RewardCategory
    {
        public override TypeIds? AssociatedObject => TypeIds.Tree;
        public override string CategoryId => name;

        /// <summary>
        /// The category id is the class name, so renaming the class changes the id that both
        /// rewards in this category carry.
        /// </summary>
        public const string name = nameof(TreeRewards);


        public static readonly MakeTreeGrowReward MakeGrow = new(name, nameof(MakeGrow));

        public static readonly ObjectDestroyedReward Destroy =
            new ObjectDestroyedReward(name, nameof(Destroy), TypeIds.Tree);

        protected override Reward[] SupportedRewards { get; } =
            { MakeGrow, Destroy };
    }

    public class MakeTreeGrowReward : Reward
    {
        public MakeTreeGrowReward(string categoryId, string rewardId)
            : base(categoryId, rewardId)
        {
        }
        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {

            // Matches any TransformObjectIntent whose source is a tree, without checking
            // TargetType. The only transform the tree itself queues targets TreeWithFruits.
            return (intentCausedByCharacter is TransformObjectIntent && intentCausedByCharacter.Source is TreeObject);
        }
    }
}
