/*
 * Animates a drawer of tool buttons by telling its animator which button is selected and which is
 * hovered. Both are 1-based numbers, with 0 meaning none. Each frame it scans the buttons, moves
 * the selected one to the top of its siblings, and sets the drawer's own hover flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrivoRo.Animo.Unity.UI
{
    public class ToolDrawer : AnimoUIElement
    {
        [Header("Animation")]
        public Animator Animator;
        [AnimatorParameter] public int Anim_SelectedNumber;
        [AnimatorParameter] public int Anim_HoveredNumber;
        [AnimatorParameter] public int Anim_IsHovered;

        [Header("Child References")]
        [FormerlySerializedAs("ToolButton")]
        [SerializeField] private List<ToolButton> ToolButtons = new();

        private void Update()
        {
            // Set selected animation number
            int selected = 0;
            // Set hovered animation number
            int hovered = 0;

            for (int i = 0; i < ToolButtons.Count; i++)
            {
                ToolButton toolButton = ToolButtons[i];

                // Numbering is 1-based so that 0 can mean none. With three buttons, the second one
                // is 2.
                int num = i + 1;
                if (toolButton.IsToolSelected)
                {
                    selected = num;
                }

                if (toolButton.IsHovered)
                {
                    // Priority to the selected button
                    if (hovered == 0 || selected == num)
                    {
                        // For example, with buttons 1 and 3 hovered and button 3 selected, hovered
                        // becomes 3. With button 2 selected instead, hovered stays 1.
                        hovered = num;
                    }
                }
            }

            if (selected != 0)
            {
                // Set ToolButton as last child (visually on top)
                var selectedToolButton = ToolButtons[selected - 1];
                selectedToolButton.transform.SetSiblingIndex(selectedToolButton.transform.parent.childCount - 1);
            }

            // Both numbers are sent every frame, so they drop back to 0 once no button is selected
            // or hovered.
            Animator.TrySetInteger(Anim_SelectedNumber, selected);
            Animator.TrySetInteger(Anim_HoveredNumber, hovered);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
        }
    }
}
