// Stand-in for UnityEngine.AI: only present so that its namespace resolves; no navigation.
namespace UnityEngine.AI
{
    internal static class NamespaceAnchor
    {
    }
}
