using UnityEngine;

/// <summary>
/// A compass a character's vision is drawn with; character visions only list them.
/// </summary>
[CreateAssetMenu(menuName = "Animo/Compass")]
public class CompassAsset : ScriptableObject
{
}
