/*
 * Drives one character's button in the roster. Each frame it reads the character's level
 * behaviour, cloud location and selection state, pushes them into animator flags, and swaps the
 * portrait to the husk sprite while the character is in husk mode. What a click on the box does
 * depends on the current mode, and the checkpoint bubble opens the cloud the character is on.
 * SetCharId binds the box to a character and records that character's selected checkpoint time.
 * Later checkpoint table events for that character then fire a one-shot animator trigger.
 */
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.Serialization;

namespace BrivoRo.Animo.Unity.UI
{
    public class CharacterBox : AnimoButtonElement
    {
        [FormerlySerializedAs("CharacterPortraits")]
        [Header("Child Refs")]
        public UnityEngine.UI.Image CharacterPortrait;
        public UnityEngine.UI.Button CheckpointBubble;
        public UnityEngine.UI.Button AttentionBubble;
        public UnityEngine.UI.Button NewCosmeticBubble;

        /// <summary>
        /// Null means the box shows no character. The selection properties compare with lifted
        /// nullable equality, so a null id matches a null selection.
        /// </summary>
        private int? _characterId;
        /// <summary>
        /// Timestamp baseline for checkpoint notifications. It is set only in SetCharId and is 0
        /// when the agent has no database record.
        /// </summary>
        private long _lastCheckpointTime;

        public bool IsHusk;

        [Header("Animation")]
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsHovered;

        [AnimatorParameter]
        public int Anim_IsTraining;

        [AnimatorParameter]
        public int Anim_RequiresAttention;

        [AnimatorParameter]
        public int Anim_IsActive;

        [AnimatorParameter]
        public int Anim_IsSelectedTool;

        [AnimatorParameter]
        public int Anim_IsSelectedOnGrid;

        [AnimatorParameter]
        public int Anim_IsOnThisIsland;

        [AnimatorParameter]
        public int Anim_OnNewCheckpointReceived;

        [AnimatorParameter]
        public int Anim_IsHusk;

        private bool IsSelectedTool => AnimoUI.SelectedToolCharacterId == _characterId;
        private bool IsSelectedOnGrid => AnimoUI.SelectedGridCharacterId == _characterId;
        private bool IsSelected => AnimoUI.SelectedCharacterId == _characterId;
        public override string ToolTip => CommonSaveData.GetCharacterName(_characterId);

        protected override void Awake()
        {
            base.Awake();

            CheckpointBubble.onClick.AddListener(OnCheckpointBubbleClicked);
        }

        private void OnCheckpointBubbleClicked()
        {
            // Bubble clicks do nothing on the tutorial island.
            if (LevelManager.Overworld.CurrentIslandAsset == PrefabLibrary.Instance.TutorialIsland)
                return;

            if (!_characterId.HasValue)
                return;

            var (_, cloudIndex) = LevelManager.GetAgentLocation(_characterId.Value);

            LevelManager.OpenCloud(cloudIndex);
        }

        private void Update()
        {
            var level = LevelManager.Level;
            // With no loaded level, or no behaviour for this id, the behaviour is null and every
            // flag derived from it reads false.
            var characterBehavior = level ? level.Controller.GetCharacterBehaviour(_characterId) : null;
            IsHusk = characterBehavior && characterBehavior.IsInHuskMode;

            Animator.TrySetBool(Anim_IsActive, true);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);

            // Item2 of the agent location is the cloud index; null means the character is on no
            // cloud, so it cannot be training or need attention.
            int? cloudIndex = _characterId == null
                ? null
                : LevelManager.GetAgentLocation(_characterId.Value).Item2;

            // A character on a cloud counts as training unless the cloud view is currently open
            // on that same cloud.
            bool isTraining = cloudIndex != null &&
                (LevelManager.Mode != LevelManagerModes.TrainingCloud || LevelManager.TrainingCloud.CurrentIndex != cloudIndex);
            Animator.TrySetBool(Anim_IsTraining, isTraining);
            
            Animator.TrySetBool(Anim_RequiresAttention,
                cloudIndex != null && characterBehavior && characterBehavior.IsHelpless);

            // Uses Unity's object-to-bool conversion, which is true only when a live behaviour for
            // this character exists in the current level.
            Animator.TrySetBool(Anim_IsOnThisIsland, characterBehavior);

            Animator.TrySetBool(Anim_IsSelectedTool, IsSelectedTool);
            Animator.TrySetBool(Anim_IsSelectedOnGrid, IsSelectedOnGrid);
            Animator.TrySetBool(Anim_IsHusk, IsHusk);

            var characterAsset = PrefabLibrary.Instance.GetCharacterAsset(_characterId);
            if (characterAsset)
                CharacterPortrait.sprite = IsHusk ? characterAsset.HuskSprite : characterAsset.Icon;
        }

        protected override void OnButtonClick()
        {
            // Handling falls through in order. An already selected character toggles the character
            // panel. Otherwise the grid selection is tried, and if it accepts the character the
            // select tool is chosen. Otherwise, in cloud mode, the character's cloud is opened.
            // Failing all of these, the character tool is armed to place this character.
            if (IsSelected)
            {
                AnimoUI.TogglePanel(Panels.Character);
            }
            else if (LevelEditor.GridSelection.SelectCharacter(_characterId))
            {
                LevelEditor.SetTool(LevelEditorTools.Select);
            }
            else if (LevelManager.Mode == LevelManagerModes.TrainingCloud && _characterId is { } charId &&
                     LevelManager.GetAgentLocation(charId).Item2 is {} cloudIndex)
            {
                LevelManager.OpenCloud(cloudIndex);
            }
            else
            {
                LevelEditor.SetTool(LevelEditorTools.Character);
                LevelEditor.CharacterTool.CharacterIdToPlace = _characterId;
            }
        }

        private void OnEnable()
        {
            // Subscribed here and removed in OnDisable, so a disabled box receives no checkpoint
            // events.
            AnimoSystem.Database.Checkpoints.TableModified += OnCheckpointModified;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            AnimoSystem.Database.Checkpoints.TableModified -= OnCheckpointModified;
        }

        private void OnCheckpointModified(Data.CheckpointData checkpointData, Data.Database.ModificationType _)
        {
            if (checkpointData.AgentId != _characterId) return;

            // Only checkpoints newer than the baseline fire the trigger: with a baseline of 500,
            // timestamp 500 is ignored and 501 fires.
            if (checkpointData.Timestamp <= _lastCheckpointTime) return;

            Animator.TrySetTrigger(Anim_OnNewCheckpointReceived);
        }

        public void SetCharId(int? agentId)
        {
            // Rebinding to the same id returns early so the checkpoint baseline is not reset.
            if (_characterId == agentId) return;

            _characterId = agentId;
            _lastCheckpointTime = AnimoSystem.Database.Agents.Get(agentId)?.SelectedCheckpointTimestamp ?? 0;
        }
    }
}
