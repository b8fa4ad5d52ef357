/*
 * Defines reward conditions that are evaluated when an intent caused by a character executes. Each
 * condition first checks whether that intent is a DestroyBlockIntent. The under and beside rewards
 * need a successful destruction with a recorded cell and then hand the target match to the base
 * class checks. The height reward compares the block's recorded previous ground material or height
 * with the chosen target. The fail reward fires on any block destruction that did not succeed.
 */
using System;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.Shovel
{
    public class DestroyBlockUnderReward : TargetedReward
    {
        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.Anything,
            RewardTargetTypes.Characters,
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Nothing
        };

        public DestroyBlockUnderReward(
            string categoryId,
            string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(
            CharacterObject character,
            Intent intentCausedByCharacter,
            RewardTarget target)
        {

            DestroyBlockIntent? blockIntent = intentCausedByCharacter as DestroyBlockIntent;

            // Returns false before any target check when the intent is of another type, did not
            // succeed, or has no recorded cell.
            if (blockIntent == null || !blockIntent.DidSucceed || !blockIntent.DestroyedAtCell.HasValue)
            {
                return false;
            }

            Vec2Int destroyedAt = blockIntent.DestroyedAtCell.Value;

            // The base class's CheckTarget decides whether this grid and cell, passed in its X0Z
            // form, match the target.
            return CheckTarget(intentCausedByCharacter.Grid,
                destroyedAt.X0Z,
                target);
        }
    }

    public class DestroyBlockAtHeightReward : TargetedReward
    {
        /// <summary>
        /// Height targets are limited to values above zero: a height of 1 is offered, while 0 and
        /// negative heights are filtered out.
        /// </summary>
        public override bool TargetHeightsFilter(int h) => h > 0;

        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.Heights,
            RewardTargetTypes.GroundTargets
        };

        public DestroyBlockAtHeightReward(string categoryId, string rewardId)
            : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(
            CharacterObject character,
            Intent intentCausedByCharacter,
            RewardTarget target)
        {

            DestroyBlockIntent? blockIntent = intentCausedByCharacter as DestroyBlockIntent;

            // The property pattern rejects both a null cast result and an unsuccessful intent in a
            // single test. Unlike the other block rewards, this one does not require
            // DestroyedAtCell.
            if (blockIntent is not { DidSucceed: true })
            {
                return false;
            }


            // Only the field that matches the target's type is compared. For example, a Heights
            // target of 2 matches only when PreviousHeight was 2, whatever the ground material
            // was.
            switch (target.Type)
            {
                case RewardTargetTypes.GroundTargets:
                    if (blockIntent.PreviousGroundMaterial != target.GroundTarget)
                        return false;

                    break;
                case RewardTargetTypes.Heights:
                    if (blockIntent.PreviousHeight != target.HeightTarget)
                        return false;

                    break;
                default:
                    // Targets lists only GroundTargets and Heights, so any other target type
                    // reaching this point throws.
                    throw new ArgumentOutOfRangeException();
            }

            return true;

        }
    }

    public class DestroyBlockBesideReward : TargetedReward
    {
        public override bool CanUserTargetSelf => false;

        public override RewardTargetTypes[] Targets { get; } = {
            RewardTargetTypes.Anything,
            RewardTargetTypes.Characters,
            RewardTargetTypes.ObjectType,
            RewardTargetTypes.Nothing
        };

        public DestroyBlockBesideReward(
            string categoryId,
            string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(
            CharacterObject character,
            Intent intentCausedByCharacter,
            RewardTarget target)
        {
            DestroyBlockIntent? blockIntent = intentCausedByCharacter as DestroyBlockIntent;
            if (blockIntent == null || !blockIntent.DidSucceed || !blockIntent.DestroyedAtCell.HasValue)
            {
                return false;
            }

            Vec2Int destroyedAt = blockIntent.DestroyedAtCell.Value;

            // CheckBesideTarget receives the two-dimensional cell itself, not the X0Z form that
            // the under reward passes.
            return CheckBesideTarget(intentCausedByCharacter.Grid,
                destroyedAt,
                target);

        }
    }

    public class DestroyBlockFailReward : Reward
    {
        public DestroyBlockFailReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(
            CharacterObject character,
            Intent intentCausedByCharacter,
            RewardTarget? target)
        {

            DestroyBlockIntent? blockIntent = intentCausedByCharacter as DestroyBlockIntent;

            // Intents of any other type give false; a DestroyBlockIntent gives true exactly when
            // DidSucceed is false. The target is not consulted and may be null.
            return blockIntent != null && blockIntent.DidSucceed == false;
        }
    }

}
