/*
 * Binds the obstacle simulation type. After each base update it shows EditorVisual only in dev
 * mode, and calls SetActive only when the visual's active state differs from the dev-mode flag.
 */
using BrivoRo.Animo.Objects.Obstacle;

public class ObstacleObjectBehaviour : GridObjectBehaviour
{
    /// <summary>Editor only object that is only shown when in dev mode</summary>
    [UnityEngine.Serialization.FormerlySerializedAs("editorVisual")]
    public UnityEngine.GameObject EditorVisual;

    public override System.Type SimulationType => typeof(ObstacleObject);

    protected override void Update()
    {
        base.Update();

        if (EditorVisual != null && EditorVisual.gameObject.activeSelf != EditorPrefUtils.IsDevMode)
            EditorVisual.gameObject.SetActive(EditorPrefUtils.IsDevMode);
    }
}
