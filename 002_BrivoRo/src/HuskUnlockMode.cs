/*
 * Drives an Animator for a husk unlock display: each frame it mirrors IsShowing and whether the
 * current dialogue phrase's action is LookAtBillboard, and Unlock fires a one-shot trigger.
 */
using UnityEngine;

public class HuskUnlockMode : MonoBehaviour
{
    public bool IsShowing
    {
        get;
        set;
    }
    
    public Animator Animator;
    [AnimatorParameter] public int Anim_IsActive;
    [AnimatorParameter] public int Anim_IsLookingAtBillboard;
    [AnimatorParameter] public int Anim_Unlock;

    private void Update()
    {
        Animator.TrySetBool(Anim_IsActive, IsShowing);
        var phrase = DialogueManager.Instance.CurrentPhrase;
        // With no phrase running, the null phrase makes this false.
        var isActivated = phrase?.Action == PhraseActions.LookAtBillboard;
        Animator.TrySetBool(Anim_IsLookingAtBillboard, isActivated);
    }

    public void Unlock()
    {
        Animator.TrySetTrigger(Anim_Unlock);
    }
}
