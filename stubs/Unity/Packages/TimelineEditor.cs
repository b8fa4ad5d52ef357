// Stand-in for the TimelineEditor package: only present so that its namespace resolves.
namespace TimelineEditor
{
    internal static class NamespaceAnchor
    {
    }
}
