/*
 * Defines the wilted flower: a holdable object that a splash turns into a regular flower. When
 * used while held, it offers a gift that is set to fail, unless a character in front is not facing
 * the user, in which case the use becomes a tap on that character. A cooldown, set after a step in
 * which the flower issued a gift, blocks the use in the following step. WaterWiltedFlowerReward
 * pays a character for the splash-triggered transformation, and DestroyFlower pays for destroying
 * the flower.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using GiftIntent = BrivoRo.Animo.Objects.Flower.GiftIntent;
using BrivoRo;


#pragma warning disable CS0172

namespace BrivoRo.Animo.Objects.WiltedFlower
{
    [Register]
    public record WiltedFlowerInfo : ObjectInfo
    {
        private readonly TypeIds[] _transformsInto;

        public override TypeIds TypeId => TypeIds.WiltedFlower;
        public override Type Type => typeof(WiltedFlowerObject);

        public override TypeIds[]? CreatesObjects => null;
        public override TypeIds[] TransformsInto => _transformsInto;

        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 6;
        
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;

        public override float UsePriority => 3;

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

        public override GridObject CreateObject() => new WiltedFlowerObject();

        public WiltedFlowerInfo()
        {
            _transformsInto = new[]
            {
                TypeIds.Flower
            };
        }
    }


    public class WiltedFlowerObject : HoldableObject
    {
        /// <summary>
        /// Marked for JSON serialization, so the cooldown is part of the object's saved state.
        /// </summary>
        [JsonProperty]
        public bool IsOnCooldown = false;

        public override bool OnEffect(Effects effect, GridObject? source, List<Intent> outIntents)
        {
            // As with the tree, a splash leases a transform intent, here targeting Flower, and
            // returns true without calling the base handler.
            if (effect == Effects.Splash) {
                var intent = LeaseIntent<TransformObjectIntent>();
                intent.TargetType = TypeIds.Flower;
                outIntents.Add(intent);
                return true;
            }
            return base.OnEffect(effect, source, outIntents);
        }

        public override UseIntent? GetUseIntentHeld(Actor user)
        {
            // While cooling down, the flower offers no held use at all.
            if (IsOnCooldown) return null;

            var frontCell = Transform.FrontCell;
            // The character is looked up in the flower's own front cell.
            var occupier = Grid.GetObjectAt<CharacterObject>(frontCell);
            // True when no character is there (null is not false) or when the character and user
            // face each other, and both cases give a gift marked to fail. Only a present character
            // who is not facing the user reaches the tap below.
            if (occupier?.AreFaceToFace(user) != false)
            {
                var giftIntent = LeaseIntent<Flower.GiftIntent>(user);
                giftIntent.WillFail = true;
                return giftIntent;
            }

            // The tap intent is leased from the character in front, not from the flower.
            return occupier?.LeaseIntent<TapIntent>(user);
        }

        public override void OnAfterStep()
        {
            base.OnAfterStep();

            // The cooldown alternates. If a gift is issued in step N, IsOnCooldown becomes true
            // after N, so GetUseIntentHeld returns null during N+1. The flag is then cleared after
            // N+1, without checking for a gift in that step.
            if (IsOnCooldown)
                IsOnCooldown = false;
            else
                IsOnCooldown = FindIssuedIntent<GiftIntent>(false) != null;
        }
    }


    [RegisterRewards]
    public class WiltedFlowerRewards : RewardCategory
    {
        public override TypeIds? AssociatedObject => TypeIds.WiltedFlower;
        public override string CategoryId => name;

        public const string name = nameof(WiltedFlowerRewards);


        public static readonly WaterWiltedFlowerReward Water = new(name, nameof(Water));

        public static readonly ObjectDestroyedReward DestroyFlower =
            new ObjectDestroyedReward(name, "Destroy", TypeIds.WiltedFlower);

        protected override Reward[] SupportedRewards { get; } =
            { Water, DestroyFlower };
    }


    public class WaterWiltedFlowerReward : Reward
    {
        public WaterWiltedFlowerReward(string categoryId, string rewardId)
            : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {

            // Unlike the tree's grow reward, this also requires TargetType Flower, so a transform
            // of a wilted flower into any other type does not pay.
            return (intentCausedByCharacter is TransformObjectIntent intent && intentCausedByCharacter.Source is WiltedFlowerObject 
                && intent.TargetType == TypeIds.Flower 
                );
        }
    }
}
