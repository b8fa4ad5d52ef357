/*
 * Describes a level: its id, end conditions, saved voxel grid and separate wiggle settings for
 * objects, characters and blocks, each defaulting to Wiggle(0f, 0).
 */
using BrivoRo.Animo.Learning;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Data
{
	public class LevelData
	{
		public string Id { get; set; }

		public EndCondition EndConditions { get; set; } = new EndCondition();

		public VoxelGrid SavedGrid { get; set; }

		public Wiggle ObjectWiggle { get; set; } = new Wiggle(0f, 0);

		public Wiggle CharacterWiggle { get; set; } = new Wiggle(0f, 0);

		public Wiggle BlockWiggle { get; set; } = new Wiggle(0f, 0);
	}
}
