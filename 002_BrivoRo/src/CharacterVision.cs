/*
 * Serializable mask of which cells around a character lie in its vision, stored row by row in a
 * flat bool array of Size.x by Size.y cells. The indexer maps a cell to that array, and OnValidate
 * keeps the array length and the character's own cell consistent with Size.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class CharacterVision
{
    [FormerlySerializedAs("VisionImage")] public Sprite VisionSprite;
    public Vector2Int Size = new(5, 5);
    public Vector2Int CharPosition = new(2, 2);
    public List<CompassAsset> Affinities = new();
    /// <summary>
    /// An all-true 5 by 5 mask, matching the default Size.
    /// </summary>
    public readonly static bool[] DefaultVisionMask = new int[] { 1, 1, 1, 1, 1,
                                                                  1, 1, 1, 1, 1,
                                                                  1, 1, 1, 1, 1,
                                                                  1, 1, 1, 1, 1,
                                                                  1, 1, 1, 1, 1}
                                                         .Select(it => it != 0)
                                                         .ToArray();

    

    public bool[] VisionMask;


    /// <summary>
    /// The second coordinate selects the row. There are no bounds checks, so an x past the width
    /// reaches into the next row: (5, 0) in a 5-wide grid hits (0, 1).
    /// </summary>
    public bool this[int x, int y]
    {
        get => VisionMask[GetArrayOffset(x, y)];
        set => VisionMask[GetArrayOffset(x, y)] = value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetArrayOffset(int x, int z)
    {
        // For example, (3, 2) in a 5-wide grid gives 2 * 5 + 3 = 13.
        return z * Size.x + x;
    }

    /// <summary>
    /// A size change replaces the whole mask with a new all-false array instead of copying it. The
    /// character cell is then clamped into the grid and set true, so the character always sees its
    /// own cell.
    /// </summary>
    public void OnValidate()
    {
        var length = Size.x * Size.y;
        if (VisionMask.Length != length)
            VisionMask = new bool[length];
        CharPosition.x = Mathf.Clamp(CharPosition.x, 0, Size.x - 1);
        CharPosition.y = Mathf.Clamp(CharPosition.y, 0, Size.y - 1);
        if (length > 0)
            this[CharPosition.x, CharPosition.y] = true;
    }

}
