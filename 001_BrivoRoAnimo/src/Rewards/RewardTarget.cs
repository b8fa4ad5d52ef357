/*
 * Identifies what a reward applies to as a kind plus one integer whose meaning depends on the
 * kind: an object type, a character id, a ground material, a height or a character state. Static
 * factories build each kind, and the typed accessors read Id back only when Type matches. Equality
 * and hashing use both fields, so targets compare by value and can serve as keys. Both fields are
 * serialized, so a saved target keeps its kind and its id.
 */
using System;
using Newtonsoft.Json;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// The object that a reward applies to
    /// </summary>
   
    [JsonObject(MemberSerialization.OptIn)]
    public readonly struct RewardTarget : IEquatable<RewardTarget>
    {
        [JsonProperty]
        public RewardTargetTypes Type { get; }
        [JsonProperty]
        public int Id { get; }

        public RewardTarget(RewardTargetTypes type, int id)
        {
            Type = type;
            Id = id;
        }

        /// <summary>
        /// Each accessor casts Id to the type its kind implies and throws InvalidCastException on a
        /// target of another kind, so callers check Type first, as ToString does.
        /// </summary>
        public TypeIds ObjectTypeTarget => (TypeIds)CheckType(RewardTargetTypes.ObjectType);
        public int CharacterTarget => CheckType(RewardTargetTypes.Characters);
        public GroundMaterials GroundTarget => (GroundMaterials)CheckType(RewardTargetTypes.GroundTargets);
        public int HeightTarget => CheckType(RewardTargetTypes.Heights);
        public CharacterObject.States StateTarget => (CharacterObject.States)CheckType(RewardTargetTypes.States);

        private int CheckType(RewardTargetTypes type)
        {
            if(type != Type)
                throw new InvalidCastException($"Target is of type {Type}, not of type {type}");
            return Id;
        }

        public static RewardTarget ObjectType(TypeIds typeId) => new RewardTarget(RewardTargetTypes.ObjectType, (int)typeId);
        /// <summary>
        /// Ids 0 and -1 are taken by AnyCharacter and Autonimo, so only positive ids name a
        /// specific character; Character(0) or Character(-3) throws.
        /// </summary>
        public static RewardTarget Character(int characterId)
        {
            if(characterId <= 0) throw new Exception("Attempted to create a character reward target for autonimo");
            return new RewardTarget(RewardTargetTypes.Characters, characterId);
        }
        /// <summary>
        /// Any character will match this 
        /// </summary>
        public static RewardTarget AnyCharacter() => new RewardTarget(RewardTargetTypes.Characters, 0);
        public static RewardTarget Autonimo() => new RewardTarget(RewardTargetTypes.Characters, -1);
        public static RewardTarget Ground(GroundMaterials ground) => new RewardTarget(RewardTargetTypes.GroundTargets, (int)ground);
        public static RewardTarget Height(int height) => new RewardTarget(RewardTargetTypes.Heights, height);
        public static RewardTarget State(CharacterObject.States state) => new RewardTarget(RewardTargetTypes.States, (int)state);
        /// <summary>
        /// These four kinds carry no data and always use Id 0, so two targets of the same such kind
        /// are always equal.
        /// </summary>
        public static RewardTarget Anything() => new RewardTarget(RewardTargetTypes.Anything, 0);
        public static RewardTarget Nothing() => new RewardTarget(RewardTargetTypes.Nothing, 0);
        public static RewardTarget Block() => new RewardTarget(RewardTargetTypes.Block, 0);
        public static RewardTarget Fail() => new RewardTarget(RewardTargetTypes.Fail, 0);
        /// <summary>
        /// Value equality on both fields: Height(2) equals another Height(2), but not a State or
        /// ObjectType target whose Id is also 2.
        /// </summary>
        public bool Equals(RewardTarget other)
        {
            return Type == other.Type && Id == other.Id;
        }
        
        public override bool Equals(object obj)
        {
            return obj is RewardTarget other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                //Low risk of veryyyyyy rare collisions because multiple targets have 0 as an ID (anywhere, nothing, block, fail).
                //Because of this collisions on combining these targets is unlikely in the rewards.
                return ((int) Type * 397) ^ Id;
            }
        }
        
        public static bool operator ==(RewardTarget left, RewardTarget right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(RewardTarget left, RewardTarget right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Builds the kind name followed by the typed value, so Height(3) gives "Heights: 3" and
        /// Character(5) gives "Characters: Character5"; the data-less kinds end after the colon and
        /// space.
        /// </summary>
        public override string ToString()
        {
            var targetName = $"{Type}: ";        
            object name = Type switch
            {
                RewardTargetTypes.ObjectType => ObjectTypeTarget,
                RewardTargetTypes.GroundTargets => GroundTarget,
                RewardTargetTypes.Characters => $"Character{CharacterTarget}",
                RewardTargetTypes.States => StateTarget,
                RewardTargetTypes.Heights => HeightTarget,
                _ => string.Empty
            };
            return targetName + name;
        }
    }
}
