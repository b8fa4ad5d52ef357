/*
 * Button that selects a level editor tool, first switching AnimoUI to a matching bar when one is
 * set. Each frame it copies whether its tool is selected and whether it is hovered into animator
 * flags.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class ToolButton : AnimoButtonElement
    {
        public LevelEditorTools Tool;

        public Bars Bar;

        public Animator Animator;
        [AnimatorParameter] public int Anim_IsSelected;
        [AnimatorParameter] public int Anim_IsHovered;

        [AnimatorParameter] public int Anim_OnClicked;

        /// <summary>
        /// Read from LevelEditor on every access rather than stored, so it follows tool changes
        /// made elsewhere.
        /// </summary>
        public bool IsToolSelected => LevelEditor.CurrentToolType == Tool;

        /// <summary>
        /// Tool values outside those listed throw instead of giving text.
        /// </summary>
        public override string ToolTip => Tool switch
        {
            LevelEditorTools.Select => "Select",
            LevelEditorTools.Terrain => "Edit Land",
            LevelEditorTools.Character => "Animo",
            LevelEditorTools.Item => "Items",
            LevelEditorTools.None => "",
            _ => throw new ArgumentOutOfRangeException()
        };

        private void Update()
        {
            Animator.TrySetBool(Anim_IsSelected, IsToolSelected);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
        }

        protected override void OnButtonClick()
        {
            // Bars.None means the click leaves the current bar alone.
            if (Bar != Bars.None)
            {
                AnimoUI.SetBar(Bar);
            }
            Animator.TrySetTrigger(Anim_OnClicked);
            LevelEditor.SetTool(Tool);
        }
    }
}
