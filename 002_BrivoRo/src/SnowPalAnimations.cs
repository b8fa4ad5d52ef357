/// <summary>
/// The snowpal's per-turn action as sent to its animator's Action parameter.
/// </summary>
public enum SnowPalAnimations
{
    Wait,
    Move,
    Turn,
    ThrowProjectile,
    CreateObject,
    Dizzy
}
