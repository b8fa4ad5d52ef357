/*
 * Keeps an undo/redo history of up to 20 copies of the grid returned by the supplied getter, with
 * currentIndex pointing at the entry that matches the present state. Record appends a copy after
 * the current entry and discards any redo entries beyond it. TryUndo and TryRedo move the index
 * and hand back the stored grid. BufferChanged fires on every record and every index move.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;

public class GridBuffer
{
    const int maxBufferSize = 20;
    readonly List<VoxelGrid> buffer = new(maxBufferSize);
    int currentIndex;
    readonly Func<VoxelGrid> getGrid;

    public bool CanUndo => buffer.Count > 1 && currentIndex - 1 >= 0;
    public bool CanRedo => currentIndex + 1 > 0 && currentIndex + 1 < buffer.Count;
    public int Count => buffer.Count;

    public event Action<GridBuffer> BufferChanged;

    public GridBuffer(Func<VoxelGrid> getGrid)
    {
        this.getGrid = getGrid;
    }

    public void Clear()
    {
        buffer.Clear();
        // Starting at -1 lets the Record below put the first snapshot at index 0.
        currentIndex = -1;
        Record();
    }

    public void Record()
    {
        var g = getGrid.Invoke();
        if (g == null)
        {
            return;
        }

        currentIndex++;

        if (currentIndex < buffer.Count)
        {
            buffer.RemoveRange(currentIndex, buffer.Count - currentIndex);
        }

        buffer.Add(getGrid.Invoke().Copy());

        if (buffer.Count > maxBufferSize)
        {
            // Example: with 20 entries and the index at 19, a new record makes 21 entries at index
            // 20; dropping the oldest leaves 20 with the index back at 19.
            buffer.RemoveAt(0);
            currentIndex--;
        }

        BufferChanged?.Invoke(this);
    }

    public bool TryUndo(out VoxelGrid grid)
    {
        grid = null;

        var idx = currentIndex - 1;

        if (1 < buffer.Count && idx >= 0)
        {
            grid = SetIndexAndGetElement(idx);
            return true;
        }

        return false;
    }

    public bool TryRedo(out VoxelGrid grid)
    {
        grid = null;

        var idx = currentIndex + 1;

        if (idx > 0 && idx < buffer.Count)
        {
            grid = SetIndexAndGetElement(idx);
            return true;
        }

        return false;
    }

    private VoxelGrid SetIndexAndGetElement(int index)
    {
        var g = buffer[index];
        currentIndex = index;
        BufferChanged?.Invoke(this);
        return g;
    }
}
