/*
 * Holds a cursor image and hotspot for each of two platforms, Windows and Mac, with value equality
 * over all four fields so two cursor settings can be compared or used as keys.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public struct CursorData : IEquatable<CursorData>
{
	/// <summary>
	/// FormerlySerializedAs maps data saved under the old Texture and Hotspot names onto the
	/// Windows fields.
	/// </summary>
	[FormerlySerializedAs("Texture")]
	public Texture2D WindowsTexture;
	public Texture2D MacTexture;
	[FormerlySerializedAs("Hotspot")]
	public Vector2 WindowsHotspot;
	public Vector2 MacHotspot;
	
	public bool Equals(CursorData other)
	{
		return Equals(WindowsTexture, other.WindowsTexture) && Equals(MacTexture, other.MacTexture) && WindowsHotspot.Equals(other.WindowsHotspot) && MacHotspot.Equals(other.MacHotspot);
	}

	public override bool Equals(object obj)
	{
		return obj is CursorData other && Equals(other);
	}

	public override int GetHashCode()
	{
		return HashCode.Combine(WindowsTexture, MacTexture, WindowsHotspot, MacHotspot);
	}

	public static bool operator ==(CursorData left, CursorData right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(CursorData left, CursorData right)
	{
		return !left.Equals(right);
	}
}
