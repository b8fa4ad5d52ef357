/*
 * Stores a grid as JSON and parses it lazily into a cached VoxelGrid, which editor edits clear.
 */
using UnityEngine;
using BrivoRo.Animo;

public class JsonGridData : ScriptableObject {
    [TextArea(20, 40)]
    public string Json;

    [ReadOnly]
    public int Version = 1;

    private VoxelGrid _grid;
    public VoxelGrid Grid => _grid ??= VoxelGrid.FromJson(Json);

    private void OnValidate() {
        _grid = null;
    }
}
