/*
 * Chooses which item type, if any, the current training cloud requires as an end condition. Each
 * frame, Update rebuilds the option list from the items in the level and reads the current choice.
 * A click opens the shared selector popup. In that popup, option 0 means "none" and option i means
 * _destructibleTypes[i - 1]. Closing the popup on an option writes it into the cloud's level data
 * and saves it.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI {
    public class RequiredItemConditionButton : AnimoButtonElement, ISelectorSource {
        public RectTransform SelectorAnchor;
        public RectTransform GetSelectorAnchor() => SelectorAnchor;
        public Image SelectedImage;

        /// <summary>
        /// Rebuilt every frame, so the option indices the selector reports refer to the list as of
        /// the latest Update.
        /// </summary>
        private readonly List<TypeIds> _destructibleTypes = new();

        [Header("None")]
        public Sprite NoneSprite;
        /// <summary>
        /// The extra entry is the "none" option at index 0.
        /// </summary>
        public int GetSelectorCount() => _destructibleTypes.Count + 1;
        
        private TypeIds? _requiredItem;

        public (string Name, Sprite? Image) GetSelectorInfo(int optionIndex) {
            if (optionIndex == 0) {
                return GetInfo(null);
            }
            return GetInfo(_destructibleTypes[optionIndex-1]);
        }

        (string Name, Sprite? Image) GetInfo(TypeIds? id) {
            if (id == null) {
                return ("Do not reset training based on items", NoneSprite);
            }
            var item = PrefabLibrary.Instance.GetItemAsset(id.Value);
            // An item type with no asset still gets an entry, shown as "???" with the none sprite.
            var (itemName, image) = item?.GetInfo() ?? ("???", NoneSprite);
            return ($"Reset Training when no {itemName} are present", image);
        }

        public void OnSelectorHover(int? optionIndex) { }
        public void OnSelectorClose(int? optionIndex) {
            // null means the popup closed without a choice, so the condition is left unchanged.
            if (optionIndex == null) return;
            TypeIds? id = optionIndex == 0 ? null : _destructibleTypes[optionIndex.Value-1];
            UpdateCondition(id);
        }

        public override string ToolTip => GetInfo(_requiredItem).Name;

        void UpdateCondition(TypeIds? requiredItem) {
            var cloud = LevelManager.TrainingCloud.CurrentCloud;
            if (cloud == null) return;
            if (cloud.Level.IsPlaying) return; // can't be used while playing
            // Clearing before adding keeps at most one required object; choosing "none" leaves the
            // set empty.
            cloud.LevelData.EndConditions.RequiredObjects.Clear();
            if(requiredItem != null) cloud.LevelData.EndConditions.RequiredObjects.Add(requiredItem.Value);
            cloud.SaveLevel();
        }
        
        public void GetDividerPositions(List<int> outPositions) { }
        protected override void OnButtonClick() {
            var level = LevelEditor.Level;
            if (level is null || level.IsPlaying) return;
            AnimoUI.SelectorPopUp.Show(this);
        }

        void Update() {
            // Reset each frame so the tooltip reads "none" unless the current cloud actually has a
            // requirement.
            _requiredItem = null;
            var level = LevelManager.Level;
            _destructibleTypes.Clear();
            foreach (var typeId in AnimoUI.CurrentItemsInLevel) {
                // Chivalry is never offered as a required item.
                if (typeId == TypeIds.Chivalry) continue;
                _destructibleTypes.Add(typeId);
            }
            if (!level) return;
            if (level.LevelType != LevelTypes.TrainingCloud) return;
            
            var requiredObjects = LevelManager.TrainingCloud.CurrentCloud.LevelData.EndConditions.RequiredObjects;
            SelectedImage.gameObject.SetActive(requiredObjects.Count > 0);
            if (requiredObjects.Count <= 0) return;
            // Only the first enumerated entry is read; edits through this button keep the set at
            // one entry.
            var enumerator = requiredObjects.GetEnumerator();
            enumerator.MoveNext();
            _requiredItem = enumerator.Current;
            // The null-forgiving operators assume every required type has an item asset with an
            // icon.
            SelectedImage.sprite = PrefabLibrary.Instance.GetItemAsset(_requiredItem!.Value)!.Icon;
        }

    }
}
