/*
 * Binds a UI slider to one FMOD bus volume. On enable the slider shows the bus's current volume,
 * and from then on each slider change sets the bus volume.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioBusSlider : MonoBehaviour
{
    public Slider Slider;
    public string BusName = "bus:/Music";

    private void OnEnable()
    {
        // The value is set before subscribing, so this assignment does not write back to the bus.
        Slider.value = AudioManager.Instance.GetBusVolume(BusName);
        Slider.onValueChanged.AddListener(OnValueUpdate);
    }

    private void OnValueUpdate(float volume)
    {
        AudioManager.SetBusVolume(BusName, volume);
    }

    private void OnDisable()
    {
        Slider.onValueChanged.RemoveListener(OnValueUpdate);
    }
}
