using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The training clouds. Either one cloud is shown alone (CurrentIndex set) or all of them
/// together, the multi-cloud view (CurrentIndex null).
/// </summary>
public class TrainingCloud : MonoBehaviour
{
    public List<CloudLevel> CloudLevels = new();
    public Transform CameraPivotTarget;

    public int? CurrentIndex { get; set; }

    public CloudLevel CurrentCloud => CurrentIndex is { } index ? CloudLevels[index] : null;

    /// <summary>
    /// Opens the current cloud, or every cloud in the multi-cloud view. Clouds already open stay
    /// as they are.
    /// </summary>
    public void Open()
    {
        for (var i = 0; i < CloudLevels.Count; i++)
        {
            if (CurrentIndex == null || CurrentIndex == i)
            {
                CloudLevels[i].Open();
            }
        }
    }

    /// <summary>
    /// A view change between the single and multi-cloud views keeps the cloud at newCloudIndex
    /// open; every other open cloud is closed, which saves it.
    /// </summary>
    public void Close(bool isViewChange, int? newCloudIndex)
    {
        for (var i = 0; i < CloudLevels.Count; i++)
        {
            if (isViewChange && newCloudIndex == i || !CloudLevels[i].Level.IsOpen)
            {
                continue;
            }

            CloudLevels[i].Close();
        }
    }

    /// <summary>
    /// Null when the level is not one of the clouds.
    /// </summary>
    public int? GetCloudIndex(Level level)
    {
        for (var i = 0; i < CloudLevels.Count; i++)
        {
            if (CloudLevels[i].Level == level)
            {
                return i;
            }
        }

        return null;
    }
}
