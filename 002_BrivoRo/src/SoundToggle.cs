/*
 * Keeps a UI toggle, its animator and the global mute flag in sync.
 */
using BrivoRo.Animo;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SoundToggle : MonoBehaviour
{
    [AnimatorParameter] private static readonly int Anim_IsOn = Animator.StringToHash("IsOn");

    public Toggle ToggleButton;
    private Animator _soundToggleAnimator;

    private void Awake()
    {
        _soundToggleAnimator = ToggleButton.GetComponent<Animator>();
        _soundToggleAnimator.SetBool(Anim_IsOn, ToggleButton.isOn);

        // The listener is added after the animator is seeded, so the initial value is not sent to
        // analytics.
        ToggleButton.onValueChanged.AddListener(SetSoundOn);
    }

    private void SetSoundOn(bool isOn)
    {
        AudioManager.IsMuted = !isOn;
        _soundToggleAnimator.SetBool(Anim_IsOn, isOn);
        
        Analytics.SoundToggle(isOn);
    }

    private void Update()
    {
        // Reads the mute state every frame. Setting isOn raises onValueChanged when the value
        // changes, so a mute set elsewhere also runs SetSoundOn.
        ToggleButton.isOn = !AudioManager.IsMuted;
    }
}
