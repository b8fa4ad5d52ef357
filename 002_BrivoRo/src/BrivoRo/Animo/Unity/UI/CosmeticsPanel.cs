/*
 * Character panel tab for equipping one cosmetic per slot on the selected character. Each carousel
 * reports selections through an event subscribed in Awake. The handler writes the chosen id into
 * that character's cosmetic save data and notifies the photo booth. Update works the other way: it
 * pushes the saved id back into every carousel each frame and hides carousels whose slot the
 * prefab library cannot find.
 */
using Febucci.UI.Core;
using BrivoRo.Animo.Constants;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class CosmeticsPanel : CharacterPanelTab
    {
        public override CharacterPanelTabs Tab => CharacterPanelTabs.Cosmetics;

        public System.Collections.Generic.List<CosmeticSlotCarousel> Carousels = new System.Collections.Generic.List<CosmeticSlotCarousel>();

        protected override void Awake()
        {
            base.Awake();

            // Only carousels already in the list at Awake get subscribed.
            foreach (var carousel in Carousels)
            {
                carousel.OnCosmeticSelected += OnCosmeticSelected;
            }
        }

        void OnCosmeticSelected(CosmeticSlotCarousel cosmeticSlotCarousel, CosmeticBox cosmeticBox)
        {
            var cosmeticData = CommonSaveData.GetCosmeticData(AnimoUI.SelectedCharacterId);

            var slotId = cosmeticSlotCarousel.SlotId;
            // Empty boxes and the cosmetic already equipped in this slot are ignored, so neither
            // causes a save or a photo booth refresh.
            if (cosmeticBox.CharacterCosmetic == null)
            {
                return;
            }
            var cosmeticId = cosmeticBox.CharacterCosmetic.CosmeticId;

            if (cosmeticData.GetCosmeticId(slotId) == cosmeticId)
            {
                return;
            }

            cosmeticData.SetCosmeticId(slotId, cosmeticId);

            // The modified data is written back before the photo booth is notified.
            CommonSaveData.SetCosmeticData(cosmeticData);

            AnimoUI.PhotoBooth.OnCosmeticChanged();
        }

        void Update()
        {
            if (!AnimoUI.SelectedCharacterId.HasValue)
            {
                return;
            }

            var prefabLibrary = PrefabLibrary.Instance;

            var cosmeticData = CommonSaveData.GetCosmeticData(AnimoUI.SelectedCharacterId);

            foreach (var carousel in Carousels)
            {
                var cosmeticSlot = prefabLibrary.GetCosmeticSlot(carousel.SlotId);

                carousel.SelectedCosmeticId = cosmeticData.GetCosmeticId(carousel.SlotId);
                carousel.IsShowing = cosmeticSlot != null;
            }
        }
    }
}
