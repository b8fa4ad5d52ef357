/*
 * Declares, through ObjectInfo overrides, the fixed traits of the character type. It is a
 * CharacterObject in the Actors group that occupies its cell, is usable on the grid and cannot be
 * destroyed. It has a maximum burn amount of 30 and survives both deep and shallow water.
 * CanReceiveEffect filters which effects reach it, and RegisterConflictResolvers returns the
 * resolvers used when intents clash.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Character
{
    [Register]
    public record CharacterInfo : ObjectInfo
    {
        // --------------------------------------------------
        // PROPERTIES
        // --------------------------------------------------
        
        public override TypeIds TypeId => TypeIds.Character;
        
        public override Type Type => typeof(CharacterObject);
        
        public override TypeIds[] CreatesObjects => null;
        
        public override TypeIds[] TransformsInto => null;
        
        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;
        
        public override bool IsOccupier => true;
        
        public override bool IsUsableOnGrid => true;
        
        public override bool IsDestructible => false;
        
        public override int MaximumBurnAmount => 30;
        
        public override bool IsDestroyedInDeepWater => false;
        
        public override bool IsDestroyedInShallowWater => false;
        
        public override float UsePriority => 1;

        // --------------------------------------------------
        // FUNCTIONS
        // --------------------------------------------------

        public override bool CanReceiveEffect(Effects effect)
        {
            // Slash, Burn, Push, HitByProjectile and Smack reach a character, while Splash, Feed,
            // Bounced and Ricocheted do not. Any Effects value not listed throws, so a new enum
            // member needs an arm here and in the matching switches of the other object types.
            return effect switch
            {
                Effects.Slash => true,
                Effects.Burn => true,
                Effects.Push => true,
                Effects.Splash => false,
                Effects.Feed => false,
                Effects.HitByProjectile => true,
                Effects.Bounced => false,
                Effects.Ricocheted => false,
                Effects.Smack => true,
                _ => throw new InvalidOperationException(),
            };
        }

        /// <summary>
        /// Produces a fresh CharacterObject on each call, matching the Type declared above.
        /// </summary>
        public override GridObject CreateObject() => new CharacterObject();

        /// <summary>
        /// Resolvers are paired with a weight, here 5 for walking, -3 for the execute-all
        /// fallback and -4 for the terminal notices, which report what happened and all run.
        /// </summary>
        public override List<(float, IntentConflictResolver)> RegisterConflictResolvers()
        {
            // Each entry pairs a priority from IntentPriorities with a resolver. Walking gets its
            // own WalkIntent.ResolveWalk, while the Hug and terminal priorities both use
            // ExecuteAllConflictResolver.Resolve.
            return new List<(float, IntentConflictResolver)>
            {
                (IntentPriorities.CharacterWalk, WalkIntent.ResolveWalk),
                (IntentPriorities.Hug, Intents.ConflictResolvers.ExecuteAllConflictResolver.Resolve),
                (IntentPriorities.TerminalPriority, Intents.ConflictResolvers.ExecuteAllConflictResolver.Resolve),
            };
        }
    }
}
