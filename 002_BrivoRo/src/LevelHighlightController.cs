/*
 * Shows the highlight object only while the level editor highlights this exact level in
 * multi-cloud mode. The check runs every frame in LateUpdate.
 */
using UnityEngine;

public class LevelHighlightController : MonoBehaviour
{
    public Level Level;
    [SerializeField] GameObject Highlight;

    void LateUpdate()
    {
        var e = LevelEditor.Instance;

        var isHighlighted = e &&
                            e.HighlightedLevel &&
                            Level == e.HighlightedLevel &&
                            e.LevelManager.Mode == LevelManagerModes.MultiCloud;

        Highlight.SetActive(isHighlighted);
    }
}
