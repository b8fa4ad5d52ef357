/*
 * Shows the selected character's name in a text field and lets the user rename it. The edit button
 * captures the selected character id and focuses the field. While no edit is active, Update keeps
 * the field read-only and refreshed from saved data. Ending the edit stores any non-blank name and
 * clears the edit state.
 */
using TMPro;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class CharacterNameField : AnimoUIElement
    {
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsEditingName;
        public TMP_InputField TextField;

        /// <summary>
        /// Set only while editing, and keeps the character being renamed even if the selection
        /// changes mid-edit.
        /// </summary>
        private int? _charId;
        public bool IsEditing => _charId.HasValue;
        private string _nameCache;

        public NameEditButton EditButton;
        
        protected override void Awake()
        {
            base.Awake();
            EditButton.OnClick += _ => OnEditClicked();
            TextField.onEndEdit.AddListener(OnEndEdit);
        }

        private void OnEndEdit(string nameValue)
        {
            if (!_charId.HasValue)
                return;

            if (!string.IsNullOrWhiteSpace(nameValue))
                CommonSaveData.SetCharacterName(_charId.Value, nameValue);

            // The field shows the stored name again, which a refused name left as it was.
            _nameCache = null;
            _charId = null;
        }

        public void OnEditClicked()
        {
            _charId = AnimoUI.SelectedCharacterId;
            TextField.interactable = true;
            TextField.ActivateInputField();
            TextField.Select();
        }

        public new void Update()
        {
            Animator.TrySetBool(Anim_IsEditingName, IsEditing);
            TextField.interactable = IsEditing;
            if (IsEditing) return;

            var nameValue = CommonSaveData.GetCharacterName(AnimoUI.SelectedCharacterId);
            // The cache stops the field text from being rewritten every frame while the name is
            // unchanged.
            if (_nameCache == nameValue) return;
            TextField.text = nameValue;
            _nameCache = nameValue;
        }
    }
}
