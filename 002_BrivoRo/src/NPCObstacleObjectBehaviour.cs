/*
 * Shows the NPC obstacle's editor visual only in dev mode, checked once when the view starts.
 */
using BrivoRo.Animo.Objects.NpcObstacle;
using UnityEngine;

public class NPCObstacleObjectBehaviour : GridObjectBehaviour
{
    public override System.Type SimulationType => typeof(NpcObstacleObject);

    public GameObject editorVisual;

    protected override void Start()
    {
        base.Start();
        editorVisual.gameObject.SetActive(EditorPrefUtils.IsDevMode);
    }
}
