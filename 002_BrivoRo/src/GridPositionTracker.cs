/*
 * Each frame moves this transform to the world position of a fixed grid cell in the current level,
 * if a level is loaded.
 */
using BrivoRo.Animo;
using UnityEngine;

public class GridPositionTracker : MonoBehaviour
{
    [GridPosition]
    [SerializeField]
    private Vector3Int PositionToTrack;

    private void Update()
    {
        Level level = LevelManager.Instance.Level;
        if (level == null) return;

        transform.position = level.View.GridToWorldPosition(PositionToTrack.ToAnimo(), GroundCoordinateTypes.Raw);
    }
}
