namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// Effects an object can receive. CanReceiveEffect switches throw on values they do not list,
    /// so every new member must be added to all of them.
    /// </summary>
    public enum Effects
    {
        Slash,
        Burn,
        Push,
        Splash,
        Feed,
        HitByProjectile,
        Bounced,
        Ricocheted,
        Smack,
    }
}
