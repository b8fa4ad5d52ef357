/*
 * Character panel tab showing the selected character's nature pages. Update sends the current page
 * to the animator and sets the vision and network sprites from the character asset. It then
 * configures one compass button per compass sensor of that character's agent in the database.
 */
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class NaturePanel : CharacterPanelTab
    {
        [Header("Animator")]
        public Animator Animator;
        [AnimatorParameter]
        public int Anim_NaturePage;

        [Header("Vision")]
        public Image VisionImage;
        public System.Collections.Generic.List<CompassButton> AffinityButtons;

        [Header("Network")]
        public Image NetworkImage;

        [Header("State")]
        public NaturePages CurrentPage = NaturePages.Vision;

        [Header("Actions")]
        public System.Collections.Generic.List<CharacterActionButton> ActionButtons = new System.Collections.Generic.List<CharacterActionButton>();

        public override CharacterPanelTabs Tab => CharacterPanelTabs.Nature;

        void Update()
        {
            // This is set before any lookup, so page changes animate even when no character is
            // selected.
            Animator.TrySetInteger(Anim_NaturePage, (int)CurrentPage);

            var characterAsset = PrefabLibrary.Instance.GetCharacterAsset(AnimoUI.SelectedCharacterId);

            if (characterAsset == null)
            {
                return;
            }

            if (VisionImage)
            {
                VisionImage.sprite = characterAsset.VisionSprite;
            }
            if (NetworkImage)
            {
                NetworkImage.sprite = characterAsset.CharacterNetwork.NetworkSprite;
            }

            var agentData = AnimoSystem.Database.Agents.Get(AnimoUI.SelectedCharacterId);
            // Casting to object makes this a plain reference check that bypasses any overloaded
            // equality.
            if ((object)agentData == null)
            {
                return;
            }

            // Set up compass buttons
            for (int i = 0; i < AffinityButtons.Count; i++)
            {
                var button = AffinityButtons[i];
                var config = agentData.GetCompassSensorConfig(i);

                if (config != null)
                {
                    // Defaults: a type id of -1 marks it as missing, the variant is 0, and the
                    // variant is ignored unless the config says otherwise.
                    config.TryGetIntOption("CompassTypeId", out int compassTypeId, -1);
                    config.TryGetIntOption("CompassVariantId", out int variantId, 0);
                    config.TryGetBoolOption("IgnoreCompassVariantId", out bool ignoreVariant, true);

                    if (compassTypeId == -1)
                    {
                        Debug.LogError("Invalid compass typeId property");
                        // Returning here leaves this button and all later buttons with their
                        // previous data for this frame.
                        return;
                    }

                    // Example: type 7 with variant 2 gives (7, 0) while the variant is ignored,
                    // and (7, 2) otherwise.
                    var itemVariantId = new ItemVariantId((TypeIds)compassTypeId, ignoreVariant ? 0 : variantId);
                    button.SetData(itemVariantId, i);
                    continue;
                }

                // Index i has no sensor config, so the button is cleared.
                button.SetData(null, i);
            }
        }
    }
}
