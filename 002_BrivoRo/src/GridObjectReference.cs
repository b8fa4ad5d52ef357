/*
 * A serializable, typed handle to a grid object by GUID. Unity stores it as a string field that is
 * converted to and from the Guid around serialization. Equality, hashing, ordering and all
 * conversions go through that Guid alone, and GetObject resolves it against whichever grid is
 * passed in.
 */
using System;
using BrivoRo.Animo;
using UnityEngine;

[Serializable]
public struct GridObjectReference<T> : ITypeProvider, IEquatable<GridObjectReference<T>>, IComparable<GridObjectReference<T>>, ISerializationCallbackReceiver
    where T : GridObject
{
    [SerializeField] private string SerializedGuid;
    public Guid InstanceId { get; set; }

    public Type Type => typeof(T);

    /// <summary>
    /// Lets other code name the private serialized field.
    /// </summary>
    public const string SerializedGuidFieldName = nameof(SerializedGuid);

    public GridObjectReference(Guid instanceId)
    {
        InstanceId = instanceId;
        // A struct constructor must assign every field. The string is filled in by
        // OnBeforeSerialize.
        SerializedGuid = null;
    }

    public override bool Equals(object obj)
    {
        if (obj is GridObjectReference<T> other)
        {
            return Equals(other);
        }

        return false;
    }

    public bool Equals(GridObjectReference<T> other)
    {
        return InstanceId.Equals(other.InstanceId);
    }

    /// <summary>
    /// Matches an object by its InstanceId. A null object never matches.
    /// </summary>
    public bool Equals(T other)
    {
        return other != null && InstanceId.Equals(other.InstanceId);
    }

    public override int GetHashCode()
    {
        return InstanceId.GetHashCode();
    }

    public void OnAfterDeserialize()
    {
        // new Guid throws on a null or malformed string, so the reference falls back to Guid.Empty
        // and logs a warning instead of failing deserialization.
        try
        {
            InstanceId = new Guid(SerializedGuid);
        }
        catch
        {
            InstanceId = Guid.Empty;
            Debug.LogWarning("Attempted to parse invalid GUID string '" + SerializedGuid + "'. GUID will set to System.Guid.Empty");
        }
    }

    public void OnBeforeSerialize()
    {
        SerializedGuid = InstanceId.ToString();
    }

    public override string ToString()
    {
        return InstanceId.ToString();
    }

    public static bool operator ==(GridObjectReference<T> a, GridObjectReference<T> b) => a.InstanceId == b.InstanceId;
    public static bool operator !=(GridObjectReference<T> a, GridObjectReference<T> b) => a.InstanceId != b.InstanceId;

    public static implicit operator GridObjectReference<T>(Guid guid) => new(guid);
    public static implicit operator Guid(GridObjectReference<T> unityGuid) => unityGuid.InstanceId;
    public static implicit operator Guid?(GridObjectReference<T> unityGuid) => unityGuid.InstanceId;
    /// <summary>
    /// Unlike OnAfterDeserialize, this conversion throws on a malformed string rather than falling
    /// back to Guid.Empty.
    /// </summary>
    public static implicit operator GridObjectReference<T>(string serializedGuid) => new(Guid.Parse(serializedGuid));
    public static implicit operator string(GridObjectReference<T> serializedGuid) => serializedGuid.ToString();

    public int CompareTo(GridObjectReference<T> other)
    {
        return InstanceId.CompareTo(other.InstanceId);
    }

    /// <summary>
    /// The lookup goes by GUID in the given grid, so one reference can resolve in different grids,
    /// such as the live grid and the island's original grid.
    /// </summary>
    public T GetObject(VoxelGrid grid)
    {
        return grid.GetObjectById<T>(InstanceId);
    }
}
