/*
 * Holds global mode flags as plain static properties; demo mode starts on, and SelectObject does
 * nothing.
 */
using UnityEngine;

public static class EditorPrefUtils
{
    public static bool IsDevMode { get; set; }
    public static bool SelectHierarchyOnGameSelect { get; set; }
    public static void SelectObject(Component behaviour)
    {
    }
    public static bool IsDemoMode { get; set; } = true;
}
