using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in edit mode too, so the parent's height follows the child while laying out scenes in the
/// editor.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class ChildSizeMatcher : MonoBehaviour
{
    // The child whose height we want to use
    public RectTransform Child;

    public RectTransform RectTransform => transform as RectTransform;

    // Update is called once per frame
    void Update()
    {
        // Ensure the child is assigned in the Inspector
        if (Child)
        {
            // Set the size using the child's current height
            RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Child.rect.height);

            // Trigger immediate layout rebuild
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
        }
    }
}
