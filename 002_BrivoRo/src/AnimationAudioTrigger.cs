/*
 * Plays the FMOD event at the given index of Events. The sound is either attached to this object
 * so it follows it, or played as a one-shot at the object's position at call time.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class AnimationAudioTrigger : MonoBehaviour
{
    public bool AttachToObject;
    public List<EventReference> Events;

    public void TriggerEvent(int eventNum)
    {
        if (AttachToObject)
        {
            AudioManager.PlaySound(Events[eventNum], this);
            return;
        }
        AudioManager.PlaySound(Events[eventNum], transform.position);
    }
}
