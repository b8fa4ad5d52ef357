using I2.Loc;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

/// <summary>
/// One page of the info panel's topics. It unlocks with its story state and asks for attention
/// until it has been shown in the open info panel.
/// </summary>
public class TopicPage : MonoBehaviour
{
    public LocalizedString TitleString;
    public StoryState UnlockStoryState;

    /// <summary>
    /// A page without a story state is always unlocked.
    /// </summary>
    public bool IsUnlocked => CommonSaveData.IsStoryStateMet(UnlockStoryState);

    public bool HasAttention => IsUnlocked && !CommonSaveData.HasInfoPanelBeenSeen(name);

    /// <summary>
    /// The info panel keeps only the selected page active, so a page counts as seen once it is
    /// active while the info panel is open.
    /// </summary>
    private void Update()
    {
        if (IsUnlocked && AnimoUI.Instance.CurrentPanel == Panels.Info)
        {
            CommonSaveData.SetInfoPanelSeen(name, true);
        }
    }
}
