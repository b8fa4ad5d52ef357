/// <summary>
/// Declares a class with no members, so it holds no state and does nothing.
/// </summary>
public class AnimoKeyboardControls
{

}
