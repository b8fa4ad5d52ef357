/*
 * A torch is lit while a fire overlaps it and goes out when that fire stops overlapping, and a
 * reward category scores these events. Overlap callbacks store the fire in the serialized Fire
 * reference and queue OnLightTorchIntent or OnExtinguishTorchIntent; the rewards pay out when a
 * character-caused intent of those types reports WasLit or WasExtinguished.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using System;

namespace BrivoRo.Animo.Objects.Torch
{
    public class TorchObject : GridObject
    {
        [JsonProperty]
        [Reference]
        public FireObject Fire { get; set; }

        /// <summary>
        /// A torch off the grid reads as unlit even while Fire is still set.
        /// </summary>
        public bool IsLit => IsOnGrid && Fire != null;

        /// <summary>
        /// The observation is (1, 0) when lit and (0, 0) otherwise.
        /// </summary>
        public override (float, float) StateObservation => (IsLit ? 1 : 0, 0);

        public override bool OnEffect(Effects effect, GridObject source, List<Intent> outIntents)
        {
            // Burn returns false without reaching the base handler; the torch is lit through fire
            // overlap below instead.
            if (effect == Effects.Burn) return false;

            return base.OnEffect(effect, source, outIntents);
        }

        public override void OnOverlapStarted(VoxelGrid grid, List<Intent> outIntents, GridObject overlappingObject)
        {
            base.OnOverlapStarted(grid, outIntents, overlappingObject);
            if (overlappingObject is not FireObject fire) return;

            // A second fire arriving while one is recorded logs an error, yet it still replaces
            // the recorded fire and queues another light intent unless it is the same fire.
            if (Fire != null)
                AnimoLogger.LogError("Overlapping multiple fires");

            if (Fire == fire) return;

            Fire = fire;

            OnLightTorchIntent intent = LeaseIntent<OnLightTorchIntent>();
            intent.Fire = fire;

            outIntents.Add(intent);
        }

        public override void OnOverlapEnded(VoxelGrid grid, List<Intent> outIntents, GridObject overlappingObject)
        {
            base.OnOverlapEnded(grid, outIntents, overlappingObject);
            if (overlappingObject is not FireObject fire) return;

            // An overlap ending for any fire other than the recorded one is ignored, so a fire
            // that was replaced earlier does not put the torch out.
            if (Fire != fire) return;

            if (Fire == null)
                throw new Exception("Fire was not set");

            Fire = null;

            outIntents.Add(LeaseIntent<OnExtinguishTorchIntent>(grid));
        }
    }

    [RegisterRewards]
    public class TorchRewards : RewardCategory
    {
        public const string name = "TorchRewards";

        public static LightTorchReward Lit = new(name, "Lit");
        public static PutOutTorchReward PutOut = new(name, "PutOut");
        public static ObjectDestroyedReward ObjectDestroyed = new(name, "Destroyed", TypeIds.Torch);

        public override TypeIds? AssociatedObject => TypeIds.Torch;
        public override string CategoryId => name;
        protected override Reward[] SupportedRewards { get; } = new Reward[] { Lit, PutOut, ObjectDestroyed };
    }

    public class LightTorchReward : Reward
    {

        public LightTorchReward(string categoryId, string rewardId)
          : base(categoryId, rewardId)       { }
        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget? target = null)
        {
            return intentCausedByCharacter is OnLightTorchIntent onLightTorchIntent && onLightTorchIntent.WasLit;
        }
    }

    public class PutOutTorchReward : Reward
    {
        public PutOutTorchReward(string categoryId, string rewardId)
            : base(categoryId, rewardId) { }

        public override bool EvaluateOnIntentExecute(CharacterObject characterObject, Intent intentCausedByCharacter, RewardTarget? target = null)
        {
            return intentCausedByCharacter is OnExtinguishTorchIntent onExtinguishTorchIntent && onExtinguishTorchIntent.WasExtinguished;
        }
    }
}
