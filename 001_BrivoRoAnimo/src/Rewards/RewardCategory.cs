using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Rewards
{
	/// <summary>
	/// A RewardCategory is a class that groups up a collection of Rewards for a specific type of object.
	/// For example, <see cref="Categories.ActionRewards"/> is a collection of all rewards for characters to
	///				interact with a game object.
	/// </summary>
	public abstract class RewardCategory
	{
		public abstract string CategoryId { get; }
		protected abstract Reward[] SupportedRewards { get; }
		
		/// <summary>
		/// Returns null when this rewardCategory is always active (ie you can apply it to any grid)
		///					Otherwise returns the associated gameobject
		/// </summary>
		public abstract TypeIds? AssociatedObject { get; }

		/// <summary>
		/// Exposes SupportedRewards read-only, so callers cannot replace its entries.
		/// </summary>
		public ReadOnlyArray<Reward> Rewards => SupportedRewards;

		/// <summary>
		/// Returns true if this category applies to the given grid.
		/// </summary>
		/// <param name="grid"></param>
		/// <returns></returns>
		public virtual bool AppliesToGrid(VoxelGrid grid)
		{
			if (grid == null)
			{
				return false;
			}
			
			if (!AssociatedObject.HasValue)
			{
				return true;
			}

			// A category tied to an object applies only when the grid holds, or can produce, that
			// object.
			return GridContainsObject(grid, AssociatedObject.Value);
		}
		
		public Reward Get(string rewardId)
		{
			if (rewardId == null)
			{
				return null;
			}

			// This is a linear search by id where the first match wins, so a duplicate id would
			// hide any later reward with it.
			foreach (var reward in Rewards)
			{
				if (reward.RewardId == rewardId)
				{
					return reward;
				}
			}

			return null;
		}

		public bool Supports(Reward value)
		{
			foreach (var reward in Rewards)
			{
				// With default equality only the same instance matches, which is why each reward
				// exists as a single static instance.
				if (Equals(reward, value))
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Any object of the type, or one that creates or transforms into it, is enough for a
		/// match. This lets a category apply before its object appears. An empty grid returns
		/// false.
		/// </summary>
		public static bool GridContainsObject(VoxelGrid grid, TypeIds objectType)
		{
			foreach (var obj in grid.Objects)
			{
				if (obj.TypeId == objectType)
				{
					return true;
				}
				
				// Also, this might create the associated object?
				if (obj.Info.DoesCreate(objectType))
				{
					return true;
				}
				
				// Also, this might transform into the associated object?
				if (obj.Info.DoesTransformInto(objectType))
				{
					return true;
				}
			}

			return false;
		}
		
		
		
	}
}
