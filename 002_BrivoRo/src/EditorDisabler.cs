/*
 * Stores a DisableKey string that resets to the GameObject's name.
 */
using UnityEngine;

public class EditorDisabler : MonoBehaviour
{
    public string DisableKey;
    
    private void Reset()
    {
        DisableKey = name;
    }
}
