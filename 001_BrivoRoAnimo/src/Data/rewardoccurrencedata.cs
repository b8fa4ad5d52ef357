namespace BrivoRo.Animo.Data
{
	/// <summary>
	/// One reward hit, located by episode and step; RewardIndex picks the reward function.
	/// </summary>
	public struct RewardOccurrenceData
	{
		public int Step { get; set; }

		public int Episode { get; set; }

		/// <summary>
		/// The reward scratch space id.
		/// The index of the function.
		/// </summary>
		public int RewardIndex { get; set; }
	}
}
