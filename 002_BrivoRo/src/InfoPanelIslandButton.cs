/*
 * List button for one island, visible once the island's unlock story state is met.
 */
using TMPro;
using UnityEngine;

public class InfoPanelIslandButton : InfoPanelListButton
{
    public IslandAsset Island;
    public TextMeshProUGUI Text;

    public override bool ShouldShow => Island.UnlockStoryState.IsMet();

    protected virtual void Update()
    {
        // Copied every frame so display-name changes show up without a refresh call.
        Text.text = Island.DisplayName;
    }
}
