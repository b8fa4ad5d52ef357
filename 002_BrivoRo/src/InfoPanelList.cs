/*
 * Holds a set of list buttons and the current selection. Every frame each button's visibility is
 * set from its ShouldShow.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class InfoPanelList : AnimoUIElement
{
    public List<InfoPanelListButton> Buttons = new();
    public InfoPanelListButton SelectedButton;
    public Transform ButtonAnchor;

    public void OnButtonClick(InfoPanelListButton infoTopicButton)
    {
        SelectedButton = infoTopicButton;
    }


    public void Update()
    {
        // A null selection is replaced by the first button that still exists and should show. If
        // none qualifies, Find returns null and the check repeats next frame.
        if (SelectedButton == null)
        {
            SelectedButton = Buttons.Find(it => it && it.ShouldShow);
        }

        foreach (InfoPanelListButton button in Buttons)
        {
            // Filter buttons based on conditions
            // Toggle visibility
            button.IsShowing = button.ShouldShow;
        }
    }
}
