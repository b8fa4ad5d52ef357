/*
 * Drives the status panel for the selected character. Each frame, Update first sets animator flags
 * for vision, an open item or character panel, action visibility and the name bar. Then, for a
 * selected character with a positive id, it fires a refresh trigger when the selection changes,
 * shows the name, and fills the affinity compass buttons from the agent's compass sensor configs.
 * It also shows the icon of the action the character took. The name button toggles the character
 * panel.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BrivoRo.Animo.Unity.UI
{
    public class StatusPanel : AnimoPanelElement
    {
        [Header("Child Refs")]
        public Button NameButton;

        public TextMeshProUGUI NameText;
        public Image ActionImage;

        [Header("Affinity")]
        public List<CompassButton> AffinityButtons;

        [Header("Animation")]
        [AnimatorParameter] public int Anim_OnRefresh;

        [AnimatorParameter] public int Anim_IsPanelVisible;
        [AnimatorParameter] public int Anim_IsVisionOn;
        [AnimatorParameter] public int Anim_IsActionOn;
        [AnimatorParameter] public int Anim_IsNameBarEnabled;

        /// <summary>
        /// Id handled on an earlier frame, so OnRefresh fires once per change of selection rather
        /// than every frame.
        /// </summary>
        private int? _lastCharacterId;

        protected override void Awake()
        {
            base.Awake();
            NameButton.onClick.AddListener(OnNameButtonClicked);
        }

        private void OnNameButtonClicked()
        {
            AnimoUI.TogglePanel(Panels.Character);
        }

        protected override void Update()
        {
            base.Update();

            Animator.TrySetBool(Anim_IsVisionOn, GlobalVisionShader.IsVisionEnabled);
            Animator.TrySetBool(Anim_IsPanelVisible, AnimoUI.ItemPanel.IsShowingPanel || AnimoUI.CharacterPanel.IsShowingPanel);
            Animator.TrySetBool(Anim_IsActionOn, CheckIfActionVisible());
            Animator.TrySetBool(Anim_IsNameBarEnabled, UIState.Instance.IsNameBarEnabled);

            // A null or non-positive id stops here, after the animator flags are set but before
            // any per-character work.
            if (AnimoUI.SelectedCharacterId is not > 0)
                return;

            if (AnimoUI.SelectedCharacterId != _lastCharacterId)
            {
                Animator.TrySetTrigger(Anim_OnRefresh);
                _lastCharacterId = AnimoUI.SelectedCharacterId;
            }

            NameText.text = CommonSaveData.GetCharacterName(AnimoUI.SelectedCharacterId);

            var agentData = AnimoSystem.Database.Agents.Get(AnimoUI.SelectedCharacterId.Value);
            if (agentData == null)
                return;
            
            // Button i is paired with compass sensor config i. A button with no config at its
            // index is given null data.
            for (int i = 0; i < AffinityButtons.Count; i++)
            {
                var button = AffinityButtons[i];
                if (agentData.GetCompassSensorConfig(i) is { } sensorConfig)
                {
                    // typeId defaults to -1 when the option is missing, which is rejected below.
                    // IgnoreCompassVariantId defaults to true, so the variant part is 0 unless
                    // that option is set to false.
                    sensorConfig.TryGetIntOption("CompassTypeId", out int typeId, -1);
                    sensorConfig.TryGetIntOption("CompassVariantId", out int variantId);
                    sensorConfig.TryGetBoolOption("IgnoreCompassVariantId", out bool ignoreVariantId, true);

                    // An invalid type logs an error and skips SetData, so that button keeps
                    // whatever data it had.
                    if (typeId == -1)
                    {
                        Debug.LogError("Invalid compass typeId property");
                        continue;
                    }

                    var variantIdValue = new ItemVariantId((TypeIds)typeId, ignoreVariantId ? 0 : variantId);

                    button.SetData(variantIdValue, i);
                }
                else
                {
                    button.SetData(null, i);
                }
            }

            // The action icon needs a loaded level and a behaviour for the selected character.
            // Otherwise the previous sprite stays.
            var level = LevelManager.Level;
            if(!level)
                return;
            
            var controller = level.Controller;
            var characterBehaviour = controller.GetCharacterBehaviour(AnimoUI.SelectedCharacterId);
            if(!characterBehaviour)
                return;
            
            var characterAction = characterBehaviour.Character.ActionTaken;
            var actionInfo = PrefabLibrary.Instance.GetActionInfo(characterAction);
            if (ActionImage)
            {
                ActionImage.sprite = actionInfo.Icon;
            }
        }

        private bool CheckIfActionVisible()
        {
            // The action indicator shows only when all of these hold: a character is selected, no
            // panel is open, the level is playing, and the character is awake, not in husk mode
            // and not IsAutonimo.
            if (AnimoUI.SelectedCharacterId is not { } id)
                return false;
            if (AnimoUI.IsPanelOpen)
                return false;
            
            var level = LevelManager.Level;
            if(!level)
                return false;
            
            if(!level.IsPlaying)
                return false;
            
            var controller = level.Controller;
            var character = controller.GetCharacterBehaviour(id);
            return character != null && !character.IsAsleep && !character.IsInHuskMode && !character.IsAutonimo;
        }
    }
}
