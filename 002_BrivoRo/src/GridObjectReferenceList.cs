/*
 * Holds an ordered list of typed grid object references and resolves them in bulk. Results are
 * appended to caller-supplied lists, which are never cleared here.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using UnityEngine;

[Serializable]
public class GridObjectReferenceList<T> : ITypeProvider where T : GridObject
{
    public List<GridObjectReference<T>> List = new();

    public Type Type => typeof(T);

    public void GetObjectPositions(VoxelGrid grid, List<Vec3Int> outPositions)
    {
        for (int i = 0; i < List.Count; i++)
        {
            var objRef = List[i];

            // Adds exactly one position per reference, so output indices match List indices. A
            // missing object is logged and stands in as Vec3Int.Zero.
            if (grid.GetObjectById(objRef.InstanceId) is { } obj) { outPositions.Add(obj.Position); continue; }
            Debug.Log($"Could not find object ref with id: {objRef.InstanceId} at index {i}");
            outPositions.Add(Vec3Int.Zero);
        }
    }

    public void GetObjects(VoxelGrid grid, List<T> outObjects)
    {
        // Matches on OriginalInstanceId, not InstanceId, scanning every grid object for each
        // reference and taking the first match. References with no match add nothing, so indices
        // can shift.
        foreach (var objRef in List)

            foreach (var obj in grid.Objects)
            {
                if (obj is T typedObject && typedObject.OriginalInstanceId == objRef.InstanceId)
                {
                    outObjects.Add(typedObject);
                    break;
                }
            }
    }

    public void GetBehaviours<TBehaviour>(Level level, List<TBehaviour> outObjects) where TBehaviour : GridObjectBehaviour
    {
        foreach (var objRef in List)
        {
            var objectBehaviour = level.Controller.GetObjectBehaviour(objRef.InstanceId);
            // The cast throws if the behaviour is not a TBehaviour. If the lookup returns null,
            // null is added.
            outObjects.Add((TBehaviour)objectBehaviour);
        }
    }

    public int IndexOf(Guid instanceId)
    {
        for (int i = 0; i < List.Count; i++)
        {
            if (List[i].InstanceId == instanceId) return i;
        }

        // -1 means no reference has that id.
        return -1;
    }
}
