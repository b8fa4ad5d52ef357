/*
 * Item library panel with a grid of item boxes and a detail area for one selected item variant.
 * Opening the panel resets the selection. Clicking a grid box selects its item; while the item bar
 * is showing, the click also puts that item into the item tool's current slot. Update lists the
 * library's items in order and shows only the unlocked ones. It then fills the detail area with
 * the selected variant's image, name and description, plus its action badges and unlocked
 * variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class ItemPanel : AnimoPanelElement
    {
        public Image BigItemImage;
        public TMPro.TextMeshProUGUI TitleText;
        public TMPro.TextMeshProUGUI DescriptionText;
        public List<ActionBadge> ActionBadges;
        public List<VariantButton> VariantButtons;
        public List<ItemBox> ItemGridBoxes;
        [AnimatorParameter]
        public int Anim_IsStatusVisible;

        public ItemVariantId ItemVariantId { get; set; }

        /// <summary>
        /// Subscribe to Is Showing setter to determine when this panel was
        /// opened.
        /// </summary>
        public override bool IsShowing
        {
            get => base.IsShowing;
            set
            {
                // The early return limits OnOpenPanel to a change from hidden to shown, not every
                // assignment.
                if (base.IsShowing == value)
                {
                    return;
                }

                base.IsShowing = value;
                if (value)
                {
                    OnOpenPanel();
                }
            }
        }

        private void OnOpenPanel()
        {
            // Set the selection to what is being used to place
            // or the first in our slot
            ItemVariantId = LevelEditor.ItemTool.ItemToPlace
                ?? ItemGridBoxes[0].ItemVariantId
                ?? new ItemVariantId(TypeIds.FlowerSeed, 0);
        }

        protected override void Awake()
        {
            base.Awake();

            foreach (var itemBox in ItemGridBoxes)
            {
                itemBox.OnClick += OnBoxClick;
            }
        }

        void OnBoxClick(ItemBox box)
        {
            // Clicks on boxes without an item leave the selection unchanged.
            if (box.ItemVariantId.HasValue)
            {
                ItemVariantId = box.ItemVariantId.Value;

                if (AnimoUI.ItemBar.IsShowing)
                {
                    LevelEditor.ItemTool.SetItemAtCurrentSlot(ItemVariantId);
                }
            }
        }

        protected override void Update()
        {
            base.Update();

            Animator.TrySetBool(Anim_IsStatusVisible, AnimoUI.StatusPanel.IsShowingPanel);

            var prefabLibrary = PrefabLibrary.Instance;

            var itemAssets = prefabLibrary.Items;

            for (int i = 0; i < ItemGridBoxes.Count; i++)
            {
                var box = ItemGridBoxes[i];

                if (i >= itemAssets.Count)
                {
                    box.IsShowing = false;
                    continue;
                }

                var itemAsset = itemAssets[i];

                // An item shows only if it is unlocked in save data and either can be unlocked or
                // dev mode is on.
                var isUnlocked = CommonSaveData.IsItemUnlocked(itemAsset.ObjectType) && (itemAsset.CanBeUnlocked || EditorPrefUtils.IsDevMode);

                box.IsShowing = isUnlocked;
                // Only the item type is compared, so any variant of the selected item highlights
                // the box. The HasValue check stops an empty box from matching through the default
                // type. This runs before SetItem on the next line, so it uses the previous frame's
                // id.
                box.IsSelected = ItemVariantId.Item == (box.ItemVariantId?.Item).GetValueOrDefault() && box.ItemVariantId.HasValue;
                box.SetItem(itemAsset.GetVariantId());
            }

            var selectedItemAsset = prefabLibrary.GetItemAsset(ItemVariantId.Item);

            // When the selected item is not in the library, the detail area keeps its previous
            // contents.
            if (selectedItemAsset == null)
            {
                return;
            }

            var itemVariant = selectedItemAsset.GetVariant(ItemVariantId.VariantIndex);

            BigItemImage.sprite = itemVariant.Icon;
            TitleText.text = itemVariant.Name;
            DescriptionText.text = selectedItemAsset.Description;

            for (int i = 0; i < ActionBadges.Count; i++)
            {
                var badge = ActionBadges[i];

                if (i >= selectedItemAsset.Actions.Count)
                {
                    badge.IsShowing = false;
                    continue;
                }

                badge.IsShowing = true;

                var action = selectedItemAsset.Actions[i];

                badge.Action = action;
            }
           
            // Only unlocked variants enter the copy, which is disposed when the block ends.
            using (var variants = selectedItemAsset.Variants.GetPooledCopy(it => CommonSaveData.IsItemUnlocked(it.Id)))
            {
                for (int i = 0; i < VariantButtons.Count; i++)
                {
                    var button = VariantButtons[i];

                    if (i >= variants.List.Count)
                    {
                        button.IsShowing = false;
                        continue;
                    }

                    var variant = variants.List[i];

                    // A button hidden here leaves a gap rather than shifting later variants
                    // forward. Example: variants A, B, C with B locked give the list A, C, so
                    // buttons 0 and 1 get A and C and the rest hide.
                    button.IsShowing = CommonSaveData.IsItemUnlocked(variant.Id) && (variant.IsShownInLibrary || EditorPrefUtils.IsDevMode);
                    button.Variant = variant;
                }
            }
        }
    }
}
