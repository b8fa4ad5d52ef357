using UnityEngine;

public static class CanvasExtensions
{
    /// <summary>
    /// The point in the canvas's local space that lies over <paramref name="worldPosition"/> as the
    /// main camera sees it, for a screen space overlay canvas.
    /// </summary>
    public static Vector3 WorldToCanvasPoint(this Canvas canvas, Vector3 worldPosition)
    {
        Vector2 screenPoint = Camera.main.WorldToScreenPoint(worldPosition);
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)canvas.transform, screenPoint, null, out var localPoint);
        return localPoint;
    }
}
