/// <summary>
/// The icon a HelpBox shows beside its message: None for plain text.
/// </summary>
public enum HelpBoxMessageType
{
    None,
    Info
}
