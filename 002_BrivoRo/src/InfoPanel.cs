/*
 * Two-tab information panel. Awake builds one topic button per TopicPage and one island button per
 * quest island flagged ShowInInfoPanel. It registers each button with its list and preselects the
 * first one. Every frame Update shows either the island list with the quest page for the selected
 * island, or the topic list with only the selected topic page active. HighlightQuest and
 * HighlightIsland switch to the Quest tab and move the island selection from outside the panel.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Serialization;

public class InfoPanel : AnimoPanelElement
{
    public TabMapping<InfoPanelTabs> Tabs = new();
    public List<TopicPage> InfoPages = new();

    [FormerlySerializedAs("InfoList")]
    public InfoPanelList TopicList;
    public InfoPanelList IslandList;
    public InfoPanelTopicButton InfoButtonPrefab;
    public InfoPanelIslandButton IslandButtonPrefab;
    public GameObject TopicView;


    public QuestList QuestListPage;

    public InfoPanelTabs Tab => Tabs.CurrentValue;

    protected override void Awake()
    {
        base.Awake();
        Tabs.Awake();

        foreach (TopicPage page in InfoPages)
        {
            InfoPanelTopicButton button = Instantiate(InfoButtonPrefab, TopicList.ButtonAnchor);
            button.TopicPage = page;
            button.List = TopicList;
            TopicList.Buttons.Add(button);
        }

        // Requires at least one InfoPages entry; indexing an empty button list throws.
        TopicList.SelectedButton = TopicList.Buttons[0];


        foreach (IslandAsset asset in PrefabLibrary.Instance.QuestIslands)
        {
            if (!asset.ShowInInfoPanel)
                continue;
            InfoPanelIslandButton button = Instantiate(IslandButtonPrefab, IslandList.ButtonAnchor);
            button.Island = asset;
            button.List = IslandList;
            IslandList.Buttons.Add(button);
        }

        IslandList.SelectedButton = IslandList.Buttons[0];
    }

    protected override void Update()
    {
        base.Update();

        Tabs.Update();

        if (Tab == InfoPanelTabs.Quest)
        {
            IslandList.IsShowing = true;
            TopicList.IsShowing = false;
            TopicView.SetActive(false);

            QuestListPage.IsShowing = true;
            InfoPanelIslandButton selectedIslandButton = IslandList.SelectedButton as InfoPanelIslandButton;
            // With no island button selected, or a button without an island, the quest page falls
            // back to the main island.
            IslandAsset asset = selectedIslandButton ? selectedIslandButton.Island : null;
            if (!asset)
                asset = PrefabLibrary.Instance.MainIsland;
            QuestListPage.Island = asset;
        }
        else
        {
            IslandList.IsShowing = false;
            TopicList.IsShowing = true;
            TopicView.SetActive(true);

            QuestListPage.IsShowing = false;

            foreach (InfoPanelListButton buttonAsBase in TopicList.Buttons)
            {
                if (buttonAsBase is InfoPanelTopicButton button)
                {
                    // Every topic page except the selected button's is deactivated, so at most one
                    // page is visible at a time.
                    button.TopicPage.gameObject.SetActive(button == TopicList.SelectedButton);
                }
            }
        }
    }

    public void HighlightQuest(QuestAsset questAsset, IslandAsset asset)
    {
        Tabs.CurrentValue = InfoPanelTabs.Quest;
        HighlightIsland(asset);

        QuestListPage.HighlightQuest(questAsset);
    }

    /// <summary>
    /// If no button holds the given island, the tab still switches to Quest but the current
    /// selection is kept.
    /// </summary>
    public void HighlightIsland(IslandAsset asset)
    {
        Tabs.CurrentValue = InfoPanelTabs.Quest;

        foreach (InfoPanelListButton button in IslandList.Buttons)
        {
            if (button is InfoPanelIslandButton islandButton && islandButton.Island == asset)
            {
                IslandList.SelectedButton = button;
                return;
            }
        }
    }
}
