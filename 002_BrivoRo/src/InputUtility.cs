using UnityEngine;

/// <summary>
/// Converts screen distances to physical ones, so gestures feel the same on any display.
/// </summary>
public static class InputUtility
{
    /// <summary>
    /// With 96 dots per inch, 48 pixels give half an inch.
    /// </summary>
    public static float PixelsToInches(float pixels)
    {
        return pixels / Screen.dpi;
    }
}
