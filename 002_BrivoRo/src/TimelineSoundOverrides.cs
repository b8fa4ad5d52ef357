/// <summary>
/// How a timeline marker changes ambience or music: keep the default, mute it, or play an override.
/// </summary>
public enum TimelineSoundOverrides
{
    Default,
    Mute,
    Override
}
