using System;

namespace BrivoRo.Animo.Intents
{
	/// <summary>
	/// The execution priority of intents fired in a turn is determined by this list.
	/// Everything else in our stack is based on it, allowing us to play around with
	/// individual priorities, or swap the priority of all instances of an intent inside
	/// a single class.
	/// EG In our dropping mechanics, we might switch what happens when a tree is shook -
	///		something different might be dropped from the tree, or a new action might
	///		cause fruits to spawn 
	/// </summary>
	public static class IntentPriorities
	{
		public const float CreateHeldObject = 400;
		public const float GiftFlower = 300;
		public const float Tap = 200;
		public const float MakeBlock = 100;
		public const float DestroyBlock = 99;
		public const float Watering = 12;
		public const float Burn = 11;
		public const float Smack = 7.5f;
		public const float PushLargeSnowball = 7.25f;
		public const float PushObject = 7;
		public const float PetDog = 6.75f;
		public const float DogAction1 = 6.5f;
		public const float DogAction2 = 6f;
		public const float CharacterWalk = 5;
		public const float CharacterTurn = 4.5f;
		public const float TakeSnowball = 4.25f;
		public const float GrabObject = 4;
		public const float Plant = 3.75f;
		public const float MakeFlowerSeed = 3.65f;
		public const float Paint = 3.5f;
		public const float ShakeTreeWithFruits = 3.2f;
		public const float Slash = 2.9f;
		public const float SpawnTreeFruits = 2.875f;
		public const float TransformObject = 2.825f;
		public const float CollectCrystal = 2.75f;
		public const float ThrowSmallSnowball = 2.55f;
		public const float KickBall = 2.54f;
		public const float ThrowBall = 2.53f;
		public const float BallRoll = 2.52f;
		public const float ArcLaunch = 2.51f;
		public const float ForceDrop = 2.49f;
		public const float LightTorch = -1;
		public const float ExtinguishTorch = -2;
		public const float Hug = -3;
		public const float UseFailed = -3.3f;
		/// <summary>
		/// All terminal reactions share -4, so their relative order depends on the sort alone.
		/// </summary>
		public const float TerminalPriority = -4;
		public const float OnCharacterStateChanged = TerminalPriority;
		public const float OnDestroyed = TerminalPriority;
		public const float OnMoved = TerminalPriority;
		public const float OnTargeted = TerminalPriority;
		public const float OnCreatedIntent = TerminalPriority;
		public const float OnCaughtIntent = TerminalPriority;

		/// <summary>
		/// This is settable and defaults to 0, which places feeding between ForceDrop and
		/// LightTorch unless it is assigned.
		/// </summary>
		public static float FeedTreeFruit { get; set; }
		public static float Talk { get; set; }

		/// <summary>
		/// Used to sort the list of intents being processed before executing them
		/// </summary>
		public static int EarlyToLateComparer(Intent x, Intent y) => -x.Priority.CompareTo(y.Priority);
	}

	public class InvalidIntentException : Exception
	{
		public InvalidIntentException(Intent intent, string propertyName, string message = null) : base($"Intent of type {intent.GetType()} was not properly set up. Incorrect property property: {propertyName}. {message}") { }
	}
}
