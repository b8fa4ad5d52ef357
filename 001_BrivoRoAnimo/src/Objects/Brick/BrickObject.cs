namespace BrivoRo.Animo.Objects.Brick
{
	using System;
	using BrivoRo.Animo.Config;
	using BrivoRo.Animo.Constants;
	using BrivoRo.Animo.Objects.Obstacle;

	// Info
	/// <summary>
	/// The basic brick of the item bar: a solid block that, like an obstacle, takes no effect and
	/// shares its cell with nothing.
	/// </summary>
	[Register]
	public record BrickInfo : ObstacleInfo
	{
		public override TypeIds TypeId => TypeIds.Brick;
		public override Type Type => typeof( BrickObject );

		public override GridObject CreateObject( )
		{
			return new BrickObject( );
		}
	}

	// Object
	public class BrickObject : GridObject
	{
	}
}
