/*
 * Shows or hides its own GameObject. Awake wires the close button to Close, while ResetWorldButton
 * is exposed for other code to hook up.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OverworldSettingsView : MonoBehaviour
{
    public Button ResetWorldButton;
    [SerializeField] Button CloseButton;

    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void Awake()
    {
        CloseButton.onClick.AddListener(Close);
    }
}
