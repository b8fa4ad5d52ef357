// Stand-in for UnityEngine.Timeline's Marker: a plain asset; no timeline plays it.
namespace UnityEngine.Timeline
{
    public abstract class Marker : ScriptableObject
    {
    }
}
