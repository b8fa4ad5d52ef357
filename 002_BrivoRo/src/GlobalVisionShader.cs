/*
 * Maintains a 64 by 64 Alpha8 mask of grid cells and, during play, publishes it each LateUpdate as
 * global shader properties together with a fade amount and an origin. Other code calls SetBounds
 * and SetPoint during the frame. LateUpdate then lowers Min to cover the points, fades every texel
 * toward zero, stamps each point's texel to 255, uploads the texture and clears the point list, so
 * points must be resubmitted every frame. Outside play mode it only writes a zero fade, the
 * current Min and a null texture.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways]
public class GlobalVisionShader : MonoBehaviour
{
    public Texture2D Texture;
    public float FadeLerp = 0.1f;

    /// <summary>
    /// Shared by all instances. Filled by SetPoint and emptied at the end of each play-mode
    /// LateUpdate.
    /// </summary>
    public static readonly List<Vector2> Points = new();
    /// <summary>
    /// Texture origin in XZ units. It starts at zero, and the shown code only ever lowers it, never
    /// raises or resets it.
    /// </summary>
    public static Vector2 Min;
    /// <summary>
    /// Smoothed vision amount sent to IsInVisionMode. It moves toward 1 or 0 by FadeLerp each
    /// frame.
    /// </summary>
    public static float DelayedAmount;
    /// <summary>
    /// Starts empty and is resized to the texture's texel count on the first play-mode LateUpdate.
    /// </summary>
    public static byte[] Pixels = new byte[0];

    /// <summary>
    /// Set externally to request vision. CalculateVision can only keep it true or switch it off.
    /// </summary>
    public static bool IsVisionEnabled { get; set; }

    private static readonly int IsInVisionMode = Shader.PropertyToID("LLM_Vision_IsInVisionMode");
    private static readonly int VisionXMin = Shader.PropertyToID("LLM_Vision_VisionXMin");
    private static readonly int VisionYMin = Shader.PropertyToID("LLM_Vision_VisionYMin");
    private static readonly int VisionTexture = Shader.PropertyToID("LLM_Vision_VisionTexture");

    private void LateUpdate()
    {
        if (!Application.isPlaying)
        {
            Shader.SetGlobalFloat(IsInVisionMode, 0f);
            Shader.SetGlobalFloat(VisionXMin, Min.x);
            Shader.SetGlobalFloat(VisionYMin, Min.y);
            Shader.SetGlobalTexture(VisionTexture, null);
            return;
        }

        const int texWidth = 64;
        const int texHeight = 64;

        // Initialize Texture
        if (!Texture)
        {
            // Alpha8 stores one byte per texel, which matches the byte layout of Pixels for
            // SetPixelData. The texture has no mipmaps.
            Texture = new(texWidth, texHeight, TextureFormat.Alpha8, false);
        }
        // Reallocating zeroes every texel, which drops any fade still in progress.
        if (Pixels.Length != texWidth * texHeight) Pixels = new byte[texWidth * texHeight];

        // Is Vision On?
        IsVisionEnabled = CalculateVision();

        // Calculate mins
        foreach (Vector2 point in Points)
        {
            // X
            if (point.x < Min.x) Min.x = point.x;
            // Y
            if (point.y < Min.y) Min.y = point.y;
        }

        // Fade out
        for (int y = 0; y < texHeight; y++)
        {
            for (int x = 0; x < texWidth; x++)
            {
                int i = y * texWidth + x;
                byte current = Pixels[i];
                byte target = 0;
                // Steps each texel toward zero by a floored fraction. Flooring a negative value
                // rounds away from zero, so any nonzero texel drops by at least 1. With FadeLerp
                // 0.1, 255 becomes 229 (floor of -25.5 is -26), and 5 becomes 4.
                Pixels[i] = (byte)(current + Mathf.FloorToInt(FadeLerp * (target - current)));
            }
        }

        // Cells
        foreach (Vector2 point in Points)
        {
            // Points are made relative to Min so each lands in a texel; a point at 64 or more
            // units from Min on either axis falls outside the texture and is skipped.
            Vector2 p = point - Min;
            int x = (int)Mathf.Floor(p.x);
            int y = (int)Mathf.Floor(p.y);
            if (x < 0 || x >= texWidth || y < 0 || y >= texHeight) continue;
            int i = y * texWidth + x;
            Pixels[i] = 255;
        }
        // Copies the byte buffer into mip 0. Apply then uploads it to the GPU for the global
        // texture.
        Texture.SetPixelData(Pixels, 0);
        Texture.Apply();

        // Shader Globals
        DelayedAmount = Mathf.Lerp(DelayedAmount, IsVisionEnabled ? 1f : 0, FadeLerp);
        Shader.SetGlobalFloat(IsInVisionMode, DelayedAmount);
        Shader.SetGlobalFloat(VisionXMin, Min.x);
        Shader.SetGlobalFloat(VisionYMin, Min.y);
        Shader.SetGlobalTexture(VisionTexture, Texture);

        // Clear
        Points.Clear();
    }

    /// <summary>
    /// Returns true only if vision is already enabled, a LevelEditor exists, a character is
    /// selected, nothing is being dragged and no UI panel is open.
    /// </summary>
    private bool CalculateVision()
    {
        if (!IsVisionEnabled) return false;

        LevelEditor editor = LevelEditor.Instance;
        if (editor == null) return false;

        if (editor.GridSelection.CurrentBehaviour is not CharacterBehaviour) return false;
        if (editor.Dragger.IsDragging) return false;
        if (BrivoRo.Animo.Unity.UI.AnimoUI.Instance.IsPanelOpen) return false;

        return true;
    }

    /// <summary>
    /// Queues a position for this frame only, converted with XZ(). Points at 64 or more units past
    /// Min are dropped when stamped.
    /// </summary>
    public static void SetPoint(Vector3 worldPos)
    {
        Points.Add(worldPos.XZ());
    }

    /// <summary>
    /// Lowers Min to one unit below the given corner on each axis. For example, a corner with XZ
    /// (-4, 2) against Min (0, 0) gives (-5, 1), so only Min.x changes to -5.
    /// </summary>
    public static void SetBounds(Vector3 min3d)
    {
        Vector2 min = min3d.XZ() - Vector2.one;
        // X
        if (min.x < Min.x) Min.x = min.x;
        // Y
        if (min.y < Min.y) Min.y = min.y;
    }

    /// <summary>
    /// Runs when the runtime loads, so the vision fade starts at zero. Min, Points and Pixels are
    /// not reset here.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        Shader.SetGlobalFloat(IsInVisionMode, 0f);
        DelayedAmount = 0f;
    }
}
