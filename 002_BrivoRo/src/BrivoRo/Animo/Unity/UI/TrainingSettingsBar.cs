/*
 * Drives the training settings bar's animator from its IsShowing flag, whether the level is
 * playing, and how far the story has progressed. Each optional control appears only once the
 * current story state's index reaches the index of its configured StoryState, and only while the
 * bar is showing. The speed-up control also needs the level to be playing.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class TrainingSettingsBar : AnimoUIElement
    {
        /// <summary>
        /// A plain settable property, so whatever sets it fully controls the bar's visibility flag.
        /// </summary>
        public override bool IsShowing { get; set; }

        public Animator Animator;
        [AnimatorParameter] public int Anim_IsVisible;
        [AnimatorParameter] public int Anim_IsPlaying;
        [AnimatorParameter] public int Anim_ShowReset;
        [AnimatorParameter] public int Anim_ShowSpeedup;
        [AnimatorParameter] public int Anim_ShowEndConditions;
        [AnimatorParameter] public int Anim_ShowWiggle;

        public StoryState SpeedupStoryState;
        public StoryState EndConditionStoryState;
        public StoryState WiggleStoryState;
        public RequiredItemConditionButton RequiredItemsConditionButton;
        public TimeEndConditionButton TimeConditionButton;
        public WiggleButton CharacterWiggleButton;
        public WiggleButton BlockWiggleButton;
        public WiggleButton ItemWiggleButton;
        public SpeedButton SpeedButton;
        public ResetButton ResetButton;
        public PlayPauseButton PlayPauseButton;

        private void Update()
        {
            bool show = IsShowing;

            bool playing = LevelEditor.Level is { IsPlaying: true };
            // For example, with SpeedupStoryState at index 3, a current story state of index 3 or
            // later shows speed-up while playing, and index 2 hides it.
            bool showSpeedUp = show && playing && CommonSaveData.GetCurrentStoryState().Index() >= SpeedupStoryState.Index();
            bool showEndConditions = show && CommonSaveData.GetCurrentStoryState().Index() >= EndConditionStoryState.Index();
            bool showWiggle = show && CommonSaveData.GetCurrentStoryState().Index() >= WiggleStoryState.Index();

            Animator.TrySetBool(Anim_IsVisible, show);
            Animator.TrySetBool(Anim_IsPlaying, playing);
            // The reset control follows the play state alone, without checking IsShowing.
            Animator.TrySetBool(Anim_ShowReset, playing);
            Animator.TrySetBool(Anim_ShowSpeedup, showSpeedUp);
            Animator.TrySetBool(Anim_ShowEndConditions, showEndConditions);
            Animator.TrySetBool(Anim_ShowWiggle, showWiggle);
        }
    }
}
