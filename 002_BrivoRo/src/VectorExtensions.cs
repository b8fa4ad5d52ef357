using BrivoRo.Animo.Numerics;
using UnityEngine;

/// <summary>
/// Conversions between the engine's vectors and the simulation core's vectors, plus ground-plane
/// projections.
/// </summary>
public static class VectorExtensions
{
    public static Vec3Int ToAnimo(this Vector3Int v)
    {
        return new Vec3Int(v.x, v.y, v.z);
    }

    public static System.Numerics.Vector3 ToAnimo(this Vector3 v)
    {
        return new System.Numerics.Vector3(v.x, v.y, v.z);
    }

    public static Vector3 ToUnity(this Vec3Int v)
    {
        return new Vector3(v.X, v.Y, v.Z);
    }

    /// <summary>
    /// Each component rounded to the nearest integer, halves to even like Mathf.RoundToInt.
    /// </summary>
    public static Vector3Int RoundToInt(this Vector3 v)
    {
        return new Vector3Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
    }

    /// <summary>
    /// The ground-plane part: x stays x, z becomes y.
    /// </summary>
    public static Vector2 XZ(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    /// <summary>
    /// A ground-plane direction back in 3D: y becomes z, height 0.
    /// </summary>
    public static Vector3 ToVector3XZ(this Vector2 v)
    {
        return new Vector3(v.x, 0f, v.y);
    }
}
