/*
 * Shows and edits one of the selected character's compass sensors. SetData supplies the current
 * target and compass index, Update draws the icon, and a click opens the shared selector pop-up
 * with this button as its ISelectorSource. The pop-up builds its list from GetSelectorCount and
 * GetSelectorInfo and previews hovered options through OnSelectorHover. On close, the chosen
 * option is written into the agent's compass sensor config and saved to the database. Edits are
 * blocked while the character is training.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Learning.Sensors;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class CompassButton : AnimoButtonElement, ISelectorSource
    {
        public UnityEngine.UI.Image IconImage;

        [Header("Animator")]
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsEnabled;

        [AnimatorParameter]
        public int Anim_OnRefresh;

        /// <summary>
        /// Target currently set for this compass. Null means no target, which hides the button.
        /// </summary>
        private ItemVariantId? _data;
        /// <summary>
        /// Option under the cursor while the selector is open, used only to preview the icon.
        /// </summary>
        private ItemVariantId? _hoveredData;

        /// <summary>
        /// True from the click that opens the selector until OnSelectorClose.
        /// </summary>
        private bool _isOpen = false;
        
        public override bool IsShowing { get; set; }

        public int CompassIndex { get; private set; }

        private bool IsCharTraining => AnimoUI.SelectedCharacterId is int charId && TrainingSessionManager.Instance.IsAgentTraining(charId);

        public override string ToolTip
        {
            get
            {
                if (!IsCharTraining)
                    return $"Compass: {GetDataDisplayName()}";
                else
                    return "Can't change compasses while the character is training";
            }
        }

        /// <summary>
        /// A character target with variant 0 reads as any character. Other variants use the saved
        /// name, falling back to the asset's name, and items use their asset's display name or the
        /// word Item.
        /// </summary>
        private string GetDataDisplayName() {if(!_data.HasValue) return string.Empty; {
            return _data.Value.Item == TypeIds.Character
                ? _data.Value.VariantIndex == 0 ? "Any Character"
                    : CommonSaveData.GetCharacterName(_data.Value.VariantIndex) ??
                      PrefabLibrary.Instance.GetCharacterAsset(_data.Value.VariantIndex).AutonimoName
                : PrefabLibrary.Instance.GetItemAsset(_data.Value.Item)?.DisplayName ?? "Item";
            }
        }
        
        private void Update()
        {
            IsShowing = _data is not null;
            Animator.TrySetBool(Anim_IsEnabled, IsShowing);

            var prefabLibrary = PrefabLibrary.Instance;

            // While the selector is open, the hovered option is previewed, falling back to the
            // saved target when nothing is hovered.
            IconImage.sprite = (!_isOpen ? _data : _hoveredData ?? _data) switch
            {
                {Item: TypeIds.Character} charData => charData.VariantIndex == 0
                    ? PrefabLibrary.Instance.AnyAnimoIcon
                    : prefabLibrary.GetCharacterAsset(charData.VariantIndex).Icon,
                null => prefabLibrary.EmptyItemAffinitySprite,
                { } itemData => prefabLibrary.GetItemVariant(CommonSaveData.GetTitularItemVariant(itemData.Item))?.Icon
            };
        }

        public void SetData(ItemVariantId? data, int compassIndex)
        {
            // The refresh animation plays only when a non-null target differs from the previous
            // one.
            if (data != _data && data is not null)
                Animator.TrySetTrigger(Anim_OnRefresh);

            _data = data;
            CompassIndex = compassIndex;
        }

        protected override void OnButtonClick()
        {
            if (IsCharTraining)
                return;
            
            _isOpen = true;
            AnimoUI.SelectorPopUp.Show(this);
        }

        public RectTransform GetSelectorAnchor()
        {
            return (RectTransform)transform;
        }

        public int GetSelectorCount()
        {
            // One entry per unlocked character variant, one for any character, then one per
            // unlocked item type. For example, 3 variants and 2 items give 6 options.
            return AnimoUI.UnlockedCharacterVariants.Count + 1 + AnimoUI.UnlockedItemIds.Count;
        }

        public (string Name, Sprite Image) GetSelectorInfo(int optionIndex)
        {
            var (unlockedType, index) = GetUnlockedItemFromOptionIndex(optionIndex);

            if (unlockedType == null) throw new Exception("Invalid option index");

            if ((TypeIds)unlockedType == TypeIds.Character)
            {
                if (index is null) 
                    return ( "Any Animo", PrefabLibrary.Instance.AnyAnimoIcon );
                
                var icon = PrefabLibrary.Instance.GetCharacterAsset(index).Icon;
                var tooltip = CommonSaveData.GetCharacterName(index);
                
                if (icon == null)
                    Debug.LogError("No char pic");
                if (tooltip == null)
                    Debug.LogError("No char tooltip");
                
                return (tooltip, icon);
            }

            // Item options use the icon of the item's titular variant.
            var variantId = CommonSaveData.GetTitularItemVariant((TypeIds)unlockedType);
            var itemAsset = PrefabLibrary.Instance.GetItemAsset((TypeIds)unlockedType);
            var itemIcon = PrefabLibrary.Instance.GetItemVariant(variantId)?.Icon;

            return (itemAsset?.DisplayName, itemIcon);
        }

        public void OnSelectorHover(int? optionIndex)
        {
            if (optionIndex is null)
            {
                _hoveredData = null;
                return;
            }

            var (type, index) = GetUnlockedItemFromOptionIndex(optionIndex);

            if (type == null)
            {
                _hoveredData = null;
                return;
            }

            // The any-character option has a null index, stored here as variant 0, which Update
            // and GetDataDisplayName then show as any character.
            _hoveredData = new ItemVariantId((TypeIds)type, index ?? 0);
        }

        public void OnSelectorClose(int? optionIndex)
        {
            // Cleared before any early return, so a cancelled or invalid choice still ends the
            // preview.
            _isOpen = false;

            if (AnimoUI.SelectedCharacterId is not int charId) return;

            var (unlockedType, index) = GetUnlockedItemFromOptionIndex(optionIndex);

            if (unlockedType == null) return;

            var agentData = AnimoSystem.Database.Agents.Get(charId);
            if (agentData == null) return;

            var config = agentData.GetCompassSensorConfig(CompassIndex);

            if (config == null) return;

            // The type id is stored as its int value. Any character sets the ignore-variant flag,
            // while a specific variant stores its index and clears the flag.
            config[Learning.Sensors.Vector.CompassSensor.CompassTypeIdProperty] = (SensorConfig.SensorProperty)(int)unlockedType;

            if (index is null)
                config[Learning.Sensors.Vector.CompassSensor.CompassIgnoreVariantIdProperty] = (SensorConfig.SensorProperty)true;
            else
            {
                config[Learning.Sensors.Vector.CompassSensor.CompassVariantIdProperty] = (SensorConfig.SensorProperty)(int)index;
                config[Learning.Sensors.Vector.CompassSensor.CompassIgnoreVariantIdProperty] = (SensorConfig.SensorProperty)false;
            }

            AnimoSystem.Database.Agents.Update(agentData);
        }

        /// <summary>
        /// Maps a selector row to a target. With 3 variants and 2 items, rows 0 to 2 are variants
        /// and row 3 is any character (type Character, null index). Rows 4 and 5 map to
        /// UnlockedItemIds[0] and [1], since 5 minus 3 minus 1 is 1. Any other row, or having no
        /// selected character, gives (null, null).
        /// </summary>
        private (TypeIds? unlockedType, int? index) GetUnlockedItemFromOptionIndex(int? optionIndex)
        {
            if (AnimoUI.SelectedCharacterId is not int charId || optionIndex is null) return (null, null);

            if (optionIndex >= 0 && optionIndex < AnimoUI.UnlockedCharacterVariants.Count)
                return (TypeIds.Character, AnimoUI.UnlockedCharacterVariants[(int)optionIndex]);

            if (optionIndex == AnimoUI.UnlockedCharacterVariants.Count) return (TypeIds.Character, null);

            if (optionIndex > AnimoUI.UnlockedCharacterVariants.Count && optionIndex < GetSelectorCount())
            {
                var amountToSkip = (int)optionIndex - AnimoUI.UnlockedCharacterVariants.Count - 1;

                return (AnimoUI.UnlockedItemIds[amountToSkip], null);
            }

            return (null, null);
        }
        
        public void GetDividerPositions(List<int> outPositions)
        {
            // The divider goes at the count of character variants, which is the index of the
            // any-character row.
            outPositions.Add(AnimoUI.Instance.UnlockedCharacterVariants.Count);
        }

        private static Dictionary<(TypeIds item, int variantIndex), string> stringCache = new();
    }
}
