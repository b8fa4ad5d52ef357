using UnityEngine;


/// <summary>
/// Has no behaviour; the portrait only checks whether its game object is active.
/// </summary>
public class ImogenPhotobooth : MonoBehaviour
{
    private void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
