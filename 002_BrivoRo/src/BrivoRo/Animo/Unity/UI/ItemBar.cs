/*
 * Row of item boxes that mirrors the item tool's slot list. Clicking a box selects that slot and
 * switches to the item tool. Update refreshes every box's item and highlight each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class ItemBar : AnimoUIElement
    {
        public List<ItemBox> ItemBoxes = new List<ItemBox>();

        private List<ItemVariantId?> ItemList => LevelEditor.ItemTool.ItemList;

        protected override void Awake()
        {
            base.Awake();

            foreach (var box in ItemBoxes)
            {
                box.OnClick += OnItemClick;
            }
        }

        void OnItemClick(ItemBox box)
        {
            var index = ItemBoxes.IndexOf(box);

            // A second click on the slot already in use toggles the item panel instead of
            // reselecting the slot.
            if (LevelEditor.CurrentTool is ItemTool itemTool && itemTool.ItemIndex == index)
            {
                AnimoUI.TogglePanel(Panels.Item);
                return;
            }

            LevelEditor.ItemTool.ItemIndex = index;

            LevelEditor.SetTool(LevelEditorTools.Item);
        }

        void Update()
        {
            for (int i = 0; i < ItemBoxes.Count; i++)
            {
                var box = ItemBoxes[i];

                // Boxes past the end of the slot list are given null and show as empty.
                var itemVariantId = ItemList.Count > i ? ItemList[i] : null;
                
                box.SetItem(itemVariantId);

                var itemTool = LevelEditor.CurrentTool as ItemTool;

                // The highlight only shows while the item tool is the current tool.
                box.IsSelected = itemTool != null && itemTool.ItemIndex == i;
            }
        }
    }
}
