using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Shovel;
using static BrivoRo.Animo.Constants.TypeIds;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Rewards.Categories
{
	[RegisterRewards]
    public class StateRewards : RewardCategory
    {

		public const string name = "StateRewards";
		/// <summary>
		/// Null means this category applies to every non-null grid.
		/// </summary>
		public override TypeIds? AssociatedObject { get; } = null;
		public override string CategoryId { get; } = name;
		/// <summary>
		/// Every static instance below must be listed here, or Get and Supports will not find it.
		/// This instance initializer runs after the static fields are set, so the entries are never
		/// null.
		/// </summary>
		protected override Reward[] SupportedRewards { get; } = new Reward[] {
			Become,
			Being

		};
		
		// Create static reward instances for every reward, so there is only a single instance for every reward in the game.
		// This will make it easier to compare reward categories and up with one another.
		public static readonly BecomeReward Become = new BecomeReward("StateRewards", nameof(Become));
		public static readonly BeingReward Being = new BeingReward("StateRewards", nameof(Being));
		

    }
}
