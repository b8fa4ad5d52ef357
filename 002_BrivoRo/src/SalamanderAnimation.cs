/*
 * Serializable holder pairing an Animator with nine animator parameter ids, each marked
 * AnimatorParameter, for a salamander's states and actions; it has no behaviour of its own.
 */
using System;
using UnityEngine;

[Serializable]
public class SalamanderAnimation
{
    public Animator Animator;

    [AnimatorParameter]
    public int Walk;
    [AnimatorParameter]
    public int Stun;
    [AnimatorParameter]
    public int Silence;
    [AnimatorParameter]
    public int StepDown;
    [AnimatorParameter]
    public int Jump;
    [AnimatorParameter]
    public int Asleep;
    [AnimatorParameter]
    public int WalkFail;
    [AnimatorParameter]
    public int Spit;
    [AnimatorParameter]
    public int HasBeenFed;
}
