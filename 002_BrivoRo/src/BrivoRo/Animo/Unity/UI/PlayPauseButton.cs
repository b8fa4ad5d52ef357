/*
 * Play/stop control for the current level. Each frame, Update reads the preview level's playing
 * flag, or the training session on the current cloud index, and writes IsPlayButton, IsLoading and
 * WarningText, then mirrors them into animator bools. OnButtonClick acts only on those polled
 * fields. It ignores clicks while loading, refuses to start while a warning is set, and otherwise
 * calls Play or Stop. Play and Stop pick the preview level or the current training cloud from
 * LevelManager.Mode. CheckValidLevel supplies the warning text, or null when training may start.
 */
using System;
using System.Linq;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    /// <summary>
    /// Play/stop control for the current level; its state is polled each frame from the training
    /// session or the preview level, not set by clicks.
    /// </summary>
    public class PlayPauseButton : AnimoButtonElement {
        
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsPlay;
        
        [AnimatorParameter]
        public int Anim_OnClick;
        
        [AnimatorParameter]
        public int Anim_IsLoading;
        
        [AnimatorParameter]
        public int Anim_IsHovered;
        
        [AnimatorParameter]
        public int Anim_HasWarning;
        
        [Header("State")]
        [ReadOnly]
        public bool IsPlayButton;
        
        [ReadOnly]
        public bool IsLoading;
        
        [ReadOnly]
        public string WarningText;
        
        

        private string BasicTooltip => IsPlayButton ? "Begin Training" : "Stop Training";

        /// <summary>
        /// Any non-empty warning replaces the play/stop wording, so the tooltip tells the player
        /// why a click does nothing.
        /// </summary>
        public override string ToolTip => !string.IsNullOrEmpty(WarningText) ? WarningText : BasicTooltip;

        protected override void OnButtonClick() {
            // While a session is being created or stopping, clicks are ignored until Update sees a
            // settled state.
            if (IsLoading) return;
            if (LevelManager.Level == null) return;
            if (IsPlayButton) {
                // A warning blocks only starting; a running session can still be stopped.
                if (!string.IsNullOrEmpty(WarningText)) return;
                Play();
            }
            else {
                Stop();
            }
            // Fires even when Play or Stop found no matching target and only logged the error.
            Animator.TrySetTrigger(Anim_OnClick);
        }

        private void Play() {
            if (LevelManager.Level == null) return;
            // Only two pairings are handled: a preview level in Overworld mode, and a non-null
            // current cloud in TrainingCloud mode. Every other mode or level type falls through to
            // the error log.
            switch (LevelManager.Mode) {
                case LevelManagerModes.Overworld:
                    if (LevelManager.Level.LevelType == LevelTypes.AnimationPreview) {
                        LevelManager.Level.Play();
                        return;
                    }
                    break;
                case LevelManagerModes.TrainingCloud:
                    if (LevelManager.TrainingCloud.CurrentCloud != null) {
                        LevelManager.TrainingCloud.CurrentCloud.Play();
                        return;
                    }
                    break;
            }
            Debug.LogError("You did not earn this play button >:(");
        }

        private void Stop() {
            if (LevelManager.Level == null) return;
            switch (LevelManager.Mode) {
                case LevelManagerModes.Overworld:
                    if (LevelManager.Level.LevelType == LevelTypes.AnimationPreview) {
                        LevelManager.Level.Pause();
                        return;
                    }
                    break;
                case LevelManagerModes.TrainingCloud:
                    if (LevelManager.TrainingCloud.CurrentCloud != null) {
                        LevelManager.TrainingCloud.CurrentCloud.Stop();
                        return;
                    }
                    break;
            }
            Debug.LogError("You did not earn this play button >:(");
        }
        
        

        /// <summary>
        /// Only training-cloud levels and animation previews drive this state; elsewhere the last
        /// values stay as they were.
        /// </summary>
        void Update() {
            var level = LevelManager.Level;
            // With no level, neither the state nor the animator is touched this frame.
            if (!level) return;
            // A preview offers play while it is paused and stop while it plays.
            if (level.LevelType == LevelTypes.AnimationPreview) {
                IsPlayButton = !level.IsPlaying;
                // A preview has no session, so it is never shown as loading.
                IsLoading = false;
            }
            else if (level.LevelType != LevelTypes.TrainingCloud) return;
            else if (LevelManager.TrainingCloud.CurrentIndex is not { } index) return;
            else switch (TrainingSessionManager.Instance.GetSessionOnCloud(index)?.State)
            {
                // The session exists but is not training yet, so the button shows stop and is
                // locked by IsLoading.
                case TrainingSession.States.Created:
                    IsPlayButton = false;
                    IsLoading = true;
                    break;
                
                case TrainingSession.States.Training:
                    IsPlayButton = false;
                    IsLoading = false;
                    break;
                
                // Shows play while the session winds down, but IsLoading still blocks clicks until
                // it reaches Stopped.
                case TrainingSession.States.Stopping:
                    IsPlayButton = true;
                    IsLoading = true;
                    break;
                
                case TrainingSession.States.Stopped:
                // null means GetSessionOnCloud found no session for this cloud index, which is
                // treated like a stopped one.
                case null:
                    IsPlayButton = true;
                    IsLoading = false;
                    break;
            
                // Any state added to TrainingSession.States without a case here throws every
                // frame.
                default: throw new ArgumentOutOfRangeException();
            }


            Animator.TrySetBool(Anim_IsPlay, IsPlayButton);
            Animator.TrySetBool(Anim_IsLoading, IsLoading);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
            
            // Always null for previews, so previews never show a warning.
            WarningText = CheckValidLevel(level);
            Animator.TrySetBool(Anim_HasWarning, WarningText != null);
        }
        
        /// <summary>
        /// Returns the first problem found, in grid order, or null when play is allowed. Characters
        /// without an agent entry in the database are skipped. Reward checks on each character run
        /// before the count checks, so a reward problem outranks the count messages. For example,
        /// two trainable characters with valid rewards, one of them in deep water, give
        /// safeAnimoCount 1 and so null. If both are in deep water, the result is "All Animo are
        /// helpless!".
        /// </summary>
        static string? CheckValidLevel(Level level) {
            if (level.LevelType == LevelTypes.AnimationPreview) return null;
            int animoCount = 0;
            int safeAnimoCount = 0;
            foreach (var character in level.Grid.Characters) {
                var characterData = AnimoSystem.Database.Agents.Get(character.CharacterId);
                if (characterData == null) continue; // not trainable, doesn't count
                animoCount++;
                var rewards = characterData.CurrentRewards;

                // All is true for an empty collection, so a character with no reward slots at all
                // also gets this message.
                if (rewards.All(reward => reward == null)) {
                    return CommonSaveData.GetCharacterName(character.CharacterId) + " doesn't have any Rewards!";
                }
                foreach (var reward in rewards) {
                    if (reward != null && !reward.IsValid) return CommonSaveData.GetCharacterName(character.CharacterId) + " has invalid rewards!";
                }

                if (!character.IsInDeepWater) {
                    safeAnimoCount++;
                }
            }

            // Also reached when the grid has characters but none has database data.
            if (animoCount == 0) {
                return "No Animo!";
            }

            if (safeAnimoCount <= 0) {
                return "All Animo are helpless!";
            }

            return null;
        }
    }
}
