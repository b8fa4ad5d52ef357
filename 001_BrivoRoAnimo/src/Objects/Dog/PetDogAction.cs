/*
 * Lets a character pet a dog and rewards it for doing so. PetDogIntent, a use intent whose source
 * is the dog, asks the dog to accept the pet and records whether it succeeded. When the dog holds
 * an item that it can release and the user can grab, the intent passes that item over through
 * child intents. PetDogReward reads the success flag after execution, and DogRewards registers it
 * beside a reward for destroying a dog.
 */
using System.Collections.Generic;
using System.Numerics;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;

namespace BrivoRo.Animo.Objects.Dog
{
    /// <summary>
    /// All of the potential rewards for interacting with a <see cref="DogObject"/>.
    /// </summary>
    [Config.RegisterRewards]
    public class DogRewards : RewardCategory
    {
        // --------------------------------------------------
        // MEMBERS
        // --------------------------------------------------

        public const string name = nameof(DogRewards);

        /// <summary>
        /// The reward ids are the literals "Pet" and "Destroy" rather than the field names, while
        /// the category id still comes from nameof.
        /// </summary>
        public static readonly PetDogReward PetDog = new PetDogReward(nameof(DogRewards), "Pet");

        public static readonly ObjectDestroyedReward DestroyDog = new ObjectDestroyedReward(nameof(DogRewards), "Destroy", TypeIds.Dog);

        // --------------------------------------------------
        // PROPERTIES
        // --------------------------------------------------

        public override TypeIds? AssociatedObject => TypeIds.Dog;

        public override string CategoryId => name;

        protected override Reward[] SupportedRewards { get; } =
        {
            PetDog,
            DestroyDog
        };
    }

    /// <summary>
    /// A reward for when the character pets the dog.
    /// </summary>
    public class PetDogReward : Reward
    {
        // --------------------------------------------------
        // CONSTRUCTORS
        // --------------------------------------------------

        public PetDogReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
        {
            // Only the intent's type and its success flag are checked; the character and target
            // arguments are not consulted.
            return intentCausedByCharacter is PetDogIntent { DidSucceed: true };
        }
    }

    /// <summary>
    /// An action for petting a <see cref="DogObject"/>.
    /// </summary>
    public class PetDogIntent : UseIntent
    {
        // --------------------------------------------------
        // MEMBERS
        // --------------------------------------------------
        
        private bool _didSucceed;

        // --------------------------------------------------
        // PROPERTIES
        // --------------------------------------------------

        public override float Priority => IntentPriorities.PetDog;

        public override bool DidSucceed => _didSucceed;
        
        public new DogObject Source => (DogObject)base.Source;

        // --------------------------------------------------
        // FUNCTIONS
        // --------------------------------------------------

        protected override void OnRecycle()
        {
            base.OnRecycle();
            // Resetting the flag keeps a recycled intent from reporting the previous pet as
            // successful.
            _didSucceed = false;
        }

        protected override void OnCalculateAffectedCells(List<Vec2Int> outAffectedCells)
        {
            // Both the user's and the dog's cells are affected, since the handover can change what
            // either of them holds.
            outAffectedCells.Add(User.Cell);
            outAffectedCells.Add(Source.Cell);
        }

        protected override void OnExecute(List<Intent> outChildIntents)
        {
            // A refused pet leaves DidSucceed false and stops before any item moves.
            if (!Source.Pet(User))
                return;

            _didSucceed = true;
            HoldableObject heldObject = Source.HeldObject;
            if (heldObject == null)
                return;

            // The handover needs both checks to pass; otherwise the pet still counts as a success
            // but the dog keeps its item. When both pass, the child intents are added in order:
            // the dog's release, then the user's release of its own item if it holds one, then the
            // grab.
            if (!Source.CanRelease(heldObject) || !User.CanGrab(heldObject, true))
                return;
            
            // Have the dog release its held item
            Source.Release(heldObject, outChildIntents);
            
            // If the user is also already holding an item, release it
            if (User.HeldObject != null)
                User.Release(User.HeldObject, outChildIntents);
            
            // Have the user grab the dog's old held item
            User.Grab(heldObject, outChildIntents);
        }
    }
}
