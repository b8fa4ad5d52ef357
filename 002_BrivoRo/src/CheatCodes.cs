/*
 * Gates keyboard cheat triggers behind an environment switch. The switch is read once and
 * lower-cased when the type is first used. In the editor cheats are always on; in a build the
 * value must be "true", "on" or "yes".
 */
using System;
using FMODUnity;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;

internal static class CheatCodes
{
    private static readonly string EnvVar = Environment.GetEnvironmentVariable("ANIMO_CHEATS")?.ToLowerInvariant();

    private static bool HasCheats =>
        !Application.isEditor ? EnvVar is "true" or "on" or "yes" : true;

    static CheatCodes()
    {
        if (EnvVar != null)
        {
            // Logged only when the variable is set, showing both the raw value and the resulting
            // gate.
            Debug.Log($"CHEATS: {EnvVar} - {HasCheats}");
        }
    }

    /// <summary>
    /// Cheats are suppressed while UI text is being edited, so typing Shift plus a letter fires
    /// nothing.
    /// </summary>
    private static bool AreCheatsActive => HasCheats && !AnimoUI.IsEditingText;
    private static bool Modifier => Keyboard.current.shiftKey.isPressed;
    /// <summary>
    /// Each trigger is true only in the frame the key goes down while Shift is held.
    /// </summary>
    public static bool SkippedTimeline => AreCheatsActive && Modifier && Keyboard.current.xKey.wasPressedThisFrame;
    public static bool SkippedTutorial => AreCheatsActive && Modifier && Keyboard.current.cKey.wasPressedThisFrame;
    public static bool UnlockEverything => AreCheatsActive && Modifier && Keyboard.current.aKey.wasPressedThisFrame;
    public static bool CompleteQuest => AreCheatsActive && Modifier && Keyboard.current.qKey.wasPressedThisFrame;
    public static bool GoToCredits => AreCheatsActive && Modifier && Keyboard.current.eKey.wasPressedThisFrame;
}
