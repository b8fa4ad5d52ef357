/// <summary>
/// Where Imogen stands (island or photo booth spots), sent to her animator. The values come from
/// the dialogue and story state assets; no code names one.
/// </summary>
public enum ImogenPositions
{
}
