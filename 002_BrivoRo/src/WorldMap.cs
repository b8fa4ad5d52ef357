using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The world map of island dioramas. While open it tracks the diorama under the pointer, and a
/// click on an unlocked one opens its island.
/// </summary>
public class WorldMap : MonoBehaviour
{
    public Transform CameraPivotTarget;
    public Camera Camera;
    public LayerMask DioramaLayers;
    public bool IsOpen;

    public StoryState StoryState => CommonSaveData.GetCurrentStoryState();

    public IslandDiorama HoveredDiorama { get; private set; }

    /// <summary>
    /// The quest island that the current story state unlocks, if any.
    /// </summary>
    public IslandAsset HintedIsland => PrefabLibrary.Instance.QuestIslands.Find(island => island.UnlockStoryState == StoryState);

    public void Open()
    {
        IsOpen = true;
    }

    public void Close()
    {
        IsOpen = false;
        HoveredDiorama = null;
    }

    private void Update()
    {
        if (!IsOpen)
        {
            return;
        }

        HoveredDiorama = null;
        var ray = Camera.ScreenPointToRay(Pointer.current.position.ReadValue());
        if (Physics.Raycast(ray, out var hit, float.PositiveInfinity, DioramaLayers))
        {
            HoveredDiorama = hit.transform.GetComponentInParent<IslandDiorama>();
        }

        if (!HoveredDiorama || !HoveredDiorama.Island || !Pointer.current.press.wasReleasedThisFrame)
        {
            return;
        }

        // Locked islands ignore the click, as their diorama shows.
        if (HoveredDiorama.Island.UnlockStoryState.Index() > StoryState.Index())
        {
            return;
        }

        HoveredDiorama.OnClicked();
        LevelManager.Instance.OpenOverworld(HoveredDiorama.Island);
    }
}
