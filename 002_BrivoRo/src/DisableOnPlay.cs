/*
 * Turns its own GameObject off when enabled in play mode.
 */
using UnityEngine;

public class DisableOnPlay : MonoBehaviour
{
    void OnEnable()
    {
        if (Application.isPlaying)
        {
            gameObject.SetActive(false);
        }
    }
}
