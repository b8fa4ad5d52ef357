/*
 * Each frame, writes the preview story state if one is assigned, otherwise the saved current one,
 * into an animator integer, using 0 when no state exists.
 */
using BrivoRo.Animo.Tools;
using UnityEngine;

public class StoryStateAnimatorInput : MonoBehaviour
{
    [SerializeField]
    private StoryState PreviewStoryState;
    [ReadOnly, SerializeField]
    private StoryState StoryState;
    public Animator Animator;
    [AnimatorParameter(null)]
    public int Anim_StoryState;

    private void Update() {
        StoryState = PreviewStoryState ? PreviewStoryState : CommonSaveData.GetCurrentStoryState();
        Animator.TrySetInteger(Anim_StoryState, StoryState?.AnimationId ?? 0);
    }
}
