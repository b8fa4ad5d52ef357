namespace BrivoRo.Animo.HeuristicAI
{
    /// <summary>
    /// The scripted behaviour a character follows instead of a brain; see
    /// <see cref="HeuristicBehaviourExtensions.DecideAction"/>. Saved as its number.
    /// </summary>
    public enum HeuristicBehaviours
    {
        StandStill = 0,
        MoveRandomly = 1,
        ChopTreesWithAxe = 2,
        WaterAllFlowers = 3,
        CrystalChopper = 4,
        SmackBallsWithBat = 5,
    }
}
