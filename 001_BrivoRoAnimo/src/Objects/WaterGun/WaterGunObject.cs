/*
 * Defines the water gun: a holdable object whose held use leases a SprayWaterIntent, its grid
 * description, and a reward category for spraying with it or destroying it. EndPosition is the
 * state shared with the spray intent. The intent sets it when a spray reaches the front cell,
 * SprayWaterIntent.DidSucceed reads it, and OnPrepareForStep clears it so that a spray from an
 * earlier step does not count as success. SprayWaterOnReward reads that success and the list of
 * sprayed objects to decide whether a character earned it.
 */
#nullable enable

using System;
using Newtonsoft.Json;
using BrivoRo;
using BrivoRo.Animo;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.WiltedFlower;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.WaterGun
{
    public class WaterGunObject : HoldableObject
    {
        /// <summary>
        /// Null means no spray has succeeded in the current step. Otherwise it holds the surface
        /// position the spray reached.
        /// </summary>
        public Vec3Int? EndPosition;

        protected override void OnPrepareForStep()
        {
            base.OnPrepareForStep();
            // Without this reset, DidSucceed would stay true in every later step after one
            // successful spray.
            EndPosition = null;
        }

        public override UseIntent GetUseIntentHeld(Actor user)
        {
            return LeaseIntent<SprayWaterIntent>(user);
        }
    }

    [Register]
    public record WaterGunInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.WaterGun;
        public override Type Type => typeof(WaterGunObject);

        public override TypeIds[]? CreatesObjects => null;
        public override TypeIds[]? TransformsInto => null;

        public override ObjectGroup ObjectGroup => ObjectGroup.Regular;

        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;

        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 3;

        /// <summary>
        /// Splash and Burn are refused. Any Effects value not listed throws
        /// InvalidOperationException rather than returning false.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) => effect switch {
            Effects.Splash => false,
            Effects.Slash => true,
            Effects.Burn => false,
            Effects.Push => true,
            Effects.Feed => false,
            Effects.HitByProjectile => false,
            Effects.Bounced => false,
            Effects.Ricocheted => false,
            Effects.Smack => true,
            _ => throw new InvalidOperationException()
        };

        public override GridObject CreateObject() => new WaterGunObject();
    }

    [RegisterRewards]
    public class WaterGunRewards : RewardCategory
    {
        public override TypeIds? AssociatedObject => TypeIds.WaterGun;
        public override string CategoryId => name;
        public const string name = nameof(WaterGunRewards);

        /// <summary>
        /// The reward id "SprayedWater" differs from the field name, unlike the nameof ids used by
        /// the tree and wilted flower categories.
        /// </summary>
        public static readonly SprayWaterOnReward SprayWater =
            new SprayWaterOnReward(name, "SprayedWater");

        public static readonly ObjectDestroyedReward ObjectDestroyed =
            new ObjectDestroyedReward(name, "Destroyed", TypeIds.WaterGun);

        protected override Reward[] SupportedRewards { get; } =
            { SprayWater, ObjectDestroyed };
    }

    public class SprayWaterOnReward : TargetedReward
    {
        public override RewardTargetTypes[] Targets { get; } =
        {
            RewardTargetTypes.Anything,
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Characters,
            RewardTargetTypes.Nothing
        };


        public SprayWaterOnReward(string categoryId, string rewardId)
            : base(categoryId, rewardId)
        { }


        /// <summary>
        /// Blocked sprays never pay. A successful spray with nothing in the front cell pays only a
        /// Nothing target.
        /// </summary>
        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget target)
        {
            if (!(intentCausedByCharacter is SprayWaterIntent intent)) return false;
            if (intent.DidSucceed == false) return false;
            foreach (var sprayedObject in intent.SprayedObjects) {
                // CheckTarget decides for each sprayed object whether it matches the chosen
                // target, and the first match pays.
                if (CheckTarget(sprayedObject, target)) {
                    return true;
                }
            }

            // Reached only when no sprayed object matched. For example, a successful spray into an
            // empty cell pays with a Nothing target, but the same spray with an Anything target
            // does not, since the loop had nothing to check.
            return target.Type == RewardTargetTypes.Nothing && intent.SprayedObjects.Count == 0;
        }

        public override bool CanUserTargetSelf => false;
    }
}
