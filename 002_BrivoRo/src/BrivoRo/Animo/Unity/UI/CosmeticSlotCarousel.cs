/*
 * Fills a fixed row of cosmetic boxes each frame from the slot asset named by SlotId. Clicks are
 * reported upward through OnCosmeticSelected together with the carousel, so a listener can tell
 * which slot the pick came from.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class CosmeticSlotCarousel : AnimoUIElement
    {
        public CosmeticSlotIds SlotId;

        public List<CosmeticBox> CosmeticBoxes = new List<CosmeticBox>();
        public string SelectedCosmeticId;

        public event Action<CosmeticSlotCarousel, CosmeticBox> OnCosmeticSelected;

        protected override void Awake()
        {
            base.Awake();
            // Only boxes already in the list at Awake are subscribed.
            foreach (var cosmeticBox in CosmeticBoxes)
            {
                cosmeticBox.OnClick += OnCosmeticBoxClicked;
            }
        }

        private void OnCosmeticBoxClicked(CosmeticBox cosmeticBox)
        {
            OnCosmeticSelected?.Invoke(this, cosmeticBox);
        }

        private void Update()
        {
            var cosmeticSlot = PrefabLibrary.Instance.GetCosmeticSlot(SlotId);
            // Without a slot asset the boxes keep whatever they were last given.
            if (!cosmeticSlot)
                return;

            for (int i = 0; i < CosmeticBoxes.Count; i++)
            {
                var box = CosmeticBoxes[i];

                // Box i shows the slot's i-th cosmetic. Boxes past the slot's count, or holding a
                // locked cosmetic, get null and show as locked.
                var cosmeticAsset = i < cosmeticSlot.Cosmetics.Count ? cosmeticSlot.Cosmetics[i] : null;
                if (cosmeticAsset && !cosmeticAsset.IsUnlocked())
                    cosmeticAsset = null;

                box.CharacterCosmetic = cosmeticAsset;
                box.IsSelected = cosmeticAsset && cosmeticAsset.CosmeticId == SelectedCosmeticId;
            }
        }
    }
}
