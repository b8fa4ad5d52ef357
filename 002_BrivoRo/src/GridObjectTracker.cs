/*
 * Each frame copies the world position and rotation of the referenced grid object's behaviour in
 * the current level onto this transform, and leaves the transform unchanged when there is no level
 * or no such behaviour.
 */
using BrivoRo.Animo;
using UnityEngine;

public class GridObjectTracker : MonoBehaviour
{
    [SerializeField]
    private GridObjectReference<GridObject> ObjectToTrack;

    private void Update()
    {
        Level level = LevelManager.Instance.Level;
        if (!level) return;

        GridObjectBehaviour object2Track = level.Controller.GetObjectBehaviour(ObjectToTrack.InstanceId, false);
        if (!object2Track) return;

        Transform objectTransform = object2Track.transform;

        Transform thisTransform = transform;
        thisTransform.position = objectTransform.position;
        thisTransform.rotation = objectTransform.rotation;
    }
}
