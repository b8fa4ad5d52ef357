/*
 * Each frame, pairs character box i with the library's character i. A box shows when its character
 * is unlocked in the save data, or when that character is the one selected on the grid even if
 * locked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class CharacterBar : AnimoUIElement
    {
        private void Update()
        {
            var characters = PrefabLibrary.Instance.Characters;
            
            for (int i = 0; i < CharacterBoxes.Count; i++)
            {
                var charBox = CharacterBoxes[i];
                // Boxes beyond the character count get no asset, so they are hidden and given a
                // null id.
                var charAsset = i >= characters.Count ? null : characters[i];
                
                var showUnlockedCharacter = charAsset != null && CommonSaveData.IsCharacterUnlocked(charAsset.Id);
                var showLockedCharacterInGrid = charAsset != null && LevelEditor.GridSelection.CurrentBehaviour is CharacterBehaviour charBehaviour && charBehaviour.Character.CharacterId == charAsset.Id;
                charBox.IsShowing = showUnlockedCharacter || showLockedCharacterInGrid;
                charBox.SetCharId(charAsset != null ? charAsset.Id : (int?)null);
            }
        }

        public List<CharacterBox> CharacterBoxes = new List<CharacterBox>();
    }
}
