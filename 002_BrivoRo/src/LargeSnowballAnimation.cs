/*
 * Holds the snowball's animator and its parameter ids. It re-raises Unity's OnAnimatorMove
 * callback as the AnimatorMoved event, so a listener can apply root motion itself.
 */
using System;
using UnityEngine;

public class LargeSnowballAnimation : MonoBehaviour
{
    public Animator Animator;

    [Header("Movement")]
    [AnimatorParameter]
    public int MoveForward;

    [AnimatorParameter]
    public int MoveY;

    [AnimatorParameter]
    public int MoveFail;

    [AnimatorParameter]
    public int PushedOnSnowball;

    public event Action AnimatorMoved;

    void OnAnimatorMove()
    {
        this.AnimatorMoved?.Invoke();
    }
}
