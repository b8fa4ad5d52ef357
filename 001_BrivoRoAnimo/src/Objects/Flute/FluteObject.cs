namespace BrivoRo.Animo.Objects.Flute
{
		/// <summary>
		/// Simple object with no behavior.
/// </summary>
public class FluteObject : GridObject
{

}
}
