namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// The outcome of a <see cref="WalkIntent"/>. Fail is also the value before it executes.
    /// </summary>
    public enum MoveResults
    {
        Fail = 0,
        Success = 1,
        ClimbUp = 2,
        ClimbDown = 3,
        /// <summary>
        /// Read by the game's animations; WalkIntent never sets it.
        /// </summary>
        Turned = 4,
        /// <summary>
        /// Read by the game's animations; WalkIntent never sets it.
        /// </summary>
        NoCandidate = 5,
    }
}
