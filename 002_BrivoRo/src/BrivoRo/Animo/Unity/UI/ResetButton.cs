/*
 * Restarts the current training cloud's episode on click. Each frame, it shows whether a reset is
 * possible, whether an end condition has been met, and how far the step count is toward the step
 * limit.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    public class ResetButton : AnimoButtonElement {
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsEnabled;
        
        [AnimatorParameter]
        public int Anim_OnClick;
        
        [AnimatorParameter]
        public int Anim_Progress;
        
        [AnimatorParameter]
        public int Anim_IsResetting;
        
        [AnimatorParameter]
        public int Anim_IsHovered;
        
        
        protected override void OnButtonClick() {
            if (!LevelManager.Level) return;
            // Clicks do nothing outside training cloud levels.
            if (LevelManager.Level.LevelType != LevelTypes.TrainingCloud) return;
            LevelManager.TrainingCloud.CurrentCloud.TriggerReset();
            
            Animator.TrySetTrigger(Anim_OnClick);
        }

        public override string ToolTip => "Reset Training";

        

        void Update() {
            var cloud = LevelManager.TrainingCloud.CurrentCloud;
            if (cloud == null) return;
            Animator.TrySetBool(Anim_IsEnabled, cloud && cloud.Level.IsPlaying);
            Animator.TrySetBool(Anim_IsResetting, cloud && cloud.HasEndConditionBeenMet);
            // With no step limit, maxLife is 0 and progress stays 0. For example, StepCount 250
            // against a limit of 1000 gives 0.25.
            var maxLife = cloud.LevelData.EndConditions.StepLimit ?? 0;
            var progress = maxLife == 0 ? 0 : (float)cloud.Level.StepCount / maxLife;
            Animator.TrySetFloat(Anim_Progress, progress);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
        }
    }
}
