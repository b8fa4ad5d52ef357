/*
 * Arrow whose visibility is its GameObject's active state, reset to hidden when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIArrow : MonoBehaviour
{
    public virtual bool IsShowing
    {
        get => gameObject.activeSelf;
        set => gameObject.SetActive(value);
    }

    private void OnDisable()
    {
        IsShowing = false;
    }
}
