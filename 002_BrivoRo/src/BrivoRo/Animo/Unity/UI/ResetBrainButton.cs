/*
 * Resets the selected character's training in two steps. A click records the character and opens a
 * confirmation panel. Yes then deletes the brain, the checkpoints and the loaded model, and marks
 * the character as resetting in save data. Each frame, Update shows the resetting indicator and
 * the training indicator for whichever character is selected.
 */
using BrivoRo.Animo.Rewards;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI {
    public class ResetBrainButton : AnimoButtonElement {
        public GameObject AreYouSureObject;
        public Button YesSureButton;
        public Button NotSureButton;
        public Button CantResetWhileTrainingButton;
        public Button ResettingButton;
        /// <summary>
        /// The character the panel was opened for; a confirmation does nothing if the selection has
        /// changed since.
        /// </summary>
        int? confirmCharacterId;

        public override string ToolTip {
            get {
                // No tooltip unless the confirmation panel is visible.
                if (!AreYouSureObject.activeInHierarchy) return null;
                return "WARNING: This will reset all training";
            }
        }

        protected override void Awake() {
            base.Awake();
            YesSureButton.onClick.AddListener(OnConfirm);
            NotSureButton.onClick.AddListener(OnCancel);
        }
        
        protected override void OnButtonClick() {
            if (!AnimoUI.SelectedCharacterId.HasValue) return;
            if (TrainingSessionManager.Instance.IsAgentTraining(AnimoUI.SelectedCharacterId)) return; // no peeking
            confirmCharacterId = AnimoUI.SelectedCharacterId;
            AreYouSureObject.SetActive(true);
        }

        void OnConfirm() {
            if (!AnimoUI.SelectedCharacterId.HasValue) return;
            // The panel closes before the remaining checks, so a confirmation blocked by a changed
            // selection or active training still dismisses it.
            AreYouSureObject.SetActive(false);
            if (AnimoUI.SelectedCharacterId != confirmCharacterId) return;
            // Rechecked because training may have started while the panel was open.
            if (TrainingSessionManager.Instance.IsAgentTraining(AnimoUI.SelectedCharacterId)) return;
            int characterId = AnimoUI.SelectedCharacterId.Value;
            var database = AnimoSystem.Database;
            // The brain and checkpoints are removed from the database before the in-memory model
            // is cleared. Only then is the save-data flag set, and that flag drives
            // ResettingButton.
            database.DeleteAgentBrain(characterId);
            database.Checkpoints.DeleteAgentCheckpoints(characterId);
            AnimoSystem.ModelManager.ClearAgentModel(characterId);
            CommonSaveData.SetCharacterResetting(characterId);
        }
        
        protected void OnCancel() {
            AreYouSureObject.SetActive(false);
        }

        protected override void OnDisable() {
            base.OnDisable();
            // Hides the confirmation so it does not reappear the next time the button is enabled.
            AreYouSureObject.SetActive(false);
            CantResetWhileTrainingButton.gameObject.SetActive(false);
        }

        void Update() {
            bool isResetting = CommonSaveData.IsCharacterResetting(AnimoUI.SelectedCharacterId);
            ResettingButton.gameObject.SetActive(isResetting);
            bool isTraining = TrainingSessionManager.Instance.IsAgentTraining(AnimoUI.SelectedCharacterId);
            CantResetWhileTrainingButton.gameObject.SetActive(isTraining);
        }
        
    }
}
